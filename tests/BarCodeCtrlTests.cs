using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZXing;

namespace WelvaLia.Tests
{
	public class BarCodeCtrlTests
	{
		static Result Read(Bitmap b, DecodeHintType hint = DecodeHintType.TRY_HARDER, object value = null)
		{
			BarcodeReader reader = new BarcodeReader();
			reader.Options.Hints[hint] = value ?? true;
			return reader.Decode(b);
		}

		static string Text(BarCodeCtrl c, DecodeHintType hint = DecodeHintType.TRY_HARDER, object value = null)
		{
			return Read(c.GetBitmap(true), hint, value)?.Text;
		}

		static string Row(Bitmap b, int y)
		{
			return string.Concat(Enumerable.Range(0, b.Width).Select(x => b.GetPixel(x, y).R < 128 ? '1' : '0'));
		}

		[Fact]
		public void FormShowsDefaultJan13AtItsSize()
		{
			using (Form f = new Form())
			{
				BarCodeCtrl c = new BarCodeCtrl();
				f.Controls.Add(c);
				f.Show();
				Application.DoEvents();
				Assert.Equal(new Size((int) c.GetScaleWidth(Units.Pixel), (int) c.GetScaleHeight(Units.Pixel)), c.Size);
				Bitmap b = new Bitmap(c.Width, c.Height);
				c.DrawToBitmap(b, c.ClientRectangle);
				Assert.Equal("1234567890128", Read(b).Text);
			}
		}

		[Theory]
		[InlineData(Types.JAN13, "491234567890", "4912345678904")]
		[InlineData(Types.JAN13, "4912345678900", "4912345678904")]
		[InlineData(Types.JAN8, "1234567", "12345670")]
		[InlineData(Types.UPCA, "01234567890", "012345678905")]
		[InlineData(Types.UPCE, "0123456", "01234565")]
		public void JanAndUpcReadBackWithTheirCheckDigit(Types type, string value, string expected)
		{
			Assert.Equal(expected, Text(new BarCodeCtrl { Type = type, Value = value }));
		}

		[Fact]
		public void CustomPatternsDrawTheElementsAndModulesGiven()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = Types.CustomBarCode, Value = "", Quiet = 0, Element = 1, BarRatio = 2, CharGap = 3 };
			c.SetPattern(new byte[] { 1, 0, 4, 5, 2, 3, 1 });
			Bitmap b = c.GetBitmap(true);
			Assert.Equal("10110001001", Row(b, 0));
			Assert.Equal("00000001000", Row(b, 51));
			c.SetMatrixPattern(new byte[] { 1, 0, 0, 0, 1, 1 }, new Size(3, 2));
			c.Point = 1;
			b = c.GetBitmap(true);
			Assert.Equal(new[] { "100", "011" }, new[] { Row(b, 0), Row(b, 1) });
			c.SetMatrixPattern(new byte[5], new Size(3, 2));
			Assert.Equal(ErrorNumbers.errValue, c.ErrorNumber);
			c.SetPattern(new byte[] { 6 });
			Assert.Equal(ErrorNumbers.errValue, c.ErrorNumber);
		}

		[Fact]
		public void BadSettingOrValueRaisesErrorUntilMended()
		{
			BarCodeCtrl c = new BarCodeCtrl();
			List<ErrorNumbers> raised = new List<ErrorNumbers>();
			c.Error += (s, e) => raised.Add(e.ErrorNumber);
			c.Zoom = 0;
			Assert.Equal(ErrorNumbers.errZoom, raised.Last());
			Assert.NotEqual("", c.ErrorMessage);
			Assert.Null(c.GetBitmap(true));
			Assert.False(c.SaveMetafile(new MemoryStream()));
			c.Zoom = 100;
			Assert.Equal(ErrorNumbers.errNoError, c.ErrorNumber);
			c.Value = "12345678901A";
			Assert.Equal(ErrorNumbers.errValue, raised.Last());
			Assert.NotEqual("", c.ErrorMessage);
			c.Value = "123456789012";
			Assert.Equal("", c.ErrorMessage);
		}

		[Fact]
		public void SettingsAreCheckedInOrderBeforeTheData()
		{
			BarCodeCtrl c = new BarCodeCtrl { Value = "X", Point = 0, Zoom = 0 };
			Assert.Equal(ErrorNumbers.errZoom, c.ErrorNumber);
			c.Zoom = 100;
			Assert.Equal(ErrorNumbers.errPoint, c.ErrorNumber);
			c.Point = 4;
			Assert.Equal(ErrorNumbers.errValue, c.ErrorNumber);
		}

		[Fact]
		public void UnitZoomAndRotateScaleTheSymbol()
		{
			BarCodeCtrl c = new BarCodeCtrl();
			float w = c.GetScaleWidth(Units.Pixel), h = c.GetScaleHeight(Units.Pixel);
			c.Unit = Units.Inch;
			Assert.Equal(2f / 96, c.Element, 5);
			Assert.Equal(50f / 96, c.BarHeight, 5);
			Assert.Equal(w, c.GetScaleWidth(Units.Pixel));
			Assert.Equal(w / 96, c.GetScaleWidth(Units.Inch), 5);
			c._Unit = Units.Pixel;
			Assert.Equal(2f / 96, c.Element, 5);
			c._Unit = Units.Inch;
			c.Rotate = Rotates.Rotate90;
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
			Assert.Equal(new Size((int) c.GetScaleWidth(Units.Pixel), (int) c.GetScaleHeight(Units.Pixel)), b.Size);
			Assert.Equal(b.Size, c.GetMetafile().Size);
			Assert.True(c.SaveMetafile(Path.GetTempFileName()));
			Assert.True(c.SaveMetafile(new MemoryStream()));
		}

		[Fact]
		public void PrintSendsTheSymbolToTheDefaultPrinter()
		{
			DirectoryInfo pdf = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF"));
			int before = pdf.Exists ? pdf.GetFiles().Length : 0;
			Assert.True(new BarCodeCtrl().PrintBarCode(10, 10, "doc"));
			for (int i = 0; i < 100 && (!pdf.Exists || pdf.GetFiles().Length == before); i++)
				Thread.Sleep(200);
			Assert.Equal(before + 1, pdf.GetFiles().Length);
		}

		[Theory]
		[InlineData(Types.ITF14, "1234567890123", false, "12345678901231")]
		[InlineData(Types.ITF6, "12345", false, "123457")]
		[InlineData(Types.ITF16, "123456789012345", false, "1234567890123452")]
		[InlineData(Types.ITF, "123456", false, "123456")]
		[InlineData(Types.ITF, "123456", true, "01234565")]
		public void ItfReadsBackWithItsCheckDigit(Types type, string value, bool check, string expected)
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = type, Value = value, CheckCharMode = check };
			Assert.Equal(expected, Text(c, DecodeHintType.ALLOWED_LENGTHS, new[] { expected.Length }));
		}

		[Fact]
		public void BearerBarsRunAboveAndBelowTheBars()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = Types.ITF14, Value = "1234567890123", Bearer = true };
			Bitmap b = c.GetBitmap(true);
			Assert.DoesNotContain('0', Row(b, 0) + Row(b, 55));
			Assert.Contains('0', Row(b, 5));
			Assert.Equal("12345678901231", Read(b).Text);
		}

		[Fact]
		public void CodaBarReadsBackBetweenItsStartAndStop()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = Types.CodaBar, Value = "37859", StartChar = 'A', StopChar = 'B', CheckCharMode = true };
			Assert.Equal("A37859+B", Text(c, DecodeHintType.RETURN_CODABAR_START_END));
			c.CheckPattern = CheckPatterns.Md10W3;
			c.Value = "378-59";
			Assert.Equal(ErrorNumbers.errCheckPattern, c.ErrorNumber);
			c.StartChar = 'E';
			Assert.Equal(ErrorNumbers.errValue, c.ErrorNumber);
		}

		[Fact]
		public void EachCheckPatternGivesItsCheckCharacter()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = Types.CodaBar, Value = "1234567", StartChar = 'A', StopChar = 'B', CheckCharMode = true };
			string expected = "3604954", got = "";
			foreach (CheckPatterns p in Enum.GetValues(typeof(CheckPatterns)))
			{
				c.CheckPattern = p;
				got += Text(c)[7];
			}
			Assert.Equal(expected, got);
			c.Value = "1236";
			c.CheckPattern = CheckPatterns.Md11;
			Assert.Equal(ErrorNumbers.errCheckDigit, c.ErrorNumber);
			c.Value = "1234567890";
			c.CheckPattern = CheckPatterns.DR7;
			Assert.Equal(ErrorNumbers.errCheckPattern, c.ErrorNumber);
		}

		[Fact]
		public void Code39ReadsBackWithItsCheckCharacter()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = Types.Code39, Value = "CODE-39" };
			Assert.Equal("CODE-39", Text(c));
			c.CheckCharMode = true;
			Assert.Equal("CODE-39P", Text(c));
			c.Value = "code39";
			Assert.Equal(ErrorNumbers.errValue, c.ErrorNumber);
		}

		[Fact]
		public void BarRatioAndCharGapStillReadBack()
		{
			BarCodeCtrl c = new BarCodeCtrl { Type = Types.Code39, Value = "CODE-39", BarRatio = 2, CharGap = 5 };
			Assert.Equal("CODE-39", Text(c));
			c.BarRatio = 3;
			Assert.Equal("CODE-39", Text(c));
			c.BarRatio = 4;
			Assert.Equal(ErrorNumbers.errBarRatio, c.ErrorNumber);
		}

		[Theory]
		[InlineData("Code 128 test", CodeSets.CodeSetAuto)]
		[InlineData("Code 128 test", CodeSets.CodeSetB)]
		[InlineData("12345678", CodeSets.CodeSetC)]
		[InlineData("AB12", CodeSets.CodeSetA)]
		public void Code128ReadsBackInEachCodeSet(string value, CodeSets set)
		{
			Assert.Equal(value, Text(new BarCodeCtrl { Type = Types.Code128, Value = value, CodeSet = set }));
		}

		[Fact]
		public void Code128AndEan128RefuseDataTheyCannotHold()
		{
			Assert.Equal(ErrorNumbers.errCodeSet, new BarCodeCtrl { Type = Types.Code128, Value = "abc", CodeSet = CodeSets.CodeSetC }.ErrorNumber);
			Assert.Equal(ErrorNumbers.errValue, new BarCodeCtrl { Type = Types.EAN128, Value = "0104912345123459" }.ErrorNumber);
		}

		[Theory]
		[InlineData("(01)04912345123459(10)ABC123(15)991231", "]C1010491234512345910ABC123\u001d15991231")]
		[InlineData("(21)A1(17)991231(240)B", "]C121A1\u001d17991231240B")]
		public void Ean128PutsFnc1AfterVariableLengthElements(string value, string expected)
		{
			Assert.Equal(expected, Text(new BarCodeCtrl { Type = Types.EAN128, Value = value }, DecodeHintType.ASSUME_GS1));
		}

		static BarCodeCtrl QR(string value)
		{
			return new BarCodeCtrl { Type = Types.QRCode, Value = value };
		}

		[Fact]
		public void QRCodeReadsBackInTheSmallestVersion()
		{
			BarCodeCtrl c = QR("Hello, QR 123");
			Assert.Equal("Hello, QR 123", Text(c));
			Assert.Equal(QRTypes.QRType1, c.QRAutoType);
			c.Value = "漢字テスト";
			Assert.Equal("漢字テスト", Text(c));
			c.Value = new string('x', 14);
			Assert.Equal(QRTypes.QRType1, c.QRAutoType);
			c.Value = new string('x', 15);
			Assert.Equal(QRTypes.QRType2, c.QRAutoType);
			c.QRType = QRTypes.QRType10;
			c.QRLevel = QRLevels.QRLevelH;
			Assert.Equal(57 * 4 + 40, c.GetBitmap(true).Width);
			Assert.Equal(c.Value, Text(c));
		}

		[Fact]
		public void EveryQRMaskIsApplied()
		{
			BarCodeCtrl c = QR("Mask");
			for (QRMasks m = QRMasks.QRMask000; m <= QRMasks.QRMask111; m++)
			{
				c.QRMask = m;
				Assert.Equal((int) m - 1, Read(c.GetBitmap(true)).ResultMetadata[ResultMetadataType.QR_MASK_PATTERN]);
			}
		}

		[Fact]
		public void QRCodeRefusesWhatItCannotMake()
		{
			BarCodeCtrl c = QR(new string('x', 200));
			c.QRType = QRTypes.QRType1;
			Assert.Equal(ErrorNumbers.errQRSymbolOver, c.ErrorNumber);
			c.Value = "";
			Assert.Equal(ErrorNumbers.errQRSourceIsEmpty, c.ErrorNumber);
			c.QRModel = QRModels.QRModel1;
			Assert.Equal(ErrorNumbers.errQRModel, c.ErrorNumber);
		}

		[Fact]
		public void QREscapesGiveEciAndTheEscapeByte()
		{
			BarCodeCtrl c = QR("\\\\x");
			c.QREscCode = 0x5C;
			Assert.Equal("\\x", Text(c));
			c.ValueB = Encoding.ASCII.GetBytes("\\000026").Concat(Encoding.UTF8.GetBytes("日本語")).ToArray();
			Assert.Equal("日本語", Text(c));
			c.Value = "\\12";
			Assert.Equal(ErrorNumbers.errQREscSeq, c.ErrorNumber);
			c.Value = "\\999999x";
			Assert.Equal(ErrorNumbers.errQRECIAssin, c.ErrorNumber);
		}

		static Result[] ReadSymbols(BarCodeCtrl c)
		{
			Bitmap b = c.GetBitmap(true);
			return Enumerable.Range(0, b.Width / b.Height).Select(i => Read(b.Clone(new Rectangle(i * b.Height, 0, b.Height, b.Height), b.PixelFormat))).ToArray();
		}

		[Fact]
		public void StructuredAppendSharesTheDataBetweenSymbols()
		{
			string data = string.Concat(Enumerable.Range(0, 60).Select(i => (char) ('a' + i % 26)));
			BarCodeCtrl c = QR(data);
			c.QRType = QRTypes.QRType1;
			c.QRConnect = QRConnects.AutoConn;
			Result[] symbols = ReadSymbols(c);
			Assert.Equal(5, symbols.Length);
			Assert.Equal(data, string.Concat(symbols.Select(r => r.Text)));
			Assert.Equal(Enumerable.Range(0, 5).Select(i => (object) (i * 16 + 4)), symbols.Select(r => r.ResultMetadata[ResultMetadataType.STRUCTURED_APPEND_SEQUENCE]));
			Assert.All(symbols, r => Assert.Equal(data.Aggregate(0, (p, ch) => p ^ ch), r.ResultMetadata[ResultMetadataType.STRUCTURED_APPEND_PARITY]));
			c.Value = new string('x', 16 * 12 + 1);
			Assert.Equal(ErrorNumbers.errQRTooManySymbol, c.ErrorNumber);
			c.QRConnect = QRConnects.ManualConn;
			c.QRSymbolNumber = 3;
			c.QRType = QRTypes.QRAuto;
			c.Value = "abcdefghij";
			Assert.Equal(new[] { "abcd", "efg", "hij" }, ReadSymbols(c).Select(r => r.Text));
			c.QRSymbolNumber = 17;
			Assert.Equal(ErrorNumbers.errQRConnect, c.ErrorNumber);
		}

		static BarCodeCtrl Pdf(string value)
		{
			return new BarCodeCtrl { Type = Types.PDF417, Value = value };
		}

		[Fact]
		public void Pdf417ReadsBackAtEachLevelAndModel()
		{
			BarCodeCtrl c = Pdf("PDF417 test 12345");
			int width = c.GetBitmap(true).Width;
			foreach (int level in new[] { 0, 8, 2 })
			{
				c.PDFLevel = level;
				Assert.Equal(c.Value, Text(c));
			}
			c.PDFModel = PDFModels.PDFEasy;
			Assert.Equal(c.Value, Text(c));
			Assert.True(c.GetBitmap(true).Width < width);
			c.ValueB = Enumerable.Range(0, 256).Select(i => (byte) i).ToArray();
			Assert.Equal(c.NativeValue, Text(c));
		}

		[Fact]
		public void Pdf417TakesFixedColumnsRowsAndRatio()
		{
			BarCodeCtrl c = Pdf("PDF417 test 12345");
			c.PDFColumn = 5;
			Assert.Equal((17 * (5 + 4) + 1) * 4 + 40, c.GetBitmap(true).Width);
			Assert.Equal(c.Value, Text(c));
			c.PDFColumn = 0;
			c.PDFRow = 10;
			c.PDFRatio = 4;
			Assert.Equal(10 * 4 * 4 + 40, c.GetBitmap(true).Height);
			Assert.Equal(c.Value, Text(c));
		}

		[Fact]
		public void Pdf417RefusesWhatItCannotMake()
		{
			BarCodeCtrl c = Pdf(new string('x', 2000));
			c.PDFColumn = 1;
			c.PDFRow = 3;
			Assert.Equal(ErrorNumbers.errPDFSymbolOver, c.ErrorNumber);
			c.Value = "";
			Assert.Equal(ErrorNumbers.errPDFSourceIsEmpty, c.ErrorNumber);
			c.PDFColumn = 31;
			Assert.Equal(ErrorNumbers.errPDFColumn, c.ErrorNumber);
			c.PDFColumn = 1;
			c.PDFLevel = 9;
			Assert.Equal(ErrorNumbers.errPDFLevel, c.ErrorNumber);
			c.PDFLevel = 2;
			c.PDFRatio = 0;
			Assert.Equal(ErrorNumbers.errPDFAspectRatio, c.ErrorNumber);
		}
	}
}
