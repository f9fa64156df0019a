/*
 * Defines the option enums shared by the barcode control and its engine: symbology, unit,
 * rotation, check pattern, element kind, code set, QR and PDF417 settings, and error codes.
 * Several enums fix numeric values, so any stored or compared integer depends on member order.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

namespace WelvaLia
{
	/// <summary>
	/// EAN128 is the member to use for GS1-128, as the control's Type description states.
	/// </summary>
	public enum Types { JAN13 = 0, JAN8, UPCA, UPCE, ITF6, ITF14, ITF16, ITF, CodaBar, Code39, Code128, EAN128, CustomBarCode, QRCode, PDF417 };
	/// <summary>
	/// Pixel (0) is the unit the control passes when it sizes itself.
	/// </summary>
	public enum Units { Pixel = 0, Millimeter, Inch, Point };
	public enum Rotates { Rotate0, Rotate90, Rotate180, Rotate270 };
	public enum CheckPatterns { Md16, Md10W2, Md10W3, Md11, Md11W, DR7, Rz };
	public enum ElementTypes { Space, Bar, LongBar, WideSpace, WideBar, Gap };
	public enum CodeSets { CodeSetAuto, CodeSetA, CodeSetB, CodeSetC };
	/// <summary>
	/// Values are explicit, 1 and 2, so the integer equals the model number and 0 is not a member.
	/// </summary>
	public enum QRModels { QRModel1 = 1, QRModel2 = 2 };
	public enum QRTypes {
		/// <summary>
		/// QRAuto is 0 and each QRTypeN has the integer value N, for example QRType40 is 40.
		/// </summary>
		QRAuto,
		QRType1,	QRType2,	QRType3,	QRType4,	QRType5,
		QRType6,	QRType7,	QRType8,	QRType9,	QRType10,
		QRType11,	QRType12,	QRType13,	QRType14,	QRType15,
		QRType16,	QRType17,	QRType18,	QRType19,	QRType20,
		QRType21,	QRType22,	QRType23,	QRType24,	QRType25,
		QRType26,	QRType27,	QRType28,	QRType29,	QRType30,
		QRType31,	QRType32,	QRType33,	QRType34,	QRType35,
		QRType36,	QRType37,	QRType38,	QRType39,	QRType40 };
	public enum QRLevels { QRLevelL, QRLevelM, QRLevelQ, QRLevelH };
	public enum QRMasks {
		/// <summary>
		/// AutoMask is 0, so each pattern member is one above its binary suffix: QRMask000 is 1 and
		/// QRMask111 is 8.
		/// </summary>
		AutoMask,
		QRMask000,	QRMask001,	QRMask010,	QRMask011,
		QRMask100,	QRMask101,	QRMask110,	QRMask111 };
	public enum QRConnects { NotConn, AutoConn, ManualConn };
	public enum PDFModels { PDFDefault, PDFEasy };
	public enum ErrorNumbers {
		/// <summary>
		/// errNoError is 0, the only value SetError ignores; members count up from each explicit
		/// start, so the general errors run from 101 (errType) to 119 (errCheckDigit).
		/// </summary>
		errNoError,
		errType = 101, errUnit, errZoom, errPoint, errRotate,
		errDpiX, errDpiY, errBlackRatio, errBarHeight, errBarWidth,
		errElement, errQuiet, errBarRatio, errCharGap, errFontSize,
		errCheckPattern, errCodeSet, errValue, errCheckDigit,
		/// <summary>
		/// QR codes run from 200 to 218 (errQRMask) and PDF417 codes from 300 to 311
		/// (errPDFSymbolOver); inserting a member shifts every later code in its group.
		/// </summary>
		errQRModel = 200, errQRType, errQRLevel, errQRConnectAct, errQRConnect,
		errQRSourceIsEmpty, errQRSourceIsLarge, errQRConnectPos, errQREscSeq, errQRECIAssin,
		errQRKanji, errQRNumChar, errQRAnkChar, errQRByteChar, errQRKanjiChar,
		errQRSymbolOver, errQRConnectMode, errQRTooManySymbol, errQRMask,
		errPDFModel = 300, errPDFColumn, errPDFRow, errPDFLevel, errPDFAspectRatio,
		errPDFSourceIsEmpty, errPDFSourceIsLarge, errPDFGLIValue, errPDFNumChar, errPDFTextChar,
		errPDFByteChar, errPDFSymbolOver };
}
