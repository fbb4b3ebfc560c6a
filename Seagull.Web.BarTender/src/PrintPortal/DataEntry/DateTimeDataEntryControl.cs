using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    /// <summary>
    /// A data entry control that holds a date/time value.
    /// </summary>
    public class DateTimeDataEntryControl : DataEntryControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DateTimeDataEntryControl"/> class.
        /// </summary>
        /// <param name="documentArchive">The document archive.</param>
        /// <param name="dataEntryFormElement">The data entry form element.</param>
        /// <param name="dataSourceElement">The data source element.</param>
        /// <param name="defaultReadingOrder">The value that indicates this data entry control's text direction (right to left or left to right).</param>
        /// <param name="tempFilesPath">The path used for temporary files.</param>
        public DateTimeDataEntryControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {
        }

        #endregion

        #region Protected Override Methods

        /// <summary>
        /// This method is called after the default properties have been established. It is used to parse the custom properties.
        /// </summary>
        protected override void ParseProperties()
        {
            // parse the common properties
            base.ParseProperties();

            // parse the other properties
            this.Properties.FormatPattern = FilterDateTimeFormatPattern(_dataEntryFormElement.AttributeAsString("FormatPattern", this is DataEntryTimePickerControl ? "t" : "D"));
            // The source pattern gets the same filtering, since SetDateTimeValue uses it for its
            // exact parse.
            this.Properties.DataSourceFormatPattern = FilterDateTimeFormatPattern(this.Properties.DataSourceFormatPattern);
            // When absent, the display pattern is used rather than the source one.
            this.Properties.UseDataSourceFormat = _dataEntryFormElement.AttributeAsBool("UseDataSourceFormat", false);

            // reduce the minimum and maximum dates to whole days
            if (this.Properties.MinimumDateValue != null && this.Properties.MaximumDateValue != null)
            {
                // Both bounds must be set for either to be reduced; a single bound is left as it
                // was.
                DateTime minimumDateValue = (DateTime)this.Properties.MinimumDateValue;
                DateTime maximumDateValue = (DateTime)this.Properties.MaximumDateValue;
                // Rebuilding from year, month and day drops the time of day, so 14:30 becomes
                // 00:00 of the same day; the Kind of the new value is Unspecified.
                Properties.MinimumDateValue = new DateTime(minimumDateValue.Year, minimumDateValue.Month, minimumDateValue.Day);
                Properties.MaximumDateValue = new DateTime(maximumDateValue.Year, maximumDateValue.Month, maximumDateValue.Day);
            }
        }

        /// <summary>
        /// Returns an empty pattern for null or empty input, the default pattern when an
        /// unsupported specifier appears, and otherwise the input with one leading '@' removed.
        /// </summary>
        public string FilterDateTimeFormatPattern(string formatString)
        {
            string defaultFormat = string.Empty;
            // The time picker derives from this class, so this type check picks the time-only
            // default for it.
            if (this is Seagull.Web.BarTender.PrintPortal.DataEntry.DataEntryTimePickerControl)
            {
                defaultFormat = "t"; //include the time only
            }
            else
            {
                defaultFormat = "D"; //include the date only
            }

            if (string.IsNullOrEmpty(formatString))
            {
                // Empty stays empty rather than taking the default, so callers must handle an
                // empty pattern themselves.
                return string.Empty;
            }
            // patterns using these specifiers cannot be supported, so fall back to the default format
            if (formatString.IndexOfAny(new char[] { 'j', 'u', 'U', 'v', 'V', 'w', 'W', 'Y' }) > -1)
            {
                // This check runs before the '@' is stripped, so an '@' pattern with one of these
                // characters also gets the default.
                return defaultFormat;
            }
            if (formatString.StartsWith("@", StringComparison.InvariantCulture))
            {
                // Only one leading '@' is removed; "@yyyy-MM-dd" becomes "yyyy-MM-dd".
                return formatString.Remove(0, 1);
            }
            // Any other pattern is passed through unchanged and is not checked for validity.
            return formatString;
        }

        /// <summary>
        /// Sets the datetime value.
        /// </summary>
        /// <param name="value">The new value to string.</param>
        public void SetDateTimeValue(string value)
        {
            // parse the value
            DateTime parsedValue;
            // check for an empty value
            if (string.IsNullOrEmpty(value))
            {
                // set it to the minimum date/time
                parsedValue = DateTime.MinValue;
            }
            // check for the a date value of now
            else if (string.Compare(value, "Now", true) == 0)
            {
                // set it to the current date/time
                parsedValue = DateTime.Now;
            }
            // try to convert the value
            else if (!DateTime.TryParseExact(value, "u", null, DateTimeStyles.None, out parsedValue))
            {
                // check if the date is in an alternate format
                if (DateTime.TryParseExact(value, this.Properties.DataSourceFormatPattern, null, DateTimeStyles.AdjustToUniversal, out parsedValue))
                {
                    // we shouldn't have to do anything ... just pick up the parsed value
                }
                // check if the don't have a something that can be parsed with this locale and local machine time
                else if (!DateTime.TryParse(value, out parsedValue))
                {
                    // set it to the current date/time
                    parsedValue = DateTime.Now;
                }
            }

            // honor the minimum and maximum dates if both are set
            if (this.Properties.MinimumDateValue != null && this.Properties.MaximumDateValue != null)
            {
                // Minimum and maximum were reduced to midnight in ParseProperties, so any time
                // later than 00:00 on the maximum day is pulled back to midnight of that day.
                if (parsedValue < this.Properties.MinimumDateValue)
                {
                    // hang onto the parsed value as a date
                    parsedValue = ((DateTime)this.Properties.MinimumDateValue);
                }
                // A value that is already at the minimum cannot also exceed the maximum unless the
                // bounds are inverted, in which case the maximum wins.
                if (parsedValue > this.Properties.MaximumDateValue)
                {
                    // hang onto the parsed value as a date
                    parsedValue = ((DateTime)this.Properties.MaximumDateValue);
                }
            }

            // store the new value
            Properties.ParsedDateValue = parsedValue;
        }

        #endregion
    }
}
