using System;
using System.Windows.Forms;

namespace WelvaLia {
	/// <summary>
	/// Class for error notification
	/// </summary>
	public class BarCodeEventArgs : System.EventArgs {
		/// <summary>
		/// Readonly, so the error number is fixed at construction; the constructor always
		/// overwrites the errNoError initializer.
		/// </summary>
		private readonly ErrorNumbers m_nErrorNumber = ErrorNumbers.errNoError;

	  /// <summary>
	  /// Initializes a new instance of the <see cref="BarCodeEventArgs"/> class.
	  /// </summary>
	  /// <param name="nErrorNumber">The error number.</param>
		public BarCodeEventArgs(ErrorNumbers nErrorNumber) {
			m_nErrorNumber = nErrorNumber;
		}

	  /// <summary>
	  /// Gets the error number.
	  /// </summary>
	  /// <value>The error number.</value>
		public ErrorNumbers ErrorNumber {
			get {
				return m_nErrorNumber;
			}
		}
	}
}
