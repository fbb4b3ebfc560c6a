/*
 * Copies a data-entry control's settings from its form element into the control and its Properties
 * object. It reads font, colors, tab and focus behavior, help text, reading order and alignment,
 * then sets the data-type, formatting, validation and range properties to fixed values. When a
 * data source element exists, ParseDataSourceProperties runs last. Reading order must be resolved
 * before alignment, because the "Auto" alignment reads Properties.RightToLeft. The default reading
 * order comes from the UI culture and is cached in _defaultReadingOrder after the first call.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.Web.UI.WebControls;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
  public partial class DataEntryControl
  {
    #region Protected Methods

    /// <summary>Parses the Properties of the individual Data Entry Control.
    /// </summary>
    protected virtual void ParseProperties()
    {
      #region Font
      // Font values are assigned only when a Font element exists; otherwise the Properties font
      // fields keep whatever they held before.
      var dataEntryFormFont = _dataEntryFormElement.Element("Font");
      if (dataEntryFormFont != null)
      {
        Properties.FontName = dataEntryFormFont.AttributeAsString("FontName", "MS Sans Serif");
        var pointSize = dataEntryFormFont.AttributeAsDecimal("PointSize", 8);
        // Math.Round on a decimal rounds halves to the nearest even number, so a point size of 8.5
        // becomes 8 and 9.5 becomes 10.
        Properties.FontPointSize = decimal.ToInt32(Math.Round(pointSize));
        Properties.FontWeight = dataEntryFormFont.AttributeAsInt("Weight", 400);
        Properties.FontItalic = dataEntryFormFont.AttributeAsBool("Style.Italic", false);
        Properties.FontUnderline = dataEntryFormFont.AttributeAsBool("Style.Underline", false);
        Properties.FontStrikeout = dataEntryFormFont.AttributeAsBool("Style.StrikeOut", false);
      }
      #endregion

      ForeColor = _dataEntryFormElement.AttributeAsColor("TextColor", Color.Black);
      BackColor = _dataEntryFormElement.AttributeAsColor("BackgroundColor", Color.Transparent);
      // TapStop is the inverse of ExcludeFromTabOrder, so a missing attribute leaves the control
      // in the tab order.
      TapStop = _dataEntryFormElement.AttributeAsBool("ExcludeFromTabOrder", false) != true;
      TreatEnterKeyAsTab = _dataEntryFormElement.AttributeAsBool("ChangeFocusByEnterKey", false);
      TabOnArrowKey = _dataEntryFormElement.AttributeAsBool("ChangeFocusByArrowKeys", false);
      TabOnMaxChars = _dataEntryFormElement.AttributeAsBool("ChangeFocusAtMaxLength", false);
      TabOnBarcodeScannerInput = _dataEntryFormElement.AttributeAsBool("ChangeFocusAfterScan", false);
      TabIndex = _dataEntryFormElement.AttributeAsInt("TabOrderPosition", 0);

      var helpTextElement = _dataEntryFormElement.Element("HelpText");
      // A HelpText element with no Show attribute counts as shown; when it is hidden or absent,
      // HelpText is not assigned here at all.
      if (helpTextElement != null && helpTextElement.AttributeAsBool("Show", true))
      {
        HelpText = helpTextElement.Value;
      }

      // The default reading order is worked out only while _defaultReadingOrder is null, so later
      // calls reuse the cached value.
      if (_defaultReadingOrder == null)
      {
        // An already set _installedCultureInfo is kept; only a null one falls back to the
        // installed UI culture. For example, he-IL gives "he" and so RightToLeft.
        if (_installedCultureInfo == null) _installedCultureInfo = CultureInfo.InstalledUICulture;
        bool isLanguageRLTR = (_installedCultureInfo.TwoLetterISOLanguageName == "ar" ||
                    _installedCultureInfo.TwoLetterISOLanguageName == "he");
        _defaultReadingOrder = isLanguageRLTR ? ReadingOrders.RightToLeft : ReadingOrders.LeftToRight;
      }

      // Matching ignores case, and any value other than the two explicit directions takes the
      // cached default, just as "Auto" does.
      string readingOrder = _dataEntryFormElement.AttributeAsString("ReadingOrder", "Auto").ToLowerInvariant();
      switch (readingOrder.ToLowerInvariant())
      {
        case "lefttoright":
          Properties.RightToLeft = false;
          break;

        case "righttoleft":
          Properties.RightToLeft = true;
          break;

        case "auto":
        default:
          Properties.RightToLeft = (_defaultReadingOrder == ReadingOrders.RightToLeft);
          break;
      }

      // This switch depends on the RightToLeft value set just above. For example, "Auto" with
      // RightToLeft true gives HorizontalAlign.Right.
      switch (_dataEntryFormElement.AttributeAsString("ControlAlignment", "Auto").ToLowerInvariant())
      {
        case "left":
          Properties.ControlAlignment = HorizontalAlign.Left;
          break;

        case "center":
          Properties.ControlAlignment = HorizontalAlign.Center;
          break;

        case "right":
          Properties.ControlAlignment = HorizontalAlign.Right;
          break;

        case "justified":
          Properties.ControlAlignment = HorizontalAlign.Justify;
          break;

        case "auto":
        default:
          Properties.ControlAlignment = Properties.RightToLeft ? HorizontalAlign.Right : HorizontalAlign.Left;
          break;
      }

      // From here the values are set on every call, whatever the form element holds, before any
      // data source parsing runs.
      Properties.QueryPromptRecordPickerClientID = string.Empty;
      Properties.DefaultValueSource = _dataEntryFormElement.AttributeAsString("DefaultValueSource", "UseSpecifiedValue");
      Properties.DefaultValue = _dataEntryFormElement.AttributeAsString("DefaultValue", string.Empty);
      Properties.RememberDefaultValue = _dataEntryFormElement.AttributeAsBool("RememberValue", false);
      Properties.DataType = string.Empty;
      Properties.HexLength = 8;
      Properties.DataSourceFormatPattern = string.Empty;
      Properties.Calendar = "System.Globalization.GregorianCalendar";
      Properties.NegativePattern = 0;
      Properties.PositivePattern = 0;
      Properties.DecimalPlaces = 0;
      Properties.ShowLeadingZero = false;
      Properties.UseGroupSeparator = true;
      Properties.CultureID = 1033;
      Properties.PrecisionType = "";
      Properties.PadWithZeros = false;
      // DecimalPlaces was set to 0 just above, so Mask becomes "N0".
      Properties.Mask = string.Format("N{0}", Properties.DecimalPlaces);
      Properties.ConvertToUpperCase = false;
      Properties.ConvertToLowerCase = false;
      Properties.MinimumCharacterLimit = -1;
      Properties.ValidateMinimumCharacterLimit = false;
      Properties.MaximumCharacterLimit = -1;
      Properties.AllowedCharactersType = AllowedCharacterTypes.All;
      Properties.AllowedCharactersRegexMatch = string.Empty;
      Properties.DisallowedCharactersRegexMatch = string.Empty;
      Properties.InputMask = string.Empty;
      Properties.InputMaskPromptChar = '_';
      Properties.EnforceRange = false;
      // The numeric range is plus or minus fifteen nines, but EnforceRange is false at this point.
      Properties.MinimumValue = -999999999999999L;
      Properties.MaximumValue = 999999999999999L;
      Properties.MinimumDateValue = DateTime.MinValue;
      Properties.MaximumDateValue = DateTime.MaxValue;
      Properties.ShowClock = false;
      Properties.DataSourceOffsetTransformSourceType = OffsetTransformSourceType.None;
      Properties.DateTimeOffsetTransformUnits = DateTimeOffsetTransformUnit.Day;
      Properties.DataSourceOffsetValue = 0;
      // ParseDataSourceProperties is called only when a data source element exists, and it runs
      // after all the fixed values above have been assigned.
      if (_dataSourceElement != null)
      {
        ParseDataSourceProperties();
      }
    }
    #endregion
  }
}
