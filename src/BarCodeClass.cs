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
using QRVersion = ZXing.QrCode.Internal.Version;

namespace WelvaLia
{
	/// <summary>
	/// バーコードの設定、エンコード、描画と出力を行うクラスです。
	/// </summary>
	internal class BarCodeClass
	{
		private const string CodaBarChars = "0123456789-$:/.+ABCD";
		private const string Code39Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-. $/+%*";
		private const string ItfDigits = "00110100010100111000001011010001100000111001001010";
		private static readonly int[] CodaBarCodes = { 3, 6, 9, 96, 18, 66, 33, 36, 48, 72, 12, 24, 69, 81, 84, 21, 26, 41, 11, 14 };
		private static readonly int[] Code39Codes = {
			52, 289, 97, 352, 49, 304, 112, 37, 292, 100, 265, 73, 328, 25, 280, 88, 13, 268, 76, 28, 259, 67, 322,
			19, 274, 82, 7, 262, 70, 22, 385, 193, 448, 145, 400, 208, 133, 388, 196, 168, 162, 138, 42, 148 };

		private ConvertUnit m_Conv = new ConvertUnit();
		private Units m_nUnit = Units.Pixel;
		private byte[] m_Pattern;
		private byte[] m_MatrixPattern;
		private Size m_MatrixSize;
		private List<ElementTypes> m_Elements;
		private List<Tuple<string, int, int>> m_Texts;
		private List<bool[,]> m_Matrices;
		private float m_RowRatio;

		#region プロパティー

		public Types Type { get; set; }
		public Types _Type { get { return Type; } set { Type = value; } }

		public Units Unit
		{
			get { return m_nUnit; }
			set
			{
				Element = ConvertTo(value, Element, DpiX);
				Point = ConvertTo(value, Point, DpiX);
				BarWidth = ConvertTo(value, BarWidth, DpiX);
				Quiet = ConvertTo(value, Quiet, DpiX);
				CharGap = ConvertTo(value, CharGap, DpiX);
				BarHeight = ConvertTo(value, BarHeight, DpiY);
				FontSize = ConvertTo(value, FontSize, DpiY);
				m_nUnit = value;
			}
		}

		public Units _Unit { set { m_nUnit = value; } }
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

		public string Value
		{
			get { return Encoding.GetEncoding(932).GetString(ValueB); }
			set { ValueB = Encoding.GetEncoding(932).GetBytes(value); }
		}

		public string NativeValue
		{
			get { return Encoding.GetEncoding(28591).GetString(ValueB); }
			set { ValueB = Encoding.GetEncoding(28591).GetBytes(value); }
		}

		public ErrorNumbers ErrorNumber
		{
			get
			{
				ErrorNumbers e = Bad(Type) ? ErrorNumbers.errType : Bad(m_nUnit) ? ErrorNumbers.errUnit
					: Zoom <= 0 ? ErrorNumbers.errZoom : Point <= 0 ? ErrorNumbers.errPoint : Bad(Rotate) ? ErrorNumbers.errRotate
					: DpiX <= 0 ? ErrorNumbers.errDpiX : DpiY <= 0 ? ErrorNumbers.errDpiY
					: BlackRatio < 1 || BlackRatio > 100 ? ErrorNumbers.errBlackRatio
					: BarHeight <= 0 ? ErrorNumbers.errBarHeight : BarWidth < 0 ? ErrorNumbers.errBarWidth
					: Element <= 0 ? ErrorNumbers.errElement : Quiet < 0 ? ErrorNumbers.errQuiet
					: BarRatio < 2 || BarRatio > 3 ? ErrorNumbers.errBarRatio : CharGap < 0 ? ErrorNumbers.errCharGap
					: FontSize < 0 ? ErrorNumbers.errFontSize
					: Type == Types.CodaBar && ("ABCDabcd".IndexOf(StartChar) < 0 || "ABCDabcd".IndexOf(StopChar) < 0) ? ErrorNumbers.errValue
					: Bad(CheckPattern) ? ErrorNumbers.errCheckPattern : Bad(CodeSet) ? ErrorNumbers.errCodeSet
					: QRModel != QRModels.QRModel2 ? ErrorNumbers.errQRModel : Bad(QRType) ? ErrorNumbers.errQRType
					: Bad(QRLevel) ? ErrorNumbers.errQRLevel : Bad(QRMask) ? ErrorNumbers.errQRMask
					: Bad(QRConnect) ? ErrorNumbers.errQRConnectAct
					: QRConnect == QRConnects.ManualConn && (QRSymbolNumber < 1 || QRSymbolNumber > 16) ? ErrorNumbers.errQRConnect
					: Bad(PDFModel) ? ErrorNumbers.errPDFModel : PDFColumn < 0 || PDFColumn > 30 ? ErrorNumbers.errPDFColumn
					: PDFRow != 0 && (PDFRow < 3 || PDFRow > 90) ? ErrorNumbers.errPDFRow
					: PDFLevel < 0 || PDFLevel > 8 ? ErrorNumbers.errPDFLevel : PDFRatio <= 0 ? ErrorNumbers.errPDFAspectRatio
					: ErrorNumbers.errNoError;
				return e != ErrorNumbers.errNoError ? e : Encode();
			}
		}

		public string ErrorMessage
		{
			get
			{
				ErrorNumbers e = ErrorNumber;
				switch (e)
				{
				case ErrorNumbers.errNoError: return "";
				case ErrorNumbers.errValue: return "データが不正です。";
				case ErrorNumbers.errCheckDigit: return "チェックキャラクタを計算できません。";
				case ErrorNumbers.errQRSourceIsEmpty: case ErrorNumbers.errPDFSourceIsEmpty: return "データがありません。";
				case ErrorNumbers.errQRSourceIsLarge: case ErrorNumbers.errPDFSourceIsLarge: return "データが大きすぎます。";
				case ErrorNumbers.errQRSymbolOver: case ErrorNumbers.errPDFSymbolOver: return "データがシンボルに収まりません。";
				case ErrorNumbers.errQREscSeq: return "エスケープシーケンスが不正です。";
				case ErrorNumbers.errQRECIAssin: return "ECI指定番号が不正です。";
				case ErrorNumbers.errQRTooManySymbol: return "連結するシンボルが16を超えます。";
				case ErrorNumbers.errQRConnect: return "連結するシンボル数が不正です。";
				case ErrorNumbers.errQRConnectAct: return "連結の方法が不正です。";
				}
				return e.ToString().Substring(3) + "の設定が不正です。";
			}
		}

		#endregion

		#region メソッド

		public void SetPattern(byte[] Pattern)
		{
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
			if (ErrorNumber != ErrorNumbers.errNoError)
				return SizeF.Empty;
			bool turn = ((int) Rotate & 1) == 1;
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
			Draw(g, fillBack, g.DpiX, g.DpiY);
		}

		private void Draw(Graphics g, bool fillBack, float dpiX, float dpiY)
		{
			SizeF sf = GetBarCodeSize(Units.Pixel, dpiX, dpiY);
			if (sf.IsEmpty)
				return;
			int r = (int) Rotate;
			GraphicsState state = g.Save();
			g.PageUnit = GraphicsUnit.Pixel;
			if (fillBack)
				using (Brush b = new SolidBrush(BackColor))
					g.FillRectangle(b, 0, 0, sf.Width, sf.Height);
			g.TranslateTransform(r == 1 || r == 2 ? sf.Width : 0, r >= 2 ? sf.Height : 0);
			g.RotateTransform(90 * r);
			Paint(g, (r & 1) == 1 ? dpiY : dpiX, (r & 1) == 1 ? dpiX : dpiY);
			g.Restore(state);
		}

		public Bitmap GetBitmap(bool setDpi)
		{
			SizeF sf = GetBarCodeSize(Units.Pixel, DpiX, DpiY);
			if (sf.IsEmpty)
				return null;
			Bitmap bmp = new Bitmap((int) sf.Width, (int) sf.Height);
			if (setDpi)
				bmp.SetResolution(DpiX, DpiY);
			using (Graphics g = Graphics.FromImage(bmp))
				Draw(g, true, DpiX, DpiY);
			return bmp;
		}

		public Metafile GetMetafile()
		{
			return ErrorNumber == ErrorNumbers.errNoError ? Record(null, null) : null;
		}

		public bool SaveMetafile(string strFileName)
		{
			return Save(strFileName, null);
		}

		public bool SaveMetafile(Stream stream)
		{
			return Save(null, stream);
		}

		public bool PrintBarCode(float fx, float fy, string DocumentName)
		{
			if (ErrorNumber != ErrorNumbers.errNoError)
				return false;
			try
			{
				using (PrintDocument doc = new PrintDocument())
				{
					doc.DocumentName = DocumentName;
					doc.PrintPage += (s, e) =>
					{
						e.Graphics.PageUnit = GraphicsUnit.Pixel;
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

		#endregion

		private static bool Bad(Enum value)
		{
			return !Enum.IsDefined(value.GetType(), value);
		}

		private float ConvertTo(Units unit, float value, float dpi)
		{
			return m_Conv.ConvertUnits(m_nUnit, unit, value, dpi);
		}

		// 長さ(Unit)を解像度dpiのピクセルにします。srcDpiはPixel単位の長さの解像度です。
		private float ToPixel(float value, float dpi, float srcDpi)
		{
			return m_nUnit == Units.Pixel ? m_Conv.ConvertPixel(srcDpi, dpi, value) : m_Conv.ConvertUnits(m_nUnit, Units.Pixel, value, dpi);
		}

		private float Zoomed(float value, float dpi, float srcDpi)
		{
			return ToPixel(value * Zoom / 100, dpi, srcDpi);
		}

		private bool Save(string file, Stream stream)
		{
			if (ErrorNumber != ErrorNumbers.errNoError)
				return false;
			try
			{
				Record(file, stream).Dispose();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private Metafile Record(string file, Stream stream)
		{
			SizeF sf = GetBarCodeSize(Units.Pixel, DpiX, DpiY);
			RectangleF frame = new RectangleF(PointF.Empty, sf);
			using (Bitmap bmp = new Bitmap(1, 1))
			using (Graphics rg = Graphics.FromImage(bmp))
			{
				IntPtr hdc = rg.GetHdc();
				Metafile mf = file != null ? new Metafile(file, hdc, frame, MetafileFrameUnit.Pixel, EmfType)
					: stream != null ? new Metafile(stream, hdc, frame, MetafileFrameUnit.Pixel, EmfType)
					: new Metafile(hdc, frame, MetafileFrameUnit.Pixel, EmfType);
				rg.ReleaseHdc(hdc);
				using (Graphics g = Graphics.FromImage(mf))
					Draw(g, true, DpiX, DpiY);
				return mf;
			}
		}

		// シンボルを回転前の向きで描き(gがnullなら描かずに)、その大きさをピクセルで返します。
		private SizeF Paint(Graphics g, float dpiH, float dpiV)
		{
			float quiet = Zoomed(Quiet, dpiH, DpiX), quietV = Zoomed(Quiet, dpiV, DpiY), width = 0, height = 0;
			Brush brush = g == null ? null : new SolidBrush(BarColor);
			if (m_Elements == null)
			{
				float module = Math.Max(1, Zoomed(Point, dpiH, DpiX)), row = Math.Max(1, Zoomed(Point * m_RowRatio, dpiV, DpiY));
				foreach (bool[,] m in m_Matrices)
				{
					width += quiet;
					for (int x = 0; g != null && x < m.GetLength(0); x++)
						for (int y = 0; y < m.GetLength(1); y++)
							if (m[x, y])
								g.FillRectangle(brush, width + x * module, quietV + y * row, module, row);
					width += m.GetLength(0) * module + quiet;
					height = Math.Max(height, m.GetLength(1) * row + 2 * quietV);
				}
				return new SizeF(width, height);
			}
			float narrow = Math.Max(1, Zoomed(Element, dpiH, DpiX)), wide = Math.Max(1, Zoomed(Element * BarRatio, dpiH, DpiX));
			float gap = Zoomed(CharGap, dpiH, DpiX), barHeight = Zoomed(BarHeight, dpiV, DpiY), lineHeight = 0;
			float bearer = Bearer ? Math.Max(1, Zoomed(Element * 2, dpiV, DpiX)) : 0, emSize = 0;
			if (DrawMessage)
			{
				emSize = FontSize > 0 ? Zoomed(FontSize, dpiV, DpiY) : m_Conv.ConvertGraphicsUnits(Font.Unit, Units.Pixel, Font.Size * Zoom / 100, dpiV);
				lineHeight = (float) Math.Ceiling(emSize * m_Conv.ConvertFromFontSize(Font));
			}
			float[] xs = new float[m_Elements.Count + 1];
			for (int i = 0; i < m_Elements.Count; i++)
			{
				ElementTypes el = m_Elements[i];
				xs[i + 1] = xs[i] + (el == ElementTypes.Gap ? gap : el >= ElementTypes.WideSpace ? wide : narrow);
			}
			float bars = BarWidth > 0 ? Zoomed(BarWidth, dpiH, DpiX) : xs[xs.Length - 1], scale = bars / Math.Max(1, xs[xs.Length - 1]);
			for (int i = 0; i < xs.Length; i++)
				xs[i] = quiet + (float) Math.Round(xs[i] * scale);
			width = bars + 2 * quiet;
			height = barHeight + lineHeight + 2 * bearer;
			if (g == null)
				return new SizeF(width, height);
			g.FillRectangle(brush, 0, 0, bearer > 0 ? width : 0, bearer);
			g.FillRectangle(brush, 0, bearer + barHeight, bearer > 0 ? width : 0, bearer);
			for (int i = 0, j; i < m_Elements.Count; i = j)
			{
				ElementTypes el = m_Elements[i];
				bool isLong = el == ElementTypes.LongBar && !FlatHeight;
				for (j = i + 1; j < m_Elements.Count && IsBar(el) && IsBar(m_Elements[j]) && (m_Elements[j] == ElementTypes.LongBar && !FlatHeight) == isLong; j++)
					;
				if (!IsBar(el))
					continue;
				float w = xs[j] - xs[i], drawn = w * BlackRatio / 100 + BlackBarRevisionValue - WhiteBarRevisionValue;
				g.FillRectangle(brush, xs[i] + (w - drawn) / 2, bearer, drawn, barHeight + (isLong ? lineHeight / 2 : 0));
			}
			using (GraphicsPath path = new GraphicsPath())
			using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap) { Alignment = StringAlignment.Center })
			{
				foreach (Tuple<string, int, int> t in m_Texts)
				{
					float left = t.Item2 < 0 ? 0 : t.Item2 >= xs.Length ? width : xs[t.Item2];
					float right = t.Item3 >= xs.Length ? width : xs[t.Item3];
					path.AddString(t.Item1, Font.FontFamily, (int) Font.Style, emSize, new RectangleF(left, barHeight + 2 * bearer, right - left, lineHeight), format);
				}
				g.SmoothingMode = TextRenderingHint >= TextRenderingHint.AntiAliasGridFit ? SmoothingMode.AntiAlias : SmoothingMode.None;
				if (DrawMessage)
					g.FillPath(brush, path);
			}
			brush.Dispose();
			return new SizeF(width, height);
		}

		private static bool IsBar(ElementTypes el)
		{
			return el == ElementTypes.Bar || el == ElementTypes.LongBar || el == ElementTypes.WideBar;
		}

		#region エンコード

		private ErrorNumbers Encode()
		{
			m_Elements = Type < Types.QRCode && (Type != Types.CustomBarCode || m_MatrixPattern == null) ? new List<ElementTypes>() : null;
			m_Texts = new List<Tuple<string, int, int>>();
			m_Matrices = new List<bool[,]>();
			m_RowRatio = 1;
			string v = Value;
			switch (Type)
			{
			case Types.JAN13: case Types.JAN8: case Types.UPCA: case Types.UPCE:
				return EncodeJan(v);
			case Types.ITF6: case Types.ITF14: case Types.ITF16: case Types.ITF:
				return EncodeItf(v);
			case Types.CodaBar:
				return EncodeCodaBar(v);
			case Types.Code39:
				if (v.Any(c => Code39Chars.IndexOf(c) < 0 || c == '*'))
					return ErrorNumbers.errValue;
				if (CheckCharMode)
					v += Code39Chars[v.Sum(c => Code39Chars.IndexOf(c)) % 43];
				return AddChars("*" + v + "*", Code39Chars, Code39Codes, 9);
			case Types.Code128: case Types.EAN128:
				return EncodeCode128(v);
			case Types.CustomBarCode:
				return EncodeCustom(v);
			case Types.QRCode:
				return EncodeQR();
			}
			return EncodePdf();
		}

		private static bool IsDigits(string s)
		{
			return s.All(c => c >= '0' && c <= '9');
		}

		// 右端の桁からi番目の重みweight(i)を掛けた和です。
		private static int WeightSum(string s, Func<int, int> weight, bool addDigits)
		{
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
			return (char) ('0' + (10 - WeightSum(s, i => 3 - i % 2 * 2, false) % 10) % 10);
		}

		private void AddText(string text, int from, int to)
		{
			m_Texts.Add(Tuple.Create(text, from, to));
		}

		// 0が細、1が太の並びを、バーから始めてバーとスペースの交互に加えます。
		private void AddWidths(string widths)
		{
			for (int i = 0; i < widths.Length; i++)
				m_Elements.Add((ElementTypes) ((i % 2 == 0 ? 1 : 0) + (widths[i] - '0') * 3));
		}

		private ErrorNumbers AddChars(string s, string chars, int[] codes, int count)
		{
			for (int i = 0; i < s.Length; i++)
			{
				if (i > 0)
					m_Elements.Add(ElementTypes.Gap);
				AddWidths(Convert.ToString(codes[chars.IndexOf(s[i])], 2).PadLeft(count, '0'));
			}
			AddText(s, 0, m_Elements.Count);
			return ErrorNumbers.errNoError;
		}

		private ErrorNumbers EncodeJan(string v)
		{
			int len = new[] { 12, 7, 11, 7 }[(int) Type];
			if (!IsDigits(v) || v.Length < len || v.Length > len + 1 || Type == Types.UPCE && v[0] > '1')
				return ErrorNumbers.errValue;
			v = v.Substring(0, len);
			v += Modulus10(Type == Types.UPCE ? UPCEReader.convertUPCEtoUPCA(v) : v);
			// UPC-Aは、先頭に0を付けたJAN-13と同じパターンです。
			bool[] modules = Type == Types.JAN8 ? new EAN8Writer().encode(v) : Type == Types.UPCE ? new UPCEWriter().encode(v)
				: new EAN13Writer().encode(Type == Types.UPCA ? "0" + v : v);
			// ロングバーの範囲と、文字の範囲(先頭、文字数、開始と終了の要素)です。
			int[] guards = new[] { new[] { 0, 3, 45, 50, 92, 95 }, new[] { 0, 3, 31, 36, 64, 67 }, new[] { 0, 10, 45, 50, 85, 95 }, new[] { 0, 3, 45, 51 } }[(int) Type];
			int[] texts = new[] { new[] { 0, 1, -1, 0, 1, 6, 3, 45, 7, 6, 50, 92 }, new[] { 0, 4, 3, 31, 4, 4, 36, 64 },
				new[] { 0, 1, -1, 0, 1, 5, 10, 45, 6, 5, 50, 85, 11, 1, 95, 96 }, new[] { 0, 1, -1, 0, 1, 6, 3, 45, 7, 1, 51, 52 } }[(int) Type];
			for (int i = 0; i < modules.Length; i++)
			{
				bool isLong = false;
				for (int k = 0; k < guards.Length; k += 2)
					isLong |= i >= guards[k] && i < guards[k + 1];
				m_Elements.Add(!modules[i] ? ElementTypes.Space : isLong ? ElementTypes.LongBar : ElementTypes.Bar);
			}
			for (int k = 0; k < texts.Length; k += 4)
				AddText(v.Substring(texts[k], texts[k + 1]), texts[k + 2], texts[k + 3]);
			return ErrorNumbers.errNoError;
		}

		private ErrorNumbers EncodeItf(string v)
		{
			int len = new[] { 5, 13, 15 }[Math.Min(2, Type - Types.ITF6)];
			if (!IsDigits(v) || Type != Types.ITF && (v.Length < len || v.Length > len + 1))
				return ErrorNumbers.errValue;
			if (Type != Types.ITF)
				v = v.Substring(0, len) + Modulus10(v.Substring(0, len));
			else if (CheckCharMode)
				v += Modulus10(v);
			if (v.Length % 2 == 1)
				v = "0" + v;
			StringBuilder widths = new StringBuilder("0000");
			for (int i = 0; i < v.Length; i += 2)
				for (int k = 0; k < 5; k++)
					widths.Append(ItfDigits[(v[i] - '0') * 5 + k]).Append(ItfDigits[(v[i + 1] - '0') * 5 + k]);
			AddWidths(widths.Append("100").ToString());
			AddText(v, 0, m_Elements.Count);
			return ErrorNumbers.errNoError;
		}

		private ErrorNumbers EncodeCodaBar(string v)
		{
			if (v.Any(c => CodaBarChars.IndexOf(c) < 0 || CodaBarChars.IndexOf(c) > 15))
				return ErrorNumbers.errValue;
			string stop = char.ToUpper(StopChar).ToString(), s = char.ToUpper(StartChar) + v;
			if (CheckCharMode)
			{
				CheckPatterns p = CheckPattern;
				int check;
				if (p == CheckPatterns.Md16)
					check = (16 - (s + stop).Sum(c => CodaBarChars.IndexOf(c)) % 16) % 16;
				else if (!IsDigits(v) || p == CheckPatterns.Md11W && v.Length > 12 || p == CheckPatterns.DR7 && v.Length > 9)
					return ErrorNumbers.errCheckPattern;
				else if (p == CheckPatterns.DR7)
					check = (int) (long.Parse("0" + v) % 7);
				else if (p == CheckPatterns.Md11 || p == CheckPatterns.Md11W)
				{
					check = (11 - WeightSum(v, i => p == CheckPatterns.Md11 ? 2 + i % 6 : 2 + i, false) % 11) % 11;
					if (check == 10)
						return ErrorNumbers.errCheckDigit;
				}
				else
					check = (10 - WeightSum(v, i => p == CheckPatterns.Md10W3 ? 3 - i % 2 * 2 : 2 - i % 2, p == CheckPatterns.Rz) % 10) % 10;
				s += CodaBarChars[check];
			}
			return AddChars(s + stop, CodaBarChars, CodaBarCodes, 7);
		}

		private ErrorNumbers EncodeCode128(string v)
		{
			if (v.Any(c => c > 127))
				return ErrorNumbers.errValue;
			Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
			if (CodeSet != CodeSets.CodeSetAuto)
				hints[EncodeHintType.FORCE_CODE_SET] = CodeSet.ToString().Substring(7);
			string contents = v;
			if (Type == Types.EAN128)
			{
				MatchCollection ais = Regex.Matches(v, @"\((\d{2,4})\)([^()]+)");
				if (ais.Count == 0 || string.Concat(ais.Cast<Match>().Select(m => m.Value)) != v)
					return ErrorNumbers.errValue;
				contents = "";
				for (int i = 0; i < ais.Count; i++)
				{
					int prefix = int.Parse(ais[i].Groups[1].Value.Substring(0, 2));
					bool fixedLength = prefix <= 4 || prefix >= 11 && prefix <= 20 || prefix >= 31 && prefix <= 36 || prefix == 41;
					contents += ais[i].Groups[1].Value + ais[i].Groups[2].Value + (fixedLength || i == ais.Count - 1 ? "" : "\u00f1");
				}
				hints[EncodeHintType.GS1_FORMAT] = true;
			}
			bool[] modules;
			try
			{
				modules = new Code128Writer().encode(contents, hints);
			}
			catch (ArgumentException)
			{
				return ErrorNumbers.errCodeSet;
			}
			foreach (bool b in modules)
				m_Elements.Add(b ? ElementTypes.Bar : ElementTypes.Space);
			AddText(v, 0, m_Elements.Count);
			return ErrorNumbers.errNoError;
		}

		private ErrorNumbers EncodeCustom(string v)
		{
			if (m_MatrixPattern != null)
			{
				int w = m_MatrixSize.Width, h = m_MatrixSize.Height;
				if (w <= 0 || h <= 0 || m_MatrixPattern.Length != w * h)
					return ErrorNumbers.errValue;
				bool[,] m = new bool[w, h];
				for (int i = 0; i < m_MatrixPattern.Length; i++)
					m[i % w, i / w] = m_MatrixPattern[i] != 0;
				m_Matrices.Add(m);
				return ErrorNumbers.errNoError;
			}
			foreach (byte b in m_Pattern ?? new byte[0])
			{
				if (b > (byte) ElementTypes.Gap)
					return ErrorNumbers.errValue;
				m_Elements.Add((ElementTypes) b);
			}
			AddText(v, 0, m_Elements.Count);
			return ErrorNumbers.errNoError;
		}

		private ErrorNumbers EncodePdf()
		{
			string v = NativeValue;
			if (v.Length == 0)
				return ErrorNumbers.errPDFSourceIsEmpty;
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
				for (int y = 0; y < bm.Height; y++)
					if (!bm[0, y])
					{
						bm = new PDF417Writer().encode(v, BarcodeFormat.PDF_417, 0, 1, hints);
						break;
					}
			}
			catch (WriterException)
			{
				return PDFColumn > 0 || PDFRow > 0 ? ErrorNumbers.errPDFSymbolOver : ErrorNumbers.errPDFSourceIsLarge;
			}
			bool[,] m = new bool[bm.Width, bm.Height / 4];
			for (int x = 0; x < bm.Width; x++)
				for (int y = 0; y < bm.Height / 4; y++)
					m[x, y] = bm[x, y * 4];
			m_Matrices.Add(m);
			m_RowRatio = PDFRatio;
			return ErrorNumbers.errNoError;
		}

		private ErrorNumbers EncodeQR()
		{
			// エスケープを読み、データのバイトとその前に置くECI指定番号(なければ-1)にします。
			byte[] src = ValueB;
			List<byte> data = new List<byte>();
			List<int> ecis = new List<int>();
			int eci = -1;
			for (int i = 0; i < src.Length; i++)
			{
				if (QREscCode != 0 && src[i] == QREscCode)
				{
					if (i + 1 < src.Length && src[i + 1] == QREscCode)
						i++;
					else
					{
						string digits = i + 7 <= src.Length ? Encoding.ASCII.GetString(src, i + 1, 6) : "";
						if (digits.Length < 6 || !IsDigits(digits))
							return ErrorNumbers.errQREscSeq;
						eci = int.Parse(digits);
						if (eci > 811799)
							return ErrorNumbers.errQRECIAssin;
						i += 6;
						continue;
					}
				}
				data.Add(src[i]);
				ecis.Add(eci);
				eci = -1;
			}
			if (data.Count == 0)
				return ErrorNumbers.errQRSourceIsEmpty;
			int count = QRConnect == QRConnects.ManualConn ? QRSymbolNumber : 1, version = (int) QRType;
			if (count > data.Count)
				return ErrorNumbers.errQRConnect;
			if (QRConnect == QRConnects.AutoConn)
				for (; QRBits(data.Count, ecis, count, version > 0 ? version : 40) == null; count++)
					if (count == 16)
						return ErrorNumbers.errQRTooManySymbol;
			if (version == 0)
				for (version = 1; version <= 40 && QRBits(data.Count, ecis, count, version) == null; version++)
					;
			if (version > 40 || QRBits(data.Count, ecis, count, version) == null)
				return QRConnect == QRConnects.NotConn && QRType == QRTypes.QRAuto ? ErrorNumbers.errQRSourceIsLarge : ErrorNumbers.errQRSymbolOver;
			QRAutoType = (QRTypes) version;
			QRVersion ver = QRVersion.getVersionForNumber(version);
			int parity = data.Aggregate(0, (a, b) => a ^ b), start = 0;
			foreach (int length in QRBits(data.Count, ecis, count, version))
			{
				BitArray bits = new BitArray();
				if (count > 1)
				{
					bits.appendBits(3, 4);
					bits.appendBits(m_Matrices.Count, 4);
					bits.appendBits(count - 1, 4);
					bits.appendBits(parity, 8);
				}
				for (int i = start, end; i < start + length; i = end)
				{
					for (end = i + 1; end < start + length && ecis[end] < 0; end++)
						;
					if (ecis[i] >= 0)
					{
						bits.appendBits(7, 4);
						bits.appendBits(ecis[i] < 128 ? ecis[i] : ecis[i] < 16384 ? ecis[i] | 0x8000 : ecis[i] | 0xC00000, ecis[i] < 128 ? 8 : ecis[i] < 16384 ? 16 : 24);
					}
					bits.appendBits(4, 4);
					bits.appendBits(end - i, Mode.BYTE.getCharacterCountBits(ver));
					for (int k = i; k < end; k++)
						bits.appendBits(data[k], 8);
				}
				start += length;
				m_Matrices.Add(QRMatrix(bits, ver));
			}
			return ErrorNumbers.errNoError;
		}

		// count個のシンボルに分けたデータの長さです。versionに収まらなければnullです。
		private int[] QRBits(int total, List<int> ecis, int count, int version)
		{
			QRVersion ver = QRVersion.getVersionForNumber(version);
			int[] lengths = new int[count];
			for (int n = 0, start = 0; n < count; start += lengths[n++])
			{
				lengths[n] = total / count + (n < total % count ? 1 : 0);
				int bits = count > 1 ? 20 : 0, cc = Mode.BYTE.getCharacterCountBits(ver);
				for (int i = start; i < start + lengths[n]; i++)
				{
					bits += 8;
					if (i == start || ecis[i] >= 0)
						bits += 4 + cc + (ecis[i] < 0 ? 0 : ecis[i] < 128 ? 12 : ecis[i] < 16384 ? 20 : 28);
				}
				if (bits > DataCodewords(ver) * 8)
					return null;
			}
			return lengths;
		}

		private ErrorCorrectionLevel QRErrorLevel
		{
			get { return new[] { ErrorCorrectionLevel.L, ErrorCorrectionLevel.M, ErrorCorrectionLevel.Q, ErrorCorrectionLevel.H }[(int) QRLevel]; }
		}

		private int DataCodewords(QRVersion ver)
		{
			return ver.TotalCodewords - ver.getECBlocksForLevel(QRErrorLevel).TotalECCodewords;
		}

		// 終端とパディングを加え、RSブロックに分けて誤り訂正コード語を付け、インタリーブしてマスクを掛けます。
		private bool[,] QRMatrix(BitArray bits, QRVersion ver)
		{
			int capacity = DataCodewords(ver) * 8;
			bits.appendBits(0, Math.Min(4, capacity - bits.Size));
			bits.appendBits(0, (8 - bits.Size % 8) % 8);
			for (int i = 0; bits.Size < capacity; i++)
				bits.appendBits(i % 2 == 0 ? 0xEC : 0x11, 8);
			byte[] bytes = new byte[capacity / 8];
			bits.toBytes(0, bytes, 0, bytes.Length);
			QRVersion.ECBlocks ecBlocks = ver.getECBlocksForLevel(QRErrorLevel);
			int ec = ecBlocks.ECCodewordsPerBlock, offset = 0;
			List<int[]> blocks = new List<int[]>();
			foreach (QRVersion.ECB ecb in ecBlocks.getECBlocks())
				for (int n = 0; n < ecb.Count; n++, offset += ecb.DataCodewords)
				{
					int[] block = new int[ecb.DataCodewords + ec];
					for (int k = 0; k < ecb.DataCodewords; k++)
						block[k] = bytes[offset + k];
					new ReedSolomonEncoder(GenericGF.QR_CODE_FIELD_256).encode(block, ec);
					blocks.Add(block);
				}
			BitArray final = new BitArray();
			for (int i = 0; i < blocks.Max(b => b.Length - ec); i++)
				foreach (int[] block in blocks.Where(b => i < b.Length - ec))
					final.appendBits(block[i], 8);
			for (int i = 0; i < ec; i++)
				foreach (int[] block in blocks)
					final.appendBits(block[block.Length - ec + i], 8);
			int dim = ver.DimensionForVersion, best = int.MaxValue;
			bool[,] result = new bool[dim, dim];
			for (int mask = 0; mask < 8; mask++)
			{
				if (QRMask != QRMasks.AutoMask && mask != (int) QRMask - 1)
					continue;
				ByteMatrix m = new ByteMatrix(dim, dim);
				MatrixUtil.buildMatrix(final, QRErrorLevel, ver, mask, m);
				int penalty = MaskUtil.applyMaskPenaltyRule1(m) + MaskUtil.applyMaskPenaltyRule2(m) + MaskUtil.applyMaskPenaltyRule3(m) + MaskUtil.applyMaskPenaltyRule4(m);
				if (penalty >= best)
					continue;
				best = penalty;
				for (int x = 0; x < dim; x++)
					for (int y = 0; y < dim; y++)
						result[x, y] = m[x, y] == 1;
			}
			return result;
		}

		#endregion
	}
}
