/*
 * Converts lengths between pixels, millimeters, inches and points, and from System.Drawing
 * graphics units into those units. A source-unit switch picks one private ConvertFrom method,
 * whose target-unit switch applies the factor. Pixel values depend on the given resolution in dots
 * per inch. Any conversion landing on pixels is rounded to a whole number, while other targets
 * keep fractions.
 */
namespace WelvaLia {
  internal class ConvertUnit {
    /// <summary>
    /// Rescales a pixel count by passing through millimeters, e.g. 100 px at 96 dpi gives 26.458
    /// mm, then 26.458 * 300 / 25.4 + 0.51 = 313.01, truncated to 313 px at 300 dpi.
    /// </summary>
    public float ConvertPixel(float fSrcResolution, float fDstResolution, float fValue) {
      fValue = ConvertUnits(Units.Pixel, Units.Millimeter, fValue, fSrcResolution);
      return ConvertUnits(Units.Millimeter, Units.Pixel, fValue, fDstResolution);
    }

    /// <summary>
    /// Source units without a case, such as World, fall through and return the value unchanged.
    /// </summary>
    public float ConvertGraphicsUnits(System.Drawing.GraphicsUnit nSrcUnit, Units nDstUnit, float fValue, float fResolution) {
      switch (nSrcUnit) {
      case System.Drawing.GraphicsUnit.Pixel:
	return ConvertFromPixel(nDstUnit, fValue, fResolution);
      case System.Drawing.GraphicsUnit.Millimeter:
	return ConvertFromMillimeter(nDstUnit, fValue, fResolution);
      case System.Drawing.GraphicsUnit.Inch:
	return ConvertFromInch(nDstUnit, fValue, fResolution);
      case System.Drawing.GraphicsUnit.Point:
	return ConvertFromPoint(nDstUnit, fValue, fResolution);
      case System.Drawing.GraphicsUnit.Display:
	return ConvertFromDisplay(nDstUnit, fValue, fResolution);
      case System.Drawing.GraphicsUnit.Document:
	return ConvertFromDocument(nDstUnit, fValue, fResolution);
      }
      return fValue;
    }

    /// <summary>
    /// A same-unit conversion, or an unlisted source unit, returns the value unchanged.
    /// </summary>
    public float ConvertUnits(Units nSrcUnit, Units nDstUnit, float fValue, float fResolution) {
      switch (nSrcUnit) {
      case Units.Pixel:
	return ConvertFromPixel(nDstUnit, fValue, fResolution);
      case Units.Millimeter:
	return ConvertFromMillimeter(nDstUnit, fValue, fResolution);
      case Units.Inch:
	return ConvertFromInch(nDstUnit, fValue, fResolution);
      case Units.Point:
	return ConvertFromPoint(nDstUnit, fValue, fResolution);
      }

      return fValue;
    }

    /// <summary>
    /// Returns a unitless ratio of line spacing to em height, both in font design units, not a size
    /// in any unit.
    /// </summary>
    public float ConvertFromFontSize(System.Drawing.Font ConvFont) {
      System.Drawing.FontFamily ConvFamily = new System.Drawing.FontFamily(ConvFont.Name);
      float fEmHeight = ConvFamily.GetEmHeight(ConvFont.Style); //in font unit
      float fLineSpacing = ConvFamily.GetLineSpacing(ConvFont.Style); //in font unit
      return (fLineSpacing / fEmHeight);
    }

    /// <summary>
    /// These results are not rounded, and a zero resolution yields infinity or NaN.
    /// </summary>
    private float ConvertFromPixel(Units nUnit, float fValue, float fResolution) {
      switch (nUnit) {
      case Units.Millimeter:
	return (fValue * 25.4f / fResolution);
      case Units.Inch:
	return (fValue / fResolution);
      case Units.Point:
	return (fValue * 72f / fResolution);
      }
      return fValue;
    }
    private float ConvertFromMillimeter(Units nUnit, float fValue, float fResolution) {
      switch (nUnit) {
      case Units.Pixel:
	// Adding 0.51 before the int cast rounds fractions of 0.49 and above up, e.g. 10 mm at 96 dpi
	// gives 37.795 + 0.51, truncated to 38; negative values truncate toward zero.
	return (int)(fValue * fResolution / 25.4f + 0.51f);
      case Units.Inch:
	return (fValue / 25.4f);
      case Units.Point:
	return (fValue * 72f / 25.4f);
      }
      return fValue;
    }
    private float ConvertFromInch(Units nUnit, float fValue, float fResolution) {
      switch (nUnit) {
      case Units.Pixel:
	return (int)(fValue * fResolution + 0.51f);
      case Units.Millimeter:
	return (fValue * 25.4f);
      case Units.Point:
	return (fValue * 72f);
      }
      return fValue;
    }
    private float ConvertFromPoint(Units nUnit, float fValue, float fResolution) {
      switch (nUnit) {
      case Units.Pixel:
	return (int)(fValue * fResolution / 72f + 0.51f);
      case Units.Millimeter:
	return (fValue * 25.4f / 72f);
      case Units.Inch:
	return (fValue / 72f);
      }
      return fValue;
    }
    /// <summary>
    /// Treats one display unit as 1/75 inch.
    /// </summary>
    private float ConvertFromDisplay(Units nUnit, float fValue, float fResolution) {
      switch (nUnit) {
      case Units.Pixel:
	return (int)(fValue * fResolution / 75f + 0.51f);
      case Units.Millimeter:
	return (fValue * 25.4f / 75f);
      case Units.Inch:
	return (fValue / 75f);
      case Units.Point:
	return (fValue * 72f / 75f);
      }
      return fValue;
    }
    /// <summary>
    /// Treats one document unit as 1/300 inch.
    /// </summary>
    private float ConvertFromDocument(Units nUnit, float fValue, float fResolution) {
      switch (nUnit) {
      case Units.Pixel:
	return (int)(fValue * fResolution / 300f + 0.51f);
      case Units.Millimeter:
	return (fValue * 25.4f / 300f);
      case Units.Inch:
	return (fValue / 300f);
      case Units.Point:
	return (fValue * 72f / 300f);
      }
      return fValue;
    }
  }
}
