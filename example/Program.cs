/*
 * Shows a bar code control in a window beside a property grid bound to it, with optional type name
 * and value from the command line.
 */
using System;
using System.Windows.Forms;
using WelvaLia;

// BarCodeDemo [Type [Value]]
static class Program
{
	[STAThread]
	static void Main(string[] args)
	{
		Form form = new Form { Text = "BarCodeDemo", Width = 800, Height = 500 };
		BarCodeCtrl bar = new BarCodeCtrl();
		// Errors are shown in the window title.
		bar.Error += (s, e) => form.Text = bar.ErrorMessage;
		if (args.Length > 0)
			bar.Type = (Types) Enum.Parse(typeof(Types), args[0]);
		if (args.Length > 1)
			bar.Value = args[1];
		form.Controls.Add(bar);
		form.Controls.Add(new PropertyGrid { SelectedObject = bar, Dock = DockStyle.Right, Width = 300 });
		Application.Run(form);
	}
}
