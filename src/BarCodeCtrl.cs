/*
 * Shows a barcode in a Windows Forms control by passing nearly every property and method through
 * to one BarCodeClass instance, which does the encoding, drawing, export and printing. Most
 * property setters run the same steps: store the value in BarCodeClass, call SetError to raise the
 * Error event if BarCodeClass then reports an error number other than errNoError, and call
 * PropertyChange to resize the control to the barcode's pixel size and repaint. OnPaint draws
 * through BarCodeClass and then sizes the control again at the paint surface's DPI.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;

namespace WelvaLia
{
	/// <summary>
	/// The barcode sets the control's size, so any size that the user, docking or the designer
	/// assigns is replaced on the next PropertyChange or paint.
	/// </summary>
	public class BarCodeCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// BarCodeCtrl のデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Backing delegate for the Error event; it is null while no handler is attached, and
		/// OnError checks for that before invoking it.
		/// </summary>
		private BarCodeEventHandler m_ErrorHandler;
		/// <summary>
		/// The single engine instance that holds all barcode settings; it must exist before
		/// InitializeComponent runs.
		/// </summary>
		private BarCodeClass m_BarCodeClass;
		/// <summary>
		/// Last unit assigned through Unit, _Unit or KeepUnit; Dispose writes it back into the
		/// engine's Unit.
		/// </summary>
		private Units m_nUnit;

		public event BarCodeEventHandler Error
		{
			add{ m_ErrorHandler += value; }
			remove{ m_ErrorHandler -= value; }
		}

		/// <summary>
		/// Subscribers run synchronously, inside the property assignment that produced the error.
		/// </summary>
		protected virtual void OnError(BarCodeEventArgs e)
		{
			if (m_ErrorHandler != null)
				m_ErrorHandler(this, e);
		}

		public BarCodeCtrl()
		{
			// Created first because InitializeComponent assigns BackColor, whose override writes
			// into m_BarCodeClass and would throw a NullReferenceException if the field were still
			// null.
			m_BarCodeClass = new BarCodeClass();
			// Default data, so a freshly placed control has something to draw.
			m_BarCodeClass.Value = "1234567890123";
			InitializeComponent();
			// With double buffering, user painting and painting only in WM_PAINT, OnPaint draws
			// the whole barcode off-screen, so there is no separate background erase to flicker.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Reassigns the stored unit through KeepUnit, which uses the engine's Unit setter, so
			// a unit last set through _Unit is applied through Unit before the control is
			// released.
			KeepUnit = m_nUnit;
			if( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード 
		private void InitializeComponent()
		{
			// 
			// BarCodeCtrl
			// 
			this.BackColor = Color.White;
			this.ForeColor = Color.Black;
			this.Name = "BarCodeCtrl";
			this.Size = new System.Drawing.Size(200, 100);

		}
		#endregion

		#region プロパティー

		public string Value
		{
			get{ return m_BarCodeClass.Value; }
			set
			{
				m_BarCodeClass.Value = value;
				SetError();
				PropertyChange();
			}
		}

		/// <summary>
		/// Unlike Value, this setter skips SetError, so no Error event is raised here even if the
		/// engine records an error.
		/// </summary>
		public string NativeValue
		{
			get{ return m_BarCodeClass.NativeValue; }
			set
			{
				m_BarCodeClass.NativeValue = value;
				PropertyChange();
			}
		}

		public byte[] ValueB
		{
			get{ return m_BarCodeClass.ValueB; }
			set
			{
				m_BarCodeClass.ValueB = value;
				SetError();
				PropertyChange();
			}
		}

		[Description("バーコードの種類を設定します。\nGS1-128は、EAN128を設定します。")]
		public Types Type
		{
			get{ return m_BarCodeClass.Type; }
			set
			{
				m_BarCodeClass.Type = value;
				SetError();
				PropertyChange();
			}
		}

		[Description("バーコードの種類を設定します。\nGS1-128は、EAN128を設定します。")]
		public Types _Type
		{
			get{ return m_BarCodeClass._Type; }
			set
			{
				m_BarCodeClass._Type = value;
				SetError();
				PropertyChange();
			}
		}

		public Units Unit
		{
			get{ return m_BarCodeClass.Unit; }
			set
			{
				// Also records the unit in m_nUnit so that Dispose can reapply it.
				m_BarCodeClass.Unit = m_nUnit = value;
				SetError();
				PropertyChange();
			}
		}

		public Units _Unit
		{
			get{ return m_BarCodeClass.Unit; }
			set
			{
				// Sets the engine's _Unit rather than Unit, while still recording the value in
				// m_nUnit.
				m_BarCodeClass._Unit = m_nUnit = value;
				SetError();
				PropertyChange();
			}
		}

		/// <summary>
		/// Private and hidden from the property grid; used only by Dispose to push m_nUnit back
		/// through the engine's Unit setter.
		/// </summary>
		[Browsable(false)]
		private Units KeepUnit
		{
			get{ return m_nUnit; }
			set{ m_BarCodeClass.Unit = m_nUnit = value; }
		}

		public int Zoom
		{
			get{ return m_BarCodeClass.Zoom; }
			set
			{
				m_BarCodeClass.Zoom = value;
				SetError();
				PropertyChange();
			}
		}

		public float Point
		{
			get{ return m_BarCodeClass.Point; }
			set
			{
				m_BarCodeClass.Point = value;
				SetError();
				PropertyChange();
			}
		}

		public Rotates Rotate
		{
			get{ return m_BarCodeClass.Rotate; }
			set
			{
				m_BarCodeClass.Rotate = value;
				SetError();
				PropertyChange();
			}
		}

		public float DpiX
		{
			get{ return m_BarCodeClass.DpiX; }
			set
			{
				m_BarCodeClass.DpiX = value;
				SetError();
				PropertyChange();
			}
		}

		public float DpiY
		{
			get{ return m_BarCodeClass.DpiY; }
			set
			{
				m_BarCodeClass.DpiY = value;
				SetError();
				PropertyChange();
			}
		}

		public int BlackRatio
		{
			get{ return m_BarCodeClass.BlackRatio; }
			set
			{
				m_BarCodeClass.BlackRatio = value;
				SetError();
				PropertyChange();
			}
		}

		public float BarHeight
		{
			get{ return m_BarCodeClass.BarHeight; }
			set
			{
				m_BarCodeClass.BarHeight = value;
				SetError();
				PropertyChange();
			}
		}

		public float BarWidth
		{
			get{ return m_BarCodeClass.BarWidth; }
			set
			{
				m_BarCodeClass.BarWidth = value;
				SetError();
				PropertyChange();
			}
		}

		public bool CheckCharMode
		{
			get{ return m_BarCodeClass.CheckCharMode; }
			set
			{
				m_BarCodeClass.CheckCharMode = value;
				SetError();
				PropertyChange();
			}
		}

		/// <summary>
		/// DrawMessage, FlatHeight and Bearer resize and repaint but skip SetError, so they never
		/// raise Error.
		/// </summary>
		public bool DrawMessage
		{
			get{ return m_BarCodeClass.DrawMessage; }
			set
			{
				m_BarCodeClass.DrawMessage = value;
				PropertyChange();
			}
		}

		public bool FlatHeight
		{
			get{ return m_BarCodeClass.FlatHeight; }
			set
			{
				m_BarCodeClass.FlatHeight = value;
				PropertyChange();
			}
		}

		public bool Bearer
		{
			get{ return m_BarCodeClass.Bearer; }
			set
			{
				m_BarCodeClass.Bearer = value;
				PropertyChange();
			}
		}

		public float Element
		{
			get{ return m_BarCodeClass.Element; }
			set
			{
				m_BarCodeClass.Element = value;
				SetError();
				PropertyChange();
			}
		}

		public float Quiet
		{
			get{ return m_BarCodeClass.Quiet; }
			set
			{
				m_BarCodeClass.Quiet = value;
				SetError();
				PropertyChange();
			}
		}

		public float BarRatio
		{
			get{ return m_BarCodeClass.BarRatio; }
			set
			{
				m_BarCodeClass.BarRatio = value;
				SetError();
				PropertyChange();
			}
		}

		public float CharGap
		{
			get{ return m_BarCodeClass.CharGap; }
			set
			{
				m_BarCodeClass.CharGap = value;
				SetError();
				PropertyChange();
			}
		}

		public float FontSize
		{
			get{ return m_BarCodeClass.FontSize; }
			set
			{
				m_BarCodeClass.FontSize = value;
				SetError();
				PropertyChange();
			}
		}

		public char StartChar
		{
			get{ return m_BarCodeClass.StartChar; }
			set
			{
				m_BarCodeClass.StartChar = value;
				SetError();
				PropertyChange();
			}
		}

		public char StopChar
		{
			get{ return m_BarCodeClass.StopChar; }
			set
			{
				m_BarCodeClass.StopChar = value;
				SetError();
				PropertyChange();
			}
		}

		public CheckPatterns CheckPattern
		{
			get{ return m_BarCodeClass.CheckPattern; }
			set
			{
				m_BarCodeClass.CheckPattern = value;
				SetError();
				PropertyChange();
			}
		}

		public CodeSets CodeSet
		{
			get{ return m_BarCodeClass.CodeSet; }
			set
			{
				m_BarCodeClass.CodeSet = value;
				SetError();
				PropertyChange();
			}
		}

		public QRModels QRModel
		{
			get{ return m_BarCodeClass.QRModel; }
			set
			{
				m_BarCodeClass.QRModel = value;
				SetError();
				PropertyChange();
			}
		}

		public QRTypes QRType
		{
			get{ return m_BarCodeClass.QRType; }
			set
			{
				m_BarCodeClass.QRType = value;
				SetError();
				PropertyChange();
			}
		}

		/// <summary>
		/// Read-only and hidden from the designer; it reports whatever the engine exposes as
		/// QRAutoType.
		/// </summary>
		[Browsable(false)]
		public QRTypes QRAutoType
		{
			get{ return m_BarCodeClass.QRAutoType; }
		}

		public QRLevels QRLevel
		{
			get{ return m_BarCodeClass.QRLevel; }
			set
			{
				m_BarCodeClass.QRLevel = value;
				SetError();
				PropertyChange();
			}
		}

		public QRMasks QRMask
		{
			get{ return m_BarCodeClass.QRMask; }
			set
			{
				m_BarCodeClass.QRMask = value;
				SetError();
				PropertyChange();
			}
		}

		public QRConnects QRConnect
		{
			get{ return m_BarCodeClass.QRConnect; }
			set
			{
				m_BarCodeClass.QRConnect = value;
				SetError();
				PropertyChange();
			}
		}

		public int QRSymbolNumber
		{
			get{ return m_BarCodeClass.QRSymbolNumber; }
			set
			{
				m_BarCodeClass.QRSymbolNumber = value;
				SetError();
				PropertyChange();
			}
		}

		public byte QREscCode
		{
			get{ return m_BarCodeClass.QREscCode; }
			set
			{
				m_BarCodeClass.QREscCode = value;
				SetError();
				PropertyChange();
			}
		}

		public PDFModels PDFModel
		{
			get{ return m_BarCodeClass.PDFModel; }
			set
			{
				m_BarCodeClass.PDFModel = value;
				SetError();
				PropertyChange();
			}
		}

		public int PDFColumn
		{
			get{ return m_BarCodeClass.PDFColumn; }
			set
			{
				m_BarCodeClass.PDFColumn = value;
				SetError();
				PropertyChange();
			}
		}

		public int PDFRow
		{
			get{ return m_BarCodeClass.PDFRow; }
			set
			{
				m_BarCodeClass.PDFRow = value;
				SetError();
				PropertyChange();
			}
		}

		public int PDFLevel
		{
			get{ return m_BarCodeClass.PDFLevel; }
			set
			{
				m_BarCodeClass.PDFLevel = value;
				SetError();
				PropertyChange();
			}
		}

		public bool PDFInitialSymbol
		{
			get{ return m_BarCodeClass.PDFInitialSymbol; }
			set
			{
				m_BarCodeClass.PDFInitialSymbol = value;
				SetError();
				PropertyChange();
			}
		}

		public float PDFRatio
		{
			get{ return m_BarCodeClass.PDFRatio; }
			set
			{
				m_BarCodeClass.PDFRatio = value;
				SetError();
				PropertyChange();
			}
		}

		/// <summary>
		/// ErrorNumber and ErrorMessage read the engine's current error state, the same state that
		/// SetError inspects after each checked assignment.
		/// </summary>
		public ErrorNumbers ErrorNumber
		{
			get{ return m_BarCodeClass.ErrorNumber; }
		}

		public string ErrorMessage
		{
			get{ return m_BarCodeClass.ErrorMessage; }
		}

		/// <summary>
		/// Resizes and repaints but raises no Error event.
		/// </summary>
		public Color BarColor
		{
			get{ return m_BarCodeClass.BarColor; }
			set
			{
				m_BarCodeClass.BarColor = value;
				PropertyChange();
			}
		}

		/// <summary>
		/// The getter reads the engine's colour; the setter writes the same value to both the
		/// control and the engine.
		/// </summary>
		public override Color BackColor
		{
			get{ return m_BarCodeClass.BackColor; }
			set
			{
				base.BackColor = value;
				m_BarCodeClass.BackColor = value;
			}
		}

		/// <summary>
		/// Same split as BackColor: the getter returns the engine's font, the setter updates both,
		/// and no resize is requested here.
		/// </summary>
		public override Font Font
		{
			get{ return m_BarCodeClass.Font; }
			set
			{
				base.Font = value;
				m_BarCodeClass.Font = value;
			}
		}

		/// <summary>
		/// TextRenderingHint, EmfType and the two revision values go straight to the engine with no
		/// error check, resize or repaint, so their effect shows only after the next redraw.
		/// </summary>
		[Browsable(false)]
		public TextRenderingHint TextRenderingHint
		{
			get{ return m_BarCodeClass.TextRenderingHint; }
			set{ m_BarCodeClass.TextRenderingHint = value; }
		}

		[Browsable(false)]
		public EmfType EmfType
		{
			get{ return m_BarCodeClass.EmfType; }
			set{ m_BarCodeClass.EmfType = value; }
		}

		public int BlackBarRevisionValue
		{
			get{ return m_BarCodeClass.BlackBarRevisionValue; }
			set{ m_BarCodeClass.BlackBarRevisionValue = value; }
		}

		public int WhiteBarRevisionValue
		{
			get{ return m_BarCodeClass.WhiteBarRevisionValue; }
			set{ m_BarCodeClass.WhiteBarRevisionValue = value; }
		}

		#endregion

		#region メソッド
		/// <summary>
		/// Raw patterns go to the engine without an error check; the control then resizes and
		/// repaints.
		/// </summary>
		public void SetPattern(byte[] Pattern)
		{
			m_BarCodeClass.SetPattern(Pattern);
			PropertyChange();
		}

		public void SetMatrixPattern(byte[] Pattern, Size PatternSize)
		{
			m_BarCodeClass.SetMatrixPattern(Pattern, PatternSize);
			PropertyChange();
		}

		public Bitmap GetBitmap()
		{
			// The parameterless form passes false for setDpi.
			return m_BarCodeClass.GetBitmap(false);
		}

		public Bitmap GetBitmap(bool setDpi)
		{
			return m_BarCodeClass.GetBitmap(setDpi);
		}

		public Metafile GetMetafile()
		{
			return m_BarCodeClass.GetMetafile();
		}

		public bool SaveMetafile(string strFileName)
		{
			return m_BarCodeClass.SaveMetafile(strFileName);
		}

		public bool SaveMetafile(Stream stream)
		{
			return m_BarCodeClass.SaveMetafile(stream);
		}

		/// <summary>
		/// All print overloads end in the three-argument one, defaulting the position to 0,0 and
		/// the document name to an empty string; the engine's bool result is returned unchanged.
		/// </summary>
		public bool PrintBarCode()
		{
			return PrintBarCode(0, 0, "");
		}

		public bool PrintBarCode(float fx, float fy)
		{
			return PrintBarCode(fx, fy, "");
		}

		public bool PrintBarCode(string DocumentName)
		{
			return PrintBarCode(0, 0, DocumentName);
		}

		public bool PrintBarCode(float fx, float fy, string DocumentName)
		{
			return m_BarCodeClass.PrintBarCode(fx, fy, DocumentName);
		}

		public float GetScaleHeight(Units unit)
		{
			return m_BarCodeClass.GetScaleHeight(unit);
		}

		public float GetScaleWidth(Units unit)
		{
			return m_BarCodeClass.GetScaleWidth(unit);
		}


		#endregion

		protected override void OnPaint(PaintEventArgs e)
		{
			m_BarCodeClass.Draw(e.Graphics, true);
			// Sizes at the paint surface's DPI, and the casts truncate, so 151.7 x 60.4 pixels
			// becomes 151 x 60. A changed Size raises OnSizeChanged, which repaints; once the size
			// already matches, setting it raises nothing and the cycle stops.
			SizeF sf = m_BarCodeClass.GetBarCodeSize(Units.Pixel, e.Graphics.DpiX, e.Graphics.DpiY);
			Size = new Size((int) sf.Width, (int) sf.Height);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Snaps the control back to the barcode's size, so a size set from outside does not
			// last.
			PropertyChange();
		}

		protected void PropertyChange()
		{
			// Reading Handle creates the window handle if needed, and the DPI comes from that
			// window's device rather than from a paint surface.
			Graphics g = Graphics.FromHwnd(Handle);
			SizeF sf = m_BarCodeClass.GetBarCodeSize(Units.Pixel, g.DpiX, g.DpiY);
			Size = new Size((int) sf.Width, (int) sf.Height);
			// Schedules OnPaint, which draws and then sizes the control once more.
			Invalidate();
		}

		private void SetError()
		{
			// Read right after the assignment; errNoError (0) raises nothing, and any other code
			// is wrapped in BarCodeEventArgs and sent to Error subscribers.
			ErrorNumbers e = m_BarCodeClass.ErrorNumber;
			if (e != ErrorNumbers.errNoError)
				OnError(new BarCodeEventArgs(e));
		}
	}
}
