/*
 * Tests the bar code control end to end: each test sets properties, renders to a bitmap, metafile
 * or printer, and decodes the image with ZXing to check the content. Text renders and decodes, but
 * returns the error number's name when no bitmap is produced, so one string assertion covers both
 * success and failure. Error checks read ErrorNumber or the Error event after each property
 * change.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using ZXing;
using static WelvaLia.ErrorNumbers;
using static WelvaLia.Types;

namespace WelvaLia.Tests
{
	public class BarCodeCtrlTests
	{
		static Result Read(Bitmap b, DecodeHintType hint = DecodeHintType.TRY_HARDER)
		{
			BarcodeReader reader = new BarcodeReader();
			reader.Options.Hints[hint] = true;
			return reader.Decode(b);
		}

		static string Text(BarCodeCtrl c, DecodeHintType hint = DecodeHintType.TRY_HARDER)
		{
			Bitmap b = c.GetBitmap(true);
			// A null bitmap means the control reported an error; a decode failure gives null text.
			return b == null ? c.ErrorNumber.ToString() : Read(b, hint)?.Text;
		}

		static void Is(ErrorNumbers expected, BarCodeCtrl c)
		{
			Assert.Equal(expected, c.ErrorNumber);
		}

		static string Row(Bitmap b, int y)
		{
			// Encodes one pixel row as a string, with '1' for dark pixels (red below 128), so
			// exact module layouts can be compared.
			return string.Concat(Enumerable.Range(0, b.Width).Select(x => b.GetPixel(x, y).R < 128 ? '1' : '0'));
		}

		[Fact]
		public void FormShowsDefaultJan13AtItsSize()
		{
			BarCodeCtrl c = new BarCodeCtrl();
			new Form { Controls = { c } }.Show();
			Application.DoEvents();
			// Once shown, the control sizes itself to the symbol's pixel scale.
			Assert.Equal(new Size((int) c.GetScaleWidth(Units.Pixel), (int) c.GetScaleHeight(Units.Pixel)), c.Size);
			Bitmap b = new Bitmap(c.Width, c.Height);
			c.DrawToBitmap(b, c.ClientRectangle);
			Assert.Equal("1234567890128", Read(b).Text);
		}

		[Theory]
		[InlineData(JAN13, "4912345678900", "4912345678904")]
		[InlineData(JAN8, "1234567", "12345670")]
		[InlineData(UPCA, "01234567890", "012345678905")]
		[InlineData(UPCE, "0123456", "01234565")]
		[InlineData(ITF14, "1234567890123", "12345678901231")]
		[InlineData(ITF, "123456", "123456")]
		[InlineData(Code128, "Code 128 test", "Code 128 test")]
		public void ReadsBackWithItsCheckDigit(Types type, string value, string expected)
		{
			Assert.Equal(expected, Text(new BarCodeCtrl { Type = type, Value = value }));
		}

		[Fact]
		public void CustomPatternsDrawTheElementsAndModulesGiven()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = CustomBarCode, Value = "", Quiet = 0, Element = 1, BarRatio = 2, CharGap = 3 };
			c.SetPattern(new byte[] { 1, 0, 4, 5, 2, 3, 1 });
			Bitmap b = c.GetBitmap(true);
			// Comparing the top row with row 51 fixes the exact modules of each element, not just
			// what a reader accepts.
			Assert.Equal("10110001001 00000001000", Row(b, 0) + " " + Row(b, 51));
			c.SetMatrixPattern(new byte[] { 1, 0, 0, 0, 1, 1 }, new Size(3, 2));
			c.Point = 1;
			b = c.GetBitmap(true);
			Assert.Equal("100 011", Row(b, 0) + " " + Row(b, 1));
			// Five bytes cannot fill a 3 by 2 matrix, so this gives errValue.
			c.SetMatrixPattern(new byte[5], new Size(3, 2));
			Is(errValue, c);
			// Values up to 5 are accepted above; 6 gives errValue.
			c.SetPattern(new byte[] { 6 });
			Is(errValue, c);
		}

		[Fact]
		public void BadSettingOrValueRaisesErrorUntilMended()
		{
			// Starts with two latent faults, point 0 and value "X", which surface one at a time as
			// each earlier fault is mended.
			BarCodeCtrl c = new BarCodeCtrl { Value = "X", Point = 0 };
			ErrorNumbers raised = 0;
			c.Error += (s, e) => raised = e.ErrorNumber;
			c.Zoom = 0;
			Assert.Equal(errZoom, raised);
			Assert.NotEqual("", c.ErrorMessage);
			// While in error, rendering and saving fail instead of throwing.
			Assert.Null(c.GetBitmap(true));
			Assert.False(c.SaveMetafile(new MemoryStream()));
			c.Zoom = 100;
			Assert.Equal(errPoint, raised);
			c.Point = 4;
			Assert.Equal(errValue, raised);
			// A 12-digit value suits the default type, which clears the message to empty.
			c.Value = "123456789012";
			Assert.Equal("", c.ErrorMessage);
		}

		[Fact]
		public void UnitZoomAndRotateScaleTheSymbol()
		{
			BarCodeCtrl c = new BarCodeCtrl();
			float w = c.GetScaleWidth(Units.Pixel), h = c.GetScaleHeight(Units.Pixel);
			c.Unit = Units.Inch;
			Assert.Equal(new[] { 2f / 96, 50f / 96, w / 96 }, new[] { c.Element, c.BarHeight, c.GetScaleWidth(Units.Inch) });
			// Setting _Unit relabels the unit without converting, so Element keeps its inch value.
			c._Unit = Units.Pixel;
			Assert.Equal(2f / 96, c.Element);
			c._Unit = Units.Inch;
			c.Rotate = Rotates.Rotate90;
			// A 90 degree rotation swaps pixel width and height.
			Assert.Equal(new[] { h, w }, new[] { c.GetScaleWidth(Units.Pixel), c.GetScaleHeight(Units.Pixel) });
			c.Zoom = 200;
			Assert.Equal(2 * w, c.GetScaleHeight(Units.Pixel));
		}

		[Fact]
		public void BitmapAndMetafileTakeTheSymbolSize()
		{
			BarCodeCtrl c = new BarCodeCtrl { DpiX = 200, DpiY = 300 };
			Bitmap b = c.GetBitmap(true);
			Assert.Equal(new[] { 200f, 300f }, new[] { b.HorizontalResolution, b.VerticalResolution });
			Assert.Equal(b.Size, c.GetMetafile().Size);
			Assert.True(c.SaveMetafile(Path.GetTempFileName()) && c.SaveMetafile(new MemoryStream()));
		}

		[Fact]
		public void PrintSendsTheSymbolToTheDefaultPrinter()
		{
			// Assumes the default printer writes each job as a file in this folder, then polls up
			// to 100 times at 200 ms for one new file.
			DirectoryInfo pdf = Directory.CreateDirectory(Environment.GetEnvironmentVariable("HOME") + "/PDF");
			int before = pdf.GetFiles().Length;
			Assert.True(new BarCodeCtrl().PrintBarCode(10, 10, "doc"));
			for (int i = 0; i < 100 && pdf.GetFiles().Length == before; i++)
				System.Threading.Thread.Sleep(200);
			Assert.Equal(before + 1, pdf.GetFiles().Length);
		}

		[Fact]
		public void ItfCheckCharacterAndBearerBars()
		{
			Bitmap b = new BarCodeCtrl { Type = ITF, Value = "123456", CheckCharMode = true, Bearer = true }.GetBitmap(true);
			Assert.Equal("01234565", Read(b).Text);
			// With bearer bars, the top row and row 55 are fully dark.
			Assert.DoesNotContain('0', Row(b, 0) + Row(b, 55));
		}

		[Fact]
		public void CodaBarTakesEachCheckPattern()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = CodaBar, Value = "37859", StopChar = 'B', CheckCharMode = true };
			// This hint keeps the start and stop characters in the decoded text.
			Assert.Equal("A37859+B", Text(c, DecodeHintType.RETURN_CODABAR_START_END));
			c.Value = "1234567";
			string got = "";
			foreach (CheckPatterns p in Enum.GetValues(typeof(CheckPatterns)))
			{
				c.CheckPattern = p;
				// Index 7 is the character after the seven data digits, so one check character is
				// collected for each pattern in enum order.
				got += Text(c)[7];
			}
			Assert.Equal("3604954", got);
			c.CheckPattern = CheckPatterns.DR7;
			c.Value = "1234567890";
			Is(errCheckPattern, c);
			c.CheckPattern = CheckPatterns.Md11;
			c.Value = "1236";
			Is(errCheckDigit, c);
		}

		[Fact]
		public void Code39TakesItsRatioGapAndCheckCharacter()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = Code39, Value = "CODE-39", BarRatio = 2, CharGap = 5, CheckCharMode = true };
			Assert.Equal("CODE-39P", Text(c));
			c.BarRatio = 3;
			// A different wide-to-narrow ratio must decode to the same text.
			Assert.Equal("CODE-39P", Text(c));
			c.Value = "code39";
			// Lower-case letters give errValue.
			Is(errValue, c);
		}

		[Theory]
		[InlineData(Code128, "12345678", CodeSets.CodeSetC, "12345678")]
		[InlineData(Code128, "AB12", CodeSets.CodeSetA, "AB12")]
		[InlineData(Code128, "abc", CodeSets.CodeSetC, "errCodeSet")]
		[InlineData(EAN128, "(01)04912345123459(10)ABC123(15)991231", CodeSets.CodeSetAuto, "]C1010491234512345910ABC123\u001d15991231")]
		[InlineData(EAN128, "(21)A1(17)991231(240)B", CodeSets.CodeSetAuto, "]C121A1\u001d17991231240B")]
		[InlineData(EAN128, "0104912345123459", CodeSets.CodeSetAuto, "errValue")]
		public void Code128TakesItsCodeSetAndGs1Separators(Types type, string value, CodeSets set, string expected)
		{
			Assert.Equal(expected, Text(new BarCodeCtrl { Type = type, Value = value, CodeSet = set }, DecodeHintType.ASSUME_GS1));
		}

		static BarCodeCtrl QR(string value)
		{
			return new BarCodeCtrl { Type = Types.QRCode, Value = value };
		}

		[Fact]
		public void QRCodeReadsBackInTheSmallestVersion()
		{
			BarCodeCtrl c = QR("漢字テスト");
			Assert.Equal("漢字テスト", Text(c));
			c.Value = new string('x', 14);
			// At default settings, 14 characters fit the smallest type and 15 need the next.
			Assert.Equal(QRTypes.QRType1, c.QRAutoType);
			c.Value = new string('x', 15);
			Assert.Equal(QRTypes.QRType2, c.QRAutoType);
			c.QRType = QRTypes.QRType10;
			c.QRLevel = QRLevels.QRLevelH;
			// Version 10 is 57 modules wide.
			Assert.Equal(57 * 4 + 40, c.GetBitmap(true).Width);
			for (QRMasks m = QRMasks.QRMask000; m <= QRMasks.QRMask111; m++)
			{
				c.QRMask = m;
				// The mask enum runs one above the mask pattern number ZXing reports.
				Assert.Equal((int) m - 1, Read(c.GetBitmap(true)).ResultMetadata[ResultMetadataType.QR_MASK_PATTERN]);
			}
			c.QRType = QRTypes.QRType1;
			c.Value = new string('x', 200);
			Is(errQRSymbolOver, c);
			c.Value = "";
			Is(errQRSourceIsEmpty, c);
		}

		[Fact]
		public void QREscapesGiveEciAndTheEscapeByte()
		{
			BarCodeCtrl c = QR(@"\\x");
			// 0x5C is the backslash, so a doubled escape byte decodes as one.
			c.QREscCode = 0x5C;
			Assert.Equal(@"\x", Text(c));
			// The escape sequence selects ECI 000026, UTF-8 in the ECI scheme, so the UTF-8 bytes
			// read back as Japanese.
			c.ValueB = Encoding.ASCII.GetBytes(@"\000026").Concat(Encoding.UTF8.GetBytes("日本語")).ToArray();
			Assert.Equal("日本語", Text(c));
			c.Value = @"\12";
			Is(errQREscSeq, c);
			c.Value = @"\999999x";
			Is(errQRECIAssin, c);
		}

		static Result[] ReadSymbols(BarCodeCtrl c)
		{
			Bitmap b = c.GetBitmap(true);
			// Symbols sit side by side as squares of the bitmap's height, so each square is cut
			// out and decoded alone.
			return Enumerable.Range(0, b.Width / b.Height).Select(i => Read(b.Clone(new Rectangle(i * b.Height, 0, b.Height, b.Height), b.PixelFormat))).ToArray();
		}

		[Fact]
		public void StructuredAppendSharesTheDataBetweenSymbols()
		{
			string data = "abcdefghijklmnopqrstuvwxyz0123456789ABCDEFGHIJKLMNOPQRSTUVWX";
			BarCodeCtrl c = QR(data);
			c.QRType = QRTypes.QRType1;
			c.QRConnect = QRConnects.AutoConn;
			Result[] symbols = ReadSymbols(c);
			Assert.Equal(data, string.Concat(symbols.Select(r => r.Text)));
			// ZXing puts the index in the high nibble and the count minus one in the low, so 4,
			// 20, 36, 52, 68 are symbols 0 to 4 of five.
			Assert.Equal(new object[] { 4, 20, 36, 52, 68 }, symbols.Select(r => r.ResultMetadata[ResultMetadataType.STRUCTURED_APPEND_SEQUENCE]));
			// Every symbol carries the same parity, the XOR of all data characters.
			Assert.All(symbols, r => Assert.Equal(data.Aggregate(0, (p, ch) => p ^ ch), r.ResultMetadata[ResultMetadataType.STRUCTURED_APPEND_PARITY]));
			// The 60 characters above fill five symbols at 12 each, so one more than 16 full
			// symbols gives errQRTooManySymbol.
			c.Value = new string('x', 16 * 12 + 1);
			Is(errQRTooManySymbol, c);
			c.QRConnect = QRConnects.ManualConn;
			c.QRSymbolNumber = 3;
			c.QRType = QRTypes.QRAuto;
			c.Value = "abcdefghij";
			// Ten characters split over three symbols as 4, 3, 3.
			Assert.Equal(new[] { "abcd", "efg", "hij" }, ReadSymbols(c).Select(r => r.Text));
			c.QRSymbolNumber = 17;
			// 17 is more than the 16 symbols structured append allows.
			Is(errQRConnect, c);
		}

		[Fact]
		public void Pdf417ReadsBackAtEachLevelModelAndSize()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = PDF417, Value = "PDF417 test 12345", PDFLevel = 8 };
			Assert.Equal(c.Value, Text(c));
			c.PDFLevel = 0;
			c.PDFColumn = 5;
			// A PDF417 row holds the start pattern, two row indicators, the data columns and the
			// stop pattern: 17 modules for each of columns plus four, plus one.
			int width = (17 * (5 + 4) + 1) * 4 + 40;
			Assert.Equal(width, c.GetBitmap(true).Width);
			Assert.Equal(c.Value, Text(c));
			c.PDFModel = PDFModels.PDFEasy;
			Assert.Equal(c.Value, Text(c));
			// The compact model drops the right side of each row, so the symbol gets narrower.
			Assert.True(c.GetBitmap(true).Width < width);
			c.PDFColumn = 0;
			c.PDFRow = 10;
			c.PDFRatio = 4;
			c.ValueB = Enumerable.Range(0, 256).Select(i => (byte) i).ToArray();
			Assert.Equal(10 * 4 * 4 + 40, c.GetBitmap(true).Height);
			// The decoded text of all 256 byte values must match NativeValue.
			Assert.Equal(c.NativeValue, Text(c));
			c.Value = new string('x', 2000);
			c.PDFColumn = 1;
			c.PDFRow = 3;
			// 2000 characters cannot fit in one column by three rows.
			Is(errPDFSymbolOver, c);
			c.Value = "";
			Is(errPDFSourceIsEmpty, c);
		}
	}
}
