/*
 * Reads the control's data-source XML element and turns it into entry settings on Properties. It
 * first notes whether the source refers to a database field. It then reads any numeric, date or
 * time data type and builds a display mask from the numeric settings. After that it applies the
 * transforms for character filtering, length limits, offsets and range checks. The offset sections
 * must run before the range-checking sections, because the ranges are shifted by the offset values
 * those earlier sections store on Properties.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Seagull.BarTender.Print;
using Seagull.Data.Formatting;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public partial class DataEntryControl
    {
        #region Properties

        /// <summary>
        /// Reads _dataSourceElement and sets the matching Properties values. The numeric, date and
        /// time sections run first; they all write Properties.DataType, so a later section
        /// overwrites an earlier one. If the element has no Transforms child, the method returns
        /// after those sections, and every transform-related property keeps the value it already
        /// had.
        /// </summary>
        protected virtual void ParseDataSourceProperties()
        {
            if (_dataSourceElement == null)
                return;  // Stop, this method applies only to data entry controls.

            #region .. is datasource≥
            // The element name is lowercased before matching, so any casing of the data source
            // name matches. Neither case resets IsDatabaseFieldReferenced to false, so a value
            // that is already true stays true.
            switch (_dataSourceElement.Name.ToString().ToLowerInvariant())
            {
                case "inputfiledatasource":
                    IsDatabaseFieldReferenced = true;
                    break;

                case "scriptdatasource":
                    // A script source counts as database-referencing as soon as its FieldMaps
                    // holds at least one Field element. Only the presence of the first Field is
                    // checked; its contents are not read.
                    var elFieldMaps = _dataSourceElement.Element("FieldMaps");
                    if (elFieldMaps != null)
                    {
                        var elField = elFieldMaps.Elements("Field").FirstOrDefault();
                        if (elField != null)
                            IsDatabaseFieldReferenced = true;
                    }
                    break;

                default:
                    break;
            }

            #endregion

            #region .. NumberDataType

            // Only the first child element is inspected. A numeric data type placed after another
            // child element is never picked up here.
            var xeNumberDataType = _dataSourceElement.Elements().FirstOrDefault();
            if (xeNumberDataType != null)
            {
                // make sure element is one of the numeric data types
                if (xeNumberDataType.Name == "NumberDataType" ||
                    xeNumberDataType.Name == "CurrencyDataType" ||
                    xeNumberDataType.Name == "PercentageDataType" ||
                    xeNumberDataType.Name == "FractionDataType")
                {
                    // Each chained assignment below stores one value both in settings, which is
                    // used for the mask, and in Properties. The two therefore always agree.
                    // Missing attributes give 2 decimal places, a leading zero, a group separator,
                    // patterns 0 and culture 1033.
                    var settings = new NumericTypeFormatterSettings();

                    Properties.DecimalPlaces = settings.DecimalPlaces = xeNumberDataType.AttributeAsInt("DecimalPlaces", 2);
                    Properties.ShowLeadingZero = settings.LeadingZero = xeNumberDataType.AttributeAsBool("ShowLeadingZero", true);
                    Properties.UseGroupSeparator = settings.GroupSeparator = xeNumberDataType.AttributeAsBool("UseGroupSeparator", true);
                    Properties.NegativePattern = settings.NegativePattern = xeNumberDataType.AttributeAsInt("NegativePattern", 0);
                    Properties.PositivePattern = settings.PositivePattern = xeNumberDataType.AttributeAsInt("PositivePattern", 0);
                    Properties.CultureID = settings.CultureID = xeNumberDataType.AttributeAsInt("CultureID", 1033);

                    // The outer check already limits the name to four values, so each of them has
                    // a case here and the default branch is not reached.
                    switch (xeNumberDataType.Name.ToString())
                    {
                        case "NumberDataType":
                            Properties.DataType = "NumberDataType";
                            Properties.PrecisionType = xeNumberDataType.AttributeAsString("PrecisionType", string.Empty);
                            Properties.HexLength = xeNumberDataType.AttributeAsInt("HexLength", 8);
                            settings.Type = NumericType.Standard;

                            // A PrecisionType that is absent (and so an empty string) or
                            // unrecognised maps to Unlimited. Only the exact, case-sensitive
                            // strings "LimitedTo" and "Maximum" select a limited precision.
                            switch ((string)Properties.PrecisionType)
                            {
                                case "LimitedTo":
                                    settings.Precision = NumericPrecisionType.LimitedTo;
                                    break;

                                case "Maximum":
                                    settings.Precision = NumericPrecisionType.Maximum;
                                    break;

                                default:
                                    settings.Precision = NumericPrecisionType.Unlimited;
                                    break;
                            }

                            break;

                        case "CurrencyDataType":
                            Properties.DataType = "CurrencyDataType";
                            settings.Type = NumericType.Currency;
                            break;

                        case "PercentageDataType":
                            Properties.DataType = "PercentageDataType";
                            settings.Type = NumericType.Percentage;
                            // PadWithZeros is read only for percentages and defaults to true. The
                            // other numeric types leave it unchanged.
                            Properties.PadWithZeros = xeNumberDataType.AttributeAsBool("PadWithZeros", true);
                            break;

                        case "FractionDataType":
                            Properties.DataType = "FractionDataType";
                            // Fractions are formatted with the Standard numeric type, the same as
                            // NumberDataType. They differ from plain numbers only in the DataType
                            // string recorded on Properties.
                            settings.Type = NumericType.Standard;
                            break;

                        default:
                            break;
                    }

                    // The mask is built only after the type-specific switch has finished filling
                    // settings. Moving this line earlier would build a mask from incomplete
                    // settings.
                    Properties.Mask = MaskHelper.GetCustomMask(settings);
                }
            }

            #endregion

            #region .. date and time data types

            // A time type also records DataType as "DateDataType". If both date and time elements
            // exist, the time pattern ("t" by default) replaces the date pattern, while the
            // Calendar from the date element is kept.
            var elDateDataType = _dataSourceElement.Element("DateDataType");
            if (elDateDataType != null)
            {
                Properties.DataType = "DateDataType";
                Properties.DataSourceFormatPattern = elDateDataType.AttributeAsString("Pattern", "d");
                Properties.Calendar = elDateDataType.AttributeAsString("Calendar", "System.Globalization.GregorianCalendar");
            }

            var elTimeDataType = _dataSourceElement.Element("TimeDataType");
            if (elTimeDataType != null)
            {
                Properties.DataType = "DateDataType";
                Properties.DataSourceFormatPattern = elTimeDataType.AttributeAsString("Pattern", "t");
            }

            #endregion

            #region .. Transforms

            XElement elTransforms = _dataSourceElement.Element("Transforms");
            // Everything below depends on the Transforms element. Without it, the filter, length,
            // offset and range properties are not touched.
            if (elTransforms == null) return; // Stop.

            #region CharacterFilterTransform

            var elCharacterFilterTransform = elTransforms.Element("CharacterFilterTransform");
            if (elCharacterFilterTransform != null)
            {
                // The two case flags are read independently and both default to false. Nothing
                // here stops both from being true at once.
                Properties.ConvertToUpperCase = elCharacterFilterTransform.AttributeAsBool("UppercaseOnly", false);
                Properties.ConvertToLowerCase = elCharacterFilterTransform.AttributeAsBool("LowercaseOnly", false);

                // CustomCharacters is read before the switch because the "custom" case builds its
                // regular expressions from it.
                Properties.CustomCharacters = elCharacterFilterTransform.AttributeAsString("CustomCharacters", string.Empty);

                // MaskType is matched case-insensitively, and a missing attribute counts as "All".
                // Each filtering case sets a pair of complementary single-character classes: one
                // that matches an allowed character and one that matches any character outside
                // that set.
                switch (elCharacterFilterTransform.AttributeAsString("MaskType", "All").ToLowerInvariant())
                {
                    case "all":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.All;
                        break;

                    case "numericonly":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.NumericOnly;
                        Properties.AllowedCharactersRegexMatch = @"\d";
                        Properties.DisallowedCharactersRegexMatch = "[^0-9]";
                        break;

                    case "currencyonly":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.CurrencyOnly;

                        // https://en.wikipedia.org/wiki/Currency_sign_(typography)
                        // https://en.wikipedia.org/wiki/Template_talk:EncodingsUnicodeCurrencySymbols
                        string allowedCurrencyUnicodeCharacterCodes = "\\u00A2\\u00A3\\u00A4\\u00A5\\u0192\\u060B\\u09F2\\u09F3\\u0AF1\\u0BF9\\u0E3F\\u17DB"
                                                                    + "\\u2133\\uFDFC\\u20A0\\u20A1\\u20A2\\u20A3\\u20A4\\u20A5\\u20A6\\u20A7\\u20A8\\u20A9"
                                                                    + "\\u20AA\\u20AB\\u20AC\\u20AD\\u20AE\\u20AF\\u20B0\\u20B1\\u20B2\\u20B3\\u20B4\\u20B5"
                                                                    + "\\uFF04\\uFFE5\\uFFE6\\uFFE0\\uFFE1";

                        Properties.AllowedCharactersRegexMatch = string.Concat(@"[0-9\$\,\.", allowedCurrencyUnicodeCharacterCodes, "]");
                        Properties.DisallowedCharactersRegexMatch = string.Concat(@"[^0-9\$\,\.", allowedCurrencyUnicodeCharacterCodes, "]");
                        break;

                    case "hexadecimalonly":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.HexadecimalOnly;
                        Properties.AllowedCharactersRegexMatch = "[A-Fa-f0-9]";
                        Properties.DisallowedCharactersRegexMatch = "[^A-Fa-f0-9]";
                        break;

                    case "alphaonly":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.AlphaOnly;
                        Properties.AllowedCharactersRegexMatch = "[A-Za-z]";
                        Properties.DisallowedCharactersRegexMatch = "[^A-Za-z]";
                        break;

                    case "alphanumericonly":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.AlphaNumericOnly;
                        Properties.AllowedCharactersRegexMatch = "[A-Za-z0-9]";
                        Properties.DisallowedCharactersRegexMatch = "[^A-Za-z0-9]";
                        break;

                    case "iso646invariant":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.ISO646InvariantOnly;

                        // Regex.Escape turns regex metacharacters in the punctuation list, such as
                        // the period, parentheses, plus, star, question mark and backslash, into
                        // literals. The result can then sit inside the bracket class beside
                        // letters and digits.
                        string iso646escaped = Regex.Escape(@"!\""%&'()*+,-./:;<=>?_");
                        Properties.AllowedCharactersRegexMatch = string.Concat(@"[A-Za-z0-9", iso646escaped, "]");
                        Properties.DisallowedCharactersRegexMatch = string.Concat(@"[^A-Za-z0-9", iso646escaped, "]");
                        break;

                    case "inputmask":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.InputMask;
                        Properties.InputMask = elCharacterFilterTransform.AttributeAsString("InputMask", string.Empty);
                        // Only the first character of PlaceHolder becomes the prompt character.
                        // When the attribute is absent, that character is "_".
                        Properties.InputMaskPromptChar = elCharacterFilterTransform.AttributeAsString("PlaceHolder", "_")[0];
                        break;

                    case "custom":
                        Properties.AllowedCharactersType = AllowedCharacterTypes.Custom;
                        // Regex.Escape does not escape "-" or "]", yet inside a bracket class they
                        // would form a range or close the class, so both are escaped here by hand.
                        // For example, CustomCharacters "a-z]" gives the allowed class "[a\-z\]]",
                        // which matches only those four literal characters.
                        Properties.AllowedCharactersRegexMatch = "[" + Regex.Escape(Properties.CustomCharacters).Replace("-", @"\-").Replace("]", @"\]") + "]";
                        Properties.DisallowedCharactersRegexMatch = "[^" + Regex.Escape(Properties.CustomCharacters).Replace("-", @"\-").Replace("]", @"\]") + "]";
                        break;

                    // An unrecognised MaskType falls back to All and sets no regular expressions.
                    default:
                        Properties.AllowedCharactersType = AllowedCharacterTypes.All;
                        break;
                }
            }

            #endregion

            #region NumberOfCharactersTransform

            var elNumberOfCharactersTransform = elTransforms.Element("NumberOfCharactersTransform");
            if (elNumberOfCharactersTransform != null)
            {
                var elMinimumNumberOfCharacters = elNumberOfCharactersTransform.Element("MinimumNumberOfCharacters");
                if (elMinimumNumberOfCharacters != null)
                {
                    // A missing Minimum gives -1 and a missing Warn gives true. The Maximum below
                    // also defaults to -1 when its attribute is absent.
                    Properties.MinimumCharacterLimit = elMinimumNumberOfCharacters.AttributeAsInt("Minimum", -1);
                    Properties.ValidateMinimumCharacterLimit = elMinimumNumberOfCharacters.AttributeAsBool("Warn", true);
                }

                var elMaximumNumberOfCharacters = elNumberOfCharactersTransform.Element("MaximumNumberOfCharacters");
                if (elMaximumNumberOfCharacters != null)
                {
                    Properties.MaximumCharacterLimit = elMaximumNumberOfCharacters.AttributeAsInt("Maximum", -1);
                }
            }
            #endregion

            #region NumericOffsetTransform

            var elNumericOffsetTransform = elTransforms.Element("NumericOffsetTransform");
            if (elNumericOffsetTransform != null)
            {
                // Both offset sections write the same source-type and offset properties. If a
                // numeric and a date-time offset are both present, the date-time one runs later
                // and its values win.
                Properties.DataSourceOffsetTransformSourceType = ParseOffsetTransformSourceType(elNumericOffsetTransform.AttributeAsString("SourceType", string.Empty));
                Properties.DataSourceOffsetValue = elNumericOffsetTransform.AttributeAsInt("Offset", 0);
            }

            #endregion

            #region DateTimeOffsetTransform

            var elDateTimeOffsetTransform = elTransforms.Element("DateTimeOffsetTransform");
            if (elDateTimeOffsetTransform != null)
            {
                Properties.DataSourceOffsetTransformSourceType = ParseOffsetTransformSourceType(elDateTimeOffsetTransform.AttributeAsString("SourceType", string.Empty));
                Properties.DateTimeOffsetTransformUnits = ParseDateTimeOffsetTransformUnits(elDateTimeOffsetTransform.AttributeAsString("Units", string.Empty));
                Properties.DataSourceOffsetValue = elDateTimeOffsetTransform.AttributeAsInt("Offset", 0);
            }

            #endregion

            #region NumericRangeCheckingTransform

            var elNumericRangeCheckingTransform = elTransforms.Element("NumericRangeCheckingTransform");
            if (elNumericRangeCheckingTransform != null)
            {
                // It makes no sense to specify a numeric range for a non-numeric source, so
                // we always assume EnforceRange = true for these transforms.

                Properties.EnforceRange = true;
                // Missing bounds default to the decimal extremes, so an absent ValueStart or
                // ValueEnd leaves that end unbounded.
                Properties.MinimumValue = elNumericRangeCheckingTransform.AttributeAsDecimal("ValueStart", Decimal.MinValue);
                Properties.MaximumValue = elNumericRangeCheckingTransform.AttributeAsDecimal("ValueEnd", Decimal.MaxValue);

                // The stored bounds are moved against the offset. For example, ValueStart 100 with
                // Offset 10 gives a minimum of 100 + 10 * -1 = 90. Ends still at Decimal.MinValue
                // or MaxValue are skipped, which keeps them unbounded; shifting an extreme value
                // would also overflow decimal arithmetic.
                if (Properties.DataSourceOffsetTransformSourceType != OffsetTransformSourceType.None)
                {
                    // We need a dynamic minimum/maximum (for example, 
                    // a data entry at current value -10, current value +10), and
                    // so we'll use the Data Source's current value as a base
                    // to calculate this.

                    if (this.Properties.MinimumValue != Decimal.MinValue)
                        Properties.MinimumValue = this.Properties.MinimumValue + this.Properties.DataSourceOffsetValue * -1;
                    // The maximum follows the same rule as the minimum. For example, ValueEnd 200
                    // with Offset 10 gives 190.
                    if (this.Properties.MaximumValue != Decimal.MaxValue)
                        Properties.MaximumValue = this.Properties.MaximumValue + this.Properties.DataSourceOffsetValue * -1;
                }
            }
            #endregion

            #region DateRangeCheckingTransform

            var elDateTimeRangeCheckingTransform = elTransforms.Element("DateRangeCheckingTransform");
            if (elDateTimeRangeCheckingTransform != null)
            {
                // It makes no sense to specify a date/time range for a non-date/time source, so
                // we always assume EnforceRange = true for these transforms.
                Properties.EnforceRange = true;
                // Missing dates default to DateTime.MinValue and MaxValue. Unlike the numeric
                // branch, both ends below are passed to ApplyDateTimeOffset even when they still
                // hold these defaults.
                Properties.MinimumDateValue = elDateTimeRangeCheckingTransform.AttributeAsDateTime("DateStart", DateTime.MinValue);
                Properties.MaximumDateValue = elDateTimeRangeCheckingTransform.AttributeAsDateTime("DateEnd", DateTime.MaxValue);

                if (Properties.DataSourceOffsetTransformSourceType != OffsetTransformSourceType.None)
                {
                    // We need a dynamic minimum/maximum (for example, 
                    // a data entry at current value -10, current value +10), and
                    // so we'll use the Data Source's current value as a base
                    // to calculate this.

                    Properties.MinimumDateValue = ApplyDateTimeOffset(Properties.MinimumDateValue,
                        Properties.DateTimeOffsetTransformUnits,
                        Properties.DataSourceOffsetValue);

                    // The maximum uses the same units and offset as the minimum. Both come from
                    // the DateTimeOffsetTransform section, which has to run before this one.
                    Properties.MaximumDateValue = ApplyDateTimeOffset(Properties.MaximumDateValue,
                        Properties.DateTimeOffsetTransformUnits, Properties.DataSourceOffsetValue);
                }
            }
            #endregion

            #endregion
        }
        #endregion

    }

}
