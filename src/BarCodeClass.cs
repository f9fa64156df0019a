/*
 * Turns the configured data into a barcode and draws it with GDI+. Linear codes (JAN/EAN, UPC,
 * ITF, Codabar, Code 39, Code 128/GS1-128 and custom element lists) become a list of bar and space
 * elements with text ranges. QR, PDF417 and custom matrix patterns become boolean module grids.
 * Every size query or drawing call reads ErrorNumber, which validates the settings and then calls
 * Encode to rebuild m_Elements, m_Texts and m_Matrices. Paint then reads those lists, either to
 * measure (with a null Graphics) or to draw, so encoding always runs just before painting. Lengths
 * are in the current Unit and are converted to device pixels with Zoom applied.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ZXing;
using ZXing.Common;
using ZXing.Common.ReedSolomon;
using ZXing.OneD;
using ZXing.PDF417;
using ZXing.PDF417.Internal;
using ZXing.QrCode.Internal;
using static WelvaLia.CheckPatterns;
using static WelvaLia.ErrorNumbers;
using static WelvaLia.ElementTypes;
using static WelvaLia.QRConnects;
using static WelvaLia.Types;
using QRVersion = ZXing.QrCode.Internal.Version;

namespace WelvaLia
{
	internal class BarCodeClass
	{
		/// <summary>
		/// The first 16 characters are data characters and the last four are start/stop letters. A
		/// character's index selects its entry in CodaBarCodes.
		/// </summary>
		private const string CodaBarChars = "0123456789-$:/.+ABCD";
		/// <summary>
		/// Index 43 is '*', which is used only as the start/stop character. Data is limited to the
		/// first 43 entries, and the Code 39 check character is the sum of data indices mod 43.
		/// </summary>
		private const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";
		/// <summary>
		/// Ten groups of five width flags, one group per digit, read at index digit*5 + position. A
		/// '1' marks a wide element.
		/// </summary>
		private const string ItfDigits = "00110100010100111000001011010001100000111001001010";
		/// <summary>
		/// Each value is written in binary, padded to 7 digits and passed to AddWidths, giving
		/// bar/space widths for one character.
		/// </summary>
		private static readonly int[] CodaBarCodes = { 3, 6, 9, 96, 18, 66, 33, 36, 48, 72, 12, 24, 69, 81, 84, 21, 26, 41, 11, 14 };
		/// <summary>
		/// Same scheme as CodaBarCodes, but padded to 9 binary digits per character.
		/// </summary>
		private static readonly int[] Code39Codes = {
			52, 289, 97, 352, 49, 304, 112, 37, 292, 100, 265, 73, 328, 25, 280, 88, 13, 268, 76, 28, 259, 67, 322,
			19, 274, 82, 7, 262, 70, 22, 385, 193, 448, 145, 400, 208, 133, 388, 196, 168, 162, 138, 42, 148 };

		private ConvertUnit m_Conv = new ConvertUnit();
		private Units m_nUnit = Units.Pixel;
		/// <summary>
		/// Custom linear pattern: each byte is cast straight to ElementTypes.
		/// </summary>
		private byte[] m_Pattern;
		/// <summary>
		/// Custom matrix pattern, row-major; any non-zero byte is a dark module.
		/// </summary>
		private byte[] m_MatrixPattern;
		private Size m_MatrixSize;
		/// <summary>
		/// Null when the current symbol is a matrix, which makes Paint take its matrix branch.
		/// </summary>
		private List<ElementTypes> m_Elements;
		/// <summary>
		/// Each entry is (text, first element index, end element index). Paint maps the indices to
		/// x positions.
		/// </summary>
		private List<Tuple<string, int, int>> m_Texts;
		/// <summary>
		/// Grids indexed [x, y]. Several grids appear side by side, such as connected QR symbols.
		/// </summary>
		private List<bool[,]> m_Matrices;

		public Types Type { get; set; }
		/// <summary>
		/// Alias of Type.
		/// </summary>
		public Types _Type { get { return Type; } set { Type = value; } }

		public Units Unit
		{
			get { return m_nUnit; }
			// Converts every stored length from the old unit to the new one before switching,
			// horizontal lengths with DpiX and vertical ones (bar height, font size) with DpiY.
			// _Unit switches the unit without converting anything.
			set
			{
				Func<float, float, float> to = (v, dpi) => m_Conv.ConvertUnits(m_nUnit, value, v, dpi);
				Element = to(Element, DpiX);
				Point = to(Point, DpiX);
				BarWidth = to(BarWidth, DpiX);
				Quiet = to(Quiet, DpiX);
				CharGap = to(CharGap, DpiX);
				BarHeight = to(BarHeight, DpiY);
				FontSize = to(FontSize, DpiY);
				m_nUnit = value;
			}
		}

		public Units _Unit { set { m_nUnit = value; } }
		/// <summary>
		/// Percentage applied to every length in Paint.
		/// </summary>
		public int Zoom { get; set; } = 100;
		public float Point { get; set; } = 4;
		public Rotates Rotate { get; set; }
		public float DpiX { get; set; } = 96;
		public float DpiY { get; set; } = 96;
		public int BlackRatio { get; set; } = 100;
		public float BarHeight { get; set; } = 50;
		public float BarWidth { get; set; }
		public bool CheckCharMode { get; set; }
		public bool DrawMessage { get; set; } = true;
		public bool FlatHeight { get; set; }
		public bool Bearer { get; set; }
		public float Element { get; set; } = 2;
		public float Quiet { get; set; } = 20;
		public float BarRatio { get; set; } = 2.5f;
		public float CharGap { get; set; } = 2;
		public float FontSize { get; set; }
		public char StartChar { get; set; } = 'A';
		public char StopChar { get; set; } = 'A';
		public CheckPatterns CheckPattern { get; set; }
		public CodeSets CodeSet { get; set; }
		public QRModels QRModel { get; set; } = QRModels.QRModel2;
		public QRTypes QRType { get; set; }
		public QRTypes QRAutoType { get; private set; }
		public QRLevels QRLevel { get; set; } = QRLevels.QRLevelM;
		public QRMasks QRMask { get; set; }
		public QRConnects QRConnect { get; set; }
		public int QRSymbolNumber { get; set; } = 1;
		public byte QREscCode { get; set; }
		public PDFModels PDFModel { get; set; }
		public int PDFColumn { get; set; }
		public int PDFRow { get; set; }
		public int PDFLevel { get; set; } = 2;
		public bool PDFInitialSymbol { get; set; }
		public float PDFRatio { get; set; } = 3;
		public Color BarColor { get; set; } = Color.Black;
		public Color BackColor { get; set; } = Color.White;
		public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 9);
		public TextRenderingHint TextRenderingHint { get; set; }
		public EmfType EmfType { get; set; } = EmfType.EmfPlusDual;
		public int BlackBarRevisionValue { get; set; }
		public int WhiteBarRevisionValue { get; set; }
		public byte[] ValueB { get; set; } = new byte[0];

		/// <summary>
		/// Value round-trips through code page 932. NativeValue maps each byte of ValueB to exactly
		/// one char (code page 28591), so byte positions equal string positions there, which
		/// EncodeQR depends on.
		/// </summary>
		public string Value { get { return Encoding.GetEncoding(932).GetString(ValueB); } set { ValueB = Encoding.GetEncoding(932).GetBytes(value); } }
		public string NativeValue { get { return Encoding.GetEncoding(28591).GetString(ValueB); } set { ValueB = Encoding.GetEncoding(28591).GetBytes(value); } }

		public ErrorNumbers ErrorNumber
		{
			// The first failing check in this order decides the error. When every check passes,
			// reading the property runs Encode and replaces the encoded lists. Accepted ranges
			// include BlackRatio 1–100, BarRatio 2–3, PDFColumn 0–30 and PDFLevel 0–8. PDFRow may
			// be 0 or 3–90, and 0 means automatic. QRSymbolNumber must be 1–16 only under manual
			// connection.
			get
			{
				ErrorNumbers e = Bad(Type) ? errType : Bad(m_nUnit) ? errUnit : Zoom <= 0 ? errZoom : Point <= 0 ? errPoint
					: Bad(Rotate) ? errRotate : DpiX <= 0 ? errDpiX : DpiY <= 0 ? errDpiY : BlackRatio < 1 || BlackRatio > 100 ? errBlackRatio
					: BarHeight <= 0 ? errBarHeight : BarWidth < 0 ? errBarWidth : Element <= 0 ? errElement : Quiet < 0 ? errQuiet
					: BarRatio < 2 || BarRatio > 3 ? errBarRatio : CharGap < 0 ? errCharGap : FontSize < 0 ? errFontSize
					: Type == CodaBar && ("ABCDabcd".IndexOf(StartChar) < 0 || "ABCDabcd".IndexOf(StopChar) < 0) ? errValue
					: Bad(CheckPattern) ? errCheckPattern : Bad(CodeSet) ? errCodeSet : QRModel != QRModels.QRModel2 ? errQRModel
					: Bad(QRType) ? errQRType : Bad(QRLevel) ? errQRLevel : Bad(QRMask) ? errQRMask : Bad(QRConnect) ? errQRConnectAct
					: QRConnect == ManualConn && (QRSymbolNumber < 1 || QRSymbolNumber > 16) ? errQRConnect
					: Bad(PDFModel) ? errPDFModel : PDFColumn < 0 || PDFColumn > 30 ? errPDFColumn
					: PDFRow != 0 && (PDFRow < 3 || PDFRow > 90) ? errPDFRow : PDFLevel < 0 || PDFLevel > 8 ? errPDFLevel
					: PDFRatio <= 0 ? errPDFAspectRatio : errNoError;
				return e != errNoError ? e : Encode();
			}
		}

		public string ErrorMessage
		{
			// Several data errors share one message. Any other error builds its text from the enum
			// name minus its first three characters, so errZoom yields "Zoom".
			get
			{
				ErrorNumbers e = ErrorNumber;
				switch (e)
				{
				case errNoError: return "";
				case errValue: case errCheckDigit: case errQREscSeq: case errQRECIAssin: return "データが不正です。";
				case errQRSourceIsEmpty: case errPDFSourceIsEmpty: return "データがありません。";
				case errQRSourceIsLarge: case errPDFSourceIsLarge: case errQRSymbolOver: case errPDFSymbolOver: case errQRTooManySymbol: return "データが大きすぎます。";
				}
				return e.ToString().Substring(3) + "の設定が不正です。";
			}
		}

		public void SetPattern(byte[] Pattern)
		{
			// Setting a linear pattern discards any matrix pattern; SetMatrixPattern does the
			// reverse. Encode uses the matrix only when Type is CustomBarCode.
			m_Pattern = Pattern;
			m_MatrixPattern = null;
		}

		public void SetMatrixPattern(byte[] Pattern, Size PatternSize)
		{
			m_MatrixPattern = Pattern;
			m_MatrixSize = PatternSize;
			m_Pattern = null;
		}

		public SizeF GetBarCodeSize(Units unit, float dpiX, float dpiY)
		{
			// Returns SizeF.Empty when settings or data are invalid; callers treat Empty as
			// failure.
			if (ErrorNumber != errNoError)
				return SizeF.Empty;
			// For odd Rotate values the symbol's horizontal axis runs along the device's vertical
			// one. Paint therefore measures the unrotated symbol with the DPIs swapped, and the
			// result is swapped back.
			bool turn = (int) Rotate % 2 == 1;
			SizeF sf = Paint(null, turn ? dpiY : dpiX, turn ? dpiX : dpiY);
			if (turn)
				sf = new SizeF(sf.Height, sf.Width);
			return new SizeF(m_Conv.ConvertUnits(Units.Pixel, unit, sf.Width, dpiX), m_Conv.ConvertUnits(Units.Pixel, unit, sf.Height, dpiY));
		}

		public float GetScaleWidth(Units unit)
		{
			return GetBarCodeSize(unit, DpiX, DpiY).Width;
		}

		public float GetScaleHeight(Units unit)
		{
			return GetBarCodeSize(unit, DpiX, DpiY).Height;
		}

		public void Draw(Graphics g, bool fillBack)
		{
			// Uses the target Graphics' own resolution.
			Draw(g, fillBack, g.DpiX, g.DpiY);
		}

		private void Draw(Graphics g, bool fillBack, float dpiX, float dpiY)
		{
			// Measuring here re-encodes, and Paint encodes nothing itself, so its lists are
			// current.
			SizeF sf = GetBarCodeSize(Units.Pixel, dpiX, dpiY);
			if (sf.IsEmpty)
				return;
			int r = (int) Rotate;
			GraphicsState state = g.Save();
			g.PageUnit = GraphicsUnit.Pixel;
			// The background is filled before the transform is applied, so it covers the already
			// rotated bounding box.
			if (fillBack)
				g.FillRectangle(new SolidBrush(BackColor), 0, 0, sf.Width, sf.Height);
			// Shifts the origin so the rotated drawing lands in positive coordinates. For r = 1
			// the 90° clockwise turn sends content to negative x, so x shifts by the rotated
			// width. r = 2 shifts both axes and r = 3 shifts only y.
			g.TranslateTransform(r == 1 || r == 2 ? sf.Width : 0, r >= 2 ? sf.Height : 0);
			g.RotateTransform(90 * r);
			Paint(g, r % 2 == 1 ? dpiY : dpiX, r % 2 == 1 ? dpiX : dpiY);
			// Restores the caller's page unit and transforms.
			g.Restore(state);
		}

		public Bitmap GetBitmap(bool setDpi)
		{
			SizeF sf = GetBarCodeSize(Units.Pixel, DpiX, DpiY);
			if (sf.IsEmpty)
				return null;
			// The size is truncated to whole pixels.
			Bitmap bmp = new Bitmap((int) sf.Width, (int) sf.Height);
			// setDpi only stamps the bitmap's resolution; drawing always uses DpiX and DpiY.
			if (setDpi)
				bmp.SetResolution(DpiX, DpiY);
			using (Graphics g = Graphics.FromImage(bmp))
				Draw(g, true, DpiX, DpiY);
			return bmp;
		}

		public Metafile GetMetafile()
		{
			// Records into an in-memory stream and returns null when the size is empty or
			// recording throws.
			return Record(null, new MemoryStream());
		}

		public bool SaveMetafile(string strFileName)
		{
			// Disposes the metafile after writing and returns whether recording succeeded.
			using (Metafile mf = Record(strFileName, null))
				return mf != null;
		}

		public bool SaveMetafile(Stream stream)
		{
			using (Metafile mf = Record(null, stream))
				return mf != null;
		}

		public bool PrintBarCode(float fx, float fy, string DocumentName)
		{
			// Returns false, without printing, when settings are invalid or printing throws.
			if (ErrorNumber != errNoError)
				return false;
			try
			{
				using (PrintDocument doc = new PrintDocument { DocumentName = DocumentName })
				{
					doc.PrintPage += (s, e) =>
					{
						e.Graphics.PageUnit = GraphicsUnit.Pixel;
						// fx and fy are offsets in the current Unit and are converted to the
						// printer's pixels.
						e.Graphics.TranslateTransform(ToPixel(fx, e.Graphics.DpiX, DpiX), ToPixel(fy, e.Graphics.DpiY, DpiY));
						Draw(e.Graphics, false);
					};
					doc.Print();
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static bool Bad(Enum value)
		{
			// True for any value that is not a declared member, such as an out-of-range integer
			// cast to the enum.
			return !Enum.IsDefined(value.GetType(), value);
		}

		private float ToPixel(float value, float dpi, float srcDpi)
		{
			// In Pixel mode a value counts as pixels at the configured source DPI and is rescaled
			// to the target DPI; other units convert directly at the target DPI.
			return m_nUnit == Units.Pixel ? m_Conv.ConvertPixel(srcDpi, dpi, value) : m_Conv.ConvertUnits(m_nUnit, Units.Pixel, value, dpi);
		}

		private Metafile Record(string file, Stream stream)
		{
			RectangleF frame = new RectangleF(PointF.Empty, GetBarCodeSize(Units.Pixel, DpiX, DpiY));
			if (frame.IsEmpty)
				return null;
			try
			{
				// A 1×1 bitmap supplies the reference device context the metafile constructor
				// needs.
				Graphics rg = Graphics.FromImage(new Bitmap(1, 1));
				IntPtr hdc = rg.GetHdc();
				Metafile mf = file != null ? new Metafile(file, hdc, frame, MetafileFrameUnit.Pixel, EmfType) : new Metafile(stream, hdc, frame, MetafileFrameUnit.Pixel, EmfType);
				rg.ReleaseHdc(hdc);
				using (Graphics g = Graphics.FromImage(mf))
					Draw(g, true, DpiX, DpiY);
				return mf;
			}
			catch (Exception)
			{
				return null;
			}
		}

		// 回転前の向きで描き(gがnullなら描かずに)、大きさを返します。
		private SizeF Paint(Graphics g, float dpiH, float dpiV)
		{
			// h converts horizontal lengths and vt vertical ones, both after applying Zoom.
			Func<float, float> h = v => ToPixel(v * Zoom / 100, dpiH, DpiX), vt = v => ToPixel(v * Zoom / 100, dpiV, DpiY);
			float quiet = h(Quiet), quietV = vt(Quiet), width = 0, height = 0;
			Brush brush = new SolidBrush(BarColor);
			if (m_Elements == null)
			{
				// Modules and rows are at least one pixel. PDF417 rows are PDFRatio times the
				// module height.
				float module = Math.Max(1, h(Point)), row = Math.Max(1, vt(Point * (Type == PDF417 ? PDFRatio : 1)));
				foreach (bool[,] m in m_Matrices)
				{
					// Each matrix gets a quiet zone on both sides, so neighbouring symbols end up
					// 2 × quiet apart.
					width += quiet;
					// The g != null test skips drawing when measuring, while the width below still
					// accumulates.
					for (int x = 0; g != null && x < m.GetLength(0); x++)
						for (int y = 0; y < m.GetLength(1); y++)
							if (m[x, y])
								g.FillRectangle(brush, width + x * module, quietV + y * row, module, row);
					width += m.GetLength(0) * module + quiet;
					// The height is the tallest matrix plus top and bottom quiet zones.
					height = Math.Max(height, m.GetLength(1) * row + 2 * quietV);
				}
				return new SizeF(width, height);
			}
			float narrow = Math.Max(1, h(Element)), wide = Math.Max(1, h(Element * BarRatio));
			// Bearer bars, when enabled, are twice the element width thick and at least one pixel.
			float barHeight = vt(BarHeight), bearer = Bearer ? Math.Max(1, ToPixel(Element * Zoom / 50, dpiV, DpiX)) : 0;
			// A positive FontSize overrides the Font's own size.
			float emSize = FontSize > 0 ? vt(FontSize) : m_Conv.ConvertGraphicsUnits(Font.Unit, Units.Pixel, Font.Size * Zoom / 100, dpiV);
			// Height of the text row, rounded up; zero when no message is drawn.
			float line = DrawMessage ? (float) Math.Ceiling(emSize * m_Conv.ConvertFromFontSize(Font)) : 0;
			// xs[i] is the left edge of element i and xs[Count] is the total width. Gap elements
			// use CharGap, elements at or above WideSpace are wide, and the rest are narrow.
			float[] xs = new float[m_Elements.Count + 1];
			for (int i = 0; i < m_Elements.Count; i++)
				xs[i + 1] = xs[i] + (m_Elements[i] == Gap ? h(CharGap) : m_Elements[i] >= WideSpace ? wide : narrow);
			// A positive BarWidth stretches every edge to that total width. Edges are rounded to
			// whole pixels after scaling: natural width 100, BarWidth 150 and an edge at 30 give
			// 45. Max(1, …) avoids dividing by zero when there are no elements.
			float bars = BarWidth > 0 ? h(BarWidth) : xs[xs.Length - 1], scale = bars / Math.Max(1, xs[xs.Length - 1]);
			for (int i = 0; i < xs.Length; i++)
				xs[i] = quiet + (float) Math.Round(xs[i] * scale);
			width = bars + 2 * quiet;
			// The height is bars plus text row plus a bearer band at top and bottom.
			SizeF size = new SizeF(width, barHeight + line + 2 * bearer);
			if (g == null)
				return size;
			// Bearer bands span the full width; with zero thickness they draw nothing.
			g.FillRectangle(brush, 0, 0, width, bearer);
			g.FillRectangle(brush, 0, bearer + barHeight, width, bearer);
			// Runs of adjacent elements of the same positive bar kind are drawn as one rectangle.
			// This avoids seams where encoders emit one element per module, as for Code 128 and
			// JAN. Spaces advance one element at a time.
			for (int i = 0, j; i < m_Elements.Count; i = j)
			{
				int kind = BarKind(m_Elements[i]);
				for (j = i + 1; j < m_Elements.Count && kind > 0 && BarKind(m_Elements[j]) == kind; j++)
					;
				// The drawn width is scaled by BlackRatio, adjusted by the revision values and
				// centred in its slot. With w = 10, BlackRatio 80, BlackBarRevisionValue 1 and
				// WhiteBarRevisionValue 0, drawn = 9 and the bar is inset 0.5 px.
				float w = xs[j] - xs[i], drawn = w * BlackRatio / 100 + BlackBarRevisionValue - WhiteBarRevisionValue;
				if (kind > 0)
					g.FillRectangle(brush, xs[i] + (w - drawn) / 2, bearer, drawn, barHeight + (kind - 1) * line / 2);
			}
			GraphicsPath path = new GraphicsPath();
			foreach (Tuple<string, int, int> t in m_Texts)
			{
				// A start index of -1 means the image's left edge, and an end index past the last
				// edge means its right edge. UPC-A's last digit uses 95..96: with 95 modules, xs
				// has 96 entries, so it lands in the right margin.
				float left = t.Item2 < 0 ? 0 : xs[t.Item2], right = t.Item3 < xs.Length ? xs[t.Item3] : width;
				path.AddString(t.Item1, Font.FontFamily, (int) Font.Style, emSize, new RectangleF(left, barHeight + 2 * bearer, right - left, line),
					new StringFormat(StringFormatFlags.NoWrap) { Alignment = StringAlignment.Center });
			}
			// Text is filled as a path, so anti-aliasing follows TextRenderingHint. It is set
			// after the bars, so only the text is affected.
			g.SmoothingMode = TextRenderingHint >= TextRenderingHint.AntiAliasGridFit ? SmoothingMode.AntiAlias : SmoothingMode.None;
			if (DrawMessage)
				g.FillPath(brush, path);
			return size;
		}

		private int BarKind(ElementTypes el)
		{
			// Returns 0 for non-bars, 1 for normal bars and 2 for long bars; FlatHeight draws long
			// bars at normal height.
			return el == LongBar ? (FlatHeight ? 1 : 2) : el == Bar || el == WideBar ? 1 : 0;
		}

		private ErrorNumbers Encode()
		{
			// Only types ordered before QRCode get an element list, and CustomBarCode gets one
			// only without a matrix pattern.
			m_Elements = Type < Types.QRCode && (Type != CustomBarCode || m_MatrixPattern == null) ? new List<ElementTypes>() : null;
			m_Texts = new List<Tuple<string, int, int>>();
			m_Matrices = new List<bool[,]>();
			string v = Value;
			switch (Type)
			{
			case JAN13: case JAN8: case UPCA: case UPCE:
				return EncodeJan(v);
			case ITF6: case ITF14: case ITF16: case ITF:
				return EncodeItf(v);
			case CodaBar:
				return EncodeCodaBar(v);
			case Code39:
				// The check character is the sum of indices mod 43; for "A1", 10 + 1 = 11 gives
				// 'B'. The result is wrapped in '*'.
				return v.Any(c => Code39Chars.IndexOf(c, 0, 43) < 0) ? errValue : AddChars("*" + v + (CheckCharMode ? Code39Chars[v.Sum(c => Code39Chars.IndexOf(c)) % 43] + "*" : "*"), Code39Chars, Code39Codes, 9);
			case Code128: case EAN128:
				return EncodeCode128(v);
			case CustomBarCode:
				return EncodeCustom(v);
			case Types.QRCode:
				return EncodeQR();
			}
			return EncodePdf();
		}

		private static bool IsDigits(string s)
		{
			// True for an empty string.
			return s.All(c => c >= '0' && c <= '9');
		}

		private static int WeightSum(string s, Func<int, int> weight, bool addDigits)
		{
			// Weights are applied from the rightmost digit (i = 0). With addDigits, each product's
			// digits are summed, so 7 × 2 = 14 adds 5.
			int sum = 0;
			for (int i = 0; i < s.Length; i++)
			{
				int p = (s[s.Length - 1 - i] - '0') * weight(i);
				sum += addDigits ? p / 10 + p % 10 : p;
			}
			return sum;
		}

		private static char Modulus10(string s)
		{
			// Weights 3, 1, 3, … from the right. For "12": 2×3 + 1×1 = 7, giving (10 − 7) % 10 =
			// 3.
			return (char) ('0' + (10 - WeightSum(s, i => 3 - i % 2 * 2, false) % 10) % 10);
		}

		private ErrorNumbers AddText(string text, int from, int to)
		{
			// Always returns errNoError so encoders can end with this call.
			m_Texts.Add(Tuple.Create(text, from, to));
			return errNoError;
		}

		// 0が細、1が太。バーから始めて交互に加えます。
		private void AddWidths(string widths)
		{
			// Bars take (ElementTypes)1 or 4 and spaces 0 or 3, depending on the width digit; "01"
			// adds a narrow bar then a wide space.
			for (int i = 0; i < widths.Length; i++)
				m_Elements.Add((ElementTypes) ((i + 1) % 2 + (widths[i] - '0') * 3));
		}

		private ErrorNumbers AddChars(string s, string chars, int[] codes, int count)
		{
			for (int i = 0; i < s.Length; i++)
			{
				if (i > 0)
					m_Elements.Add(Gap);
				// The code's binary digits are read most significant first, one per element. A Gap
				// separates consecutive characters.
				AddWidths(Convert.ToString(codes[chars.IndexOf(s[i])], 2).PadLeft(count, '0'));
			}
			return AddText(s, 0, m_Elements.Count);
		}

		private ErrorNumbers EncodeJan(string v)
		{
			// The length is indexed by the type's integer value. Input may carry one extra digit,
			// which is dropped and recomputed. UPC-E must start with 0 or 1.
			int len = new[] { 12, 7, 11, 7 }[(int) Type];
			if (!IsDigits(v) || v.Length < len || v.Length > len + 1 || Type == UPCE && v[0] > '1')
				return errValue;
			v = v.Substring(0, len);
			// The UPC-E check digit is computed on the expanded UPC-A form. UPC-A is encoded as
			// EAN-13 with a leading 0.
			v += Modulus10(Type == UPCE ? UPCEReader.convertUPCEtoUPCA(v) : v);
			bool[] modules = Type == JAN8 ? new EAN8Writer().encode(v) : Type == UPCE ? new UPCEWriter().encode(v)
				: new EAN13Writer().encode(Type == UPCA ? "0" + v : v);
			// 文字の組の文字数と範囲です。組の外のバーはロングバーです。
			int[] t = new[] { new[] { 1, -1, 0, 6, 3, 45, 6, 50, 92 }, new[] { 4, 3, 31, 4, 36, 64 },
				new[] { 1, -1, 0, 5, 10, 45, 5, 50, 85, 1, 95, 96 }, new[] { 1, -1, 0, 6, 3, 45, 1, 51, 52 } }[(int) Type];
			for (int i = 0; i < modules.Length; i++)
				m_Elements.Add(!modules[i] ? Space : Enumerable.Range(0, t.Length / 3).Any(k => i >= t[k * 3 + 1] && i < t[k * 3 + 2]) ? Bar : LongBar);
			for (int k = 0, p = 0; k < t.Length; p += t[k], k += 3)
				AddText(v.Substring(p, t[k]), t[k + 1], t[k + 2]);
			return errNoError;
		}

		private ErrorNumbers EncodeItf(string v)
		{
			// ITF6, ITF14 and ITF16 take 5, 13 and 15 digits plus a recomputed check digit. Plain
			// ITF takes any length and adds a check digit only with CheckCharMode.
			int len = new[] { 5, 13, 15, v.Length }[Type - ITF6];
			if (!IsDigits(v) || v.Length < len || v.Length > len + 1)
				return errValue;
			v = v.Substring(0, len);
			if (Type != ITF || CheckCharMode)
				v += Modulus10(v);
			// Digits are interleaved in pairs, so an odd count gets a leading zero.
			if (v.Length % 2 == 1)
				v = "0" + v;
			// "0000" is the narrow start pattern and "100" the stop pattern.
			StringBuilder widths = new StringBuilder("0000");
			for (int i = 0; i < v.Length * 5; i++)
				widths.Append(ItfDigits[(v[i / 10 * 2 + i % 2] - '0') * 5 + i % 10 / 2]);
			AddWidths(widths.Append("100").ToString());
			return AddText(v, 0, m_Elements.Count);
		}

		private ErrorNumbers EncodeCodaBar(string v)
		{
			// Only the 16 data characters are allowed; start and stop letters come from StartChar
			// and StopChar.
			if (v.Any(c => CodaBarChars.IndexOf(c, 0, 16) < 0))
				return errValue;
			string s = char.ToUpper(StartChar) + v, stop = char.ToUpper(StopChar).ToString();
			if (!CheckCharMode)
				return AddChars(s + stop, CodaBarChars, CodaBarCodes, 7);
			CheckPatterns p = CheckPattern;
			int check;
			// Mod 16 sums the indices of start, data and stop characters: "A1B" gives 16 + 1 + 17
			// = 34 and (16 − 2) % 16 = 14, which is '.'. Every other pattern needs digit-only
			// data.
			if (p == Md16)
				check = (16 - (s + stop).Sum(c => CodaBarChars.IndexOf(c)) % 16) % 16;
			else if (!IsDigits(v) || p == Md11W && v.Length > 12 || p == DR7 && v.Length > 9)
				return errCheckPattern;
			else if (p == DR7)
				check = (int) (long.Parse("0" + v) % 7);
			else if (p == Md11 || p == Md11W)
				check = (11 - WeightSum(v, i => p == Md11 ? 2 + i % 6 : 2 + i, false) % 11) % 11;
			else
				check = (10 - WeightSum(v, i => p == Md10W3 ? 3 - i % 2 * 2 : 2 - i % 2, p == Rz) % 10) % 10;
			// Mod 11 can produce 10, which has no single character, so it is rejected except under
			// Md16.
			return check == 10 && p != Md16 ? errCheckDigit : AddChars(s + CodaBarChars[check] + stop, CodaBarChars, CodaBarCodes, 7);
		}

		private ErrorNumbers EncodeCode128(string v)
		{
			// Only ASCII is accepted.
			if (v.Any(c => c > 127))
				return errValue;
			Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
			if (CodeSet != CodeSets.CodeSetAuto)
				hints[EncodeHintType.FORCE_CODE_SET] = CodeSet.ToString().Substring(7);
			string contents = v;
			if (Type == EAN128)
			{
				// Input must be exactly a sequence of "(AI)data" groups with 2–4 digit AIs.
				Match[] ais = Regex.Matches(v, @"\((\d{2,4})\)([^()]+)").Cast<Match>().ToArray();
				if (ais.Length == 0 || string.Concat(ais.Select(m => m.Value)) != v)
					return errValue;
				contents = string.Concat(ais.Select((m, i) => m.Groups[1].Value + m.Groups[2].Value
					+ (i == ais.Length - 1 || Regex.IsMatch(m.Value, @"^\((0[0-4]|1[1-9]|20|3[1-6]|41)") ? "" : "\u00f1")));
				hints[EncodeHintType.GS1_FORMAT] = true;
			}
			try
			{
				foreach (bool b in new Code128Writer().encode(contents, hints))
					m_Elements.Add(b ? Bar : Space);
			}
			catch (ArgumentException)
			{
				// The writer's ArgumentException, for example when content doesn't fit the forced
				// code set, becomes a code-set error.
				return errCodeSet;
			}
			return AddText(v, 0, m_Elements.Count);
		}

		private ErrorNumbers EncodeCustom(string v)
		{
			if (m_MatrixPattern != null)
			{
				int w = m_MatrixSize.Width;
				// The pattern length must be exactly width × height.
				if (w <= 0 || m_MatrixPattern.Length != w * m_MatrixSize.Height)
					return errValue;
				bool[,] m = new bool[w, m_MatrixSize.Height];
				for (int i = 0; i < m_MatrixPattern.Length; i++)
					m[i % w, i / w] = m_MatrixPattern[i] != 0;
				m_Matrices.Add(m);
				return errNoError;
			}
			m_Elements.AddRange((m_Pattern ?? new byte[0]).Select(b => (ElementTypes) b));
			// Values above Gap are not valid elements; a null pattern yields no elements.
			return m_Elements.Any(el => el > Gap) ? errValue : AddText(v, 0, m_Elements.Count);
		}

		private ErrorNumbers EncodePdf()
		{
			string v = NativeValue;
			if (v.Length == 0)
				return errPDFSourceIsEmpty;
			Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>
			{
				{ EncodeHintType.MARGIN, 0 },
				{ EncodeHintType.PDF417_COMPACT, PDFModel == PDFModels.PDFEasy },
				{ EncodeHintType.PDF417_DIMENSIONS, new Dimensions(PDFColumn > 0 ? PDFColumn : 1, PDFColumn > 0 ? PDFColumn : 30, PDFRow > 0 ? PDFRow : 3, PDFRow > 0 ? PDFRow : 90) },
				{ EncodeHintType.ERROR_CORRECTION, PDFLevel },
				{ EncodeHintType.CHARACTER_SET, "ISO-8859-1" }
			};
			BitMatrix bm;
			try
			{
				bm = new PDF417Writer().encode(v, BarcodeFormat.PDF_417, 0, 0, hints);
				// When any cell in the leftmost column is light, the symbol is encoded again with
				// a requested height of 1, and that result is kept.
				if (Enumerable.Range(0, bm.Height).Any(y => !bm[0, y]))
					bm = new PDF417Writer().encode(v, BarcodeFormat.PDF_417, 0, 1, hints);
			}
			catch (WriterException)
			{
				return PDFColumn > 0 || PDFRow > 0 ? errPDFSymbolOver : errPDFSourceIsLarge;
			}
			// Each group of four matrix rows is treated as one symbol row, and only the first of
			// each group is kept; Paint applies PDFRatio for row height.
			bool[,] m = new bool[bm.Width, bm.Height / 4];
			for (int i = 0; i < m.Length; i++)
				m[i % bm.Width, i / bm.Width] = bm[i % bm.Width, i / bm.Width * 4];
			m_Matrices.Add(m);
			return errNoError;
		}

		private ErrorNumbers EncodeQR()
		{
			byte[] src = ValueB;
			List<byte> data = new List<byte>();
			List<int> ecis = new List<int>();
			int eci = -1;
			for (int i = 0; i < src.Length; i++)
			{
				// An escape byte followed by six ASCII digits sets an ECI for the next data byte,
				// and a doubled escape byte stores one literal escape byte. An escape at the end
				// of the input fails the digit check.
				if (QREscCode != 0 && src[i] == QREscCode && (i + 1 >= src.Length || src[++i] != QREscCode))
				{
					string digits = NativeValue.Substring(i, Math.Min(6, src.Length - i));
					if (!Regex.IsMatch(digits, @"^\d{6}$"))
						return errQREscSeq;
					eci = int.Parse(digits);
					if (eci > 811799)
						return errQRECIAssin;
					// Together with the loop increment, this skips the six digits. A later
					// sequence before any data byte replaces the earlier ECI.
					i += 5;
					continue;
				}
				data.Add(src[i]);
				ecis.Add(eci);
				// ecis parallels data, holding -1 where no ECI switch occurs.
				eci = -1;
			}
			if (data.Count == 0)
				return errQRSourceIsEmpty;
			int count = QRConnect == ManualConn ? QRSymbolNumber : 1, version = (int) QRType;
			// More symbols than bytes would leave some symbol empty.
			if (count > data.Count)
				return errQRConnect;
			// Automatic connection adds symbols until the data fits at the fixed version, or at
			// version 40 when the version is automatic, and gives up after 16.
			for (; QRConnect == AutoConn && QRParts(data, ecis, count, version > 0 ? version : 40) == null; count++)
				if (count == 16)
					return errQRTooManySymbol;
			// An automatic version picks the smallest version from 1 that fits; a fixed version
			// skips this loop.
			for (version = Math.Max(version, 1); version < 40 && QRType == QRTypes.QRAuto && QRParts(data, ecis, count, version) == null; version++)
				;
			List<BitArray> parts = QRParts(data, ecis, count, version);
			if (parts == null)
				return QRConnect == NotConn && QRType == QRTypes.QRAuto ? errQRSourceIsLarge : errQRSymbolOver;
			// Reports the version actually used.
			QRAutoType = (QRTypes) version;
			foreach (BitArray bits in parts)
				m_Matrices.Add(QRMatrix(bits, QRVersion.getVersionForNumber(version)));
			return errNoError;
		}

		// 収まらなければnullです。
		private List<BitArray> QRParts(List<byte> data, List<int> ecis, int count, int version)
		{
			QRVersion ver = QRVersion.getVersionForNumber(version);
			// Capacity is the data codewords (total minus error-correction) in bits.
			int capacity = (ver.TotalCodewords - ver.getECBlocksForLevel(QRErrorLevel).TotalECCodewords) * 8;
			List<BitArray> parts = new List<BitArray>();
			for (int n = 0, start = 0, end; n < count; n++, start = end)
			{
				// Bytes are split evenly and earlier symbols take the remainder: 10 bytes in 3
				// symbols gives 4, 3, 3.
				end = start + data.Count / count + (n < data.Count % count ? 1 : 0);
				BitArray bits = new BitArray();
				if (count > 1)
					bits.appendBits(3 << 16 | n << 12 | count - 1 << 8 | data.Aggregate(0, (a, b) => a ^ b), 20);
				for (int i = start, j; i < end; i = j)
				{
					// A byte-mode segment runs until the next byte that carries an ECI.
					for (j = i + 1; j < end && ecis[j] < 0; j++)
						;
					int e = ecis[i];
					if (e >= 0)
					{
						bits.appendBits(7, 4);
						// The ECI designator takes 8, 16 or 24 bits, with prefix bits 0, 10 or 110
						// set by the OR masks.
						bits.appendBits(e < 128 ? e : e < 16384 ? e | 0x8000 : e | 0xC00000, e < 128 ? 8 : e < 16384 ? 16 : 24);
					}
					bits.appendBits(4, 4);
					bits.appendBits(j - i, Mode.BYTE.getCharacterCountBits(ver));
					for (int k = i; k < j; k++)
						bits.appendBits(data[k], 8);
				}
				if (bits.Size > capacity)
					return null;
				// Up to four terminator bits, then zero bits to a byte boundary, then alternating
				// 0xEC/0x11 pad codewords.
				bits.appendBits(0, Math.Min(4, capacity - bits.Size));
				bits.appendBits(0, (8 - bits.Size % 8) % 8);
				for (int i = 0; bits.Size < capacity; i++)
					bits.appendBits(i % 2 == 0 ? 0xEC : 0x11, 8);
				parts.Add(bits);
			}
			return parts;
		}

		private ErrorCorrectionLevel QRErrorLevel
		{
			// Maps QRLevel's integer value to the format-information bits that forBits expects.
			get { return ErrorCorrectionLevel.forBits(new[] { 1, 0, 3, 2 }[(int) QRLevel]); }
		}

		private bool[,] QRMatrix(BitArray bits, QRVersion ver)
		{
			byte[] bytes = new byte[bits.SizeInBytes];
			bits.toBytes(0, bytes, 0, bytes.Length);
			QRVersion.ECBlocks ecBlocks = ver.getECBlocksForLevel(QRErrorLevel);
			int ec = ecBlocks.ECCodewordsPerBlock, offset = 0;
			List<int[]> blocks = new List<int[]>();
			// The data codewords are cut into the blocks the version and level define, and each
			// block gets Reed–Solomon codewords appended.
			foreach (QRVersion.ECB ecb in ecBlocks.getECBlocks())
				for (int n = 0; n < ecb.Count; n++, offset += ecb.DataCodewords)
				{
					int[] block = new int[ecb.DataCodewords + ec];
					Array.Copy(bytes, offset, block, 0, ecb.DataCodewords);
					new ReedSolomonEncoder(GenericGF.QR_CODE_FIELD_256).encode(block, ec);
					blocks.Add(block);
				}
			BitArray final = new BitArray();
			// Data codewords are interleaved column by column across blocks, and shorter blocks
			// drop out of the last column. Error-correction codewords are interleaved afterwards.
			for (int i = 0; i < blocks.Last().Length - ec; i++)
				foreach (int[] block in blocks.Where(b => i < b.Length - ec))
					final.appendBits(block[i], 8);
			for (int i = 0; i < ec; i++)
				foreach (int[] block in blocks)
					final.appendBits(block[block.Length - ec + i], 8);
			int dim = ver.DimensionForVersion, best = int.MaxValue;
			bool[,] result = new bool[dim, dim];
			for (int mask = 0; mask < 8; mask++)
			{
				ByteMatrix m = new ByteMatrix(dim, dim);
				MatrixUtil.buildMatrix(final, QRErrorLevel, ver, mask, m);
				int penalty = MaskUtil.applyMaskPenaltyRule1(m) + MaskUtil.applyMaskPenaltyRule2(m) + MaskUtil.applyMaskPenaltyRule3(m) + MaskUtil.applyMaskPenaltyRule4(m);
				// All eight masks are built. AutoMask keeps the lowest total penalty, and ties
				// keep the earlier mask; otherwise mask number QRMask − 1 is kept.
				if (QRMask == QRMasks.AutoMask ? penalty < best : mask == (int) QRMask - 1)
				{
					best = penalty;
					for (int i = 0; i < dim * dim; i++)
						result[i % dim, i / dim] = m[i % dim, i / dim] == 1;
				}
			}
			return result;
		}
	}
}
