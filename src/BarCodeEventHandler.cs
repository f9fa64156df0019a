/*
 * Declares the callback signature used by the barcode control's Error event.
 */
namespace WelvaLia
{
	public delegate void BarCodeEventHandler(object sender, BarCodeEventArgs e);
}
