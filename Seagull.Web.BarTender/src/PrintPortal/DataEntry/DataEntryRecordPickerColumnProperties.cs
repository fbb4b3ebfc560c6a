/*
 * Holds the display settings for one column of a data entry record picker, serialized to JSON with
 * its three enums written as names. Both constructors run Initialize first so the properties have
 * defaults. The XML constructor then reads each setting from an attribute of the column element,
 * falling back to the same defaults, and turns colors into HTML hex strings through
 * DataEntryControl.ColorToHtmlHex.
 */
using System.Drawing;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryRecordPickerColumnProperties
    {
        #region Enumerations
        public enum HorizontalAlignments
        {
            Left,
            Center,
            Right
        }

        public enum HorizontalScrollings
        {
            Default,
            FixedOnLeft,
            FixedOnRight
        }

        public enum VerticalAlignments
        {
            Top,
            Center,
            Bottom,
        }
        #endregion

        #region Public Properties
        public string DisplayName { get; set; }
        public string FieldName { get; set; }
        public string ForeColor { get; set; }
        public string BackColor { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public int FontSizeDelta { get; set; }
        /// <summary>
        /// Set only by the XML constructor, from whether font attributes are present at all, not
        /// from their values.
        /// </summary>
        public bool HasFontCustomizations { get; set; }
        public bool Visible { get; set; }
        public int ColumnWidth { get; set; }
        public bool WrapText { get; set; }

        /// <summary>
        /// StringEnumConverter makes Json.NET write the member name, such as "FixedOnLeft", rather
        /// than its number 1; the same holds for the two alignment properties below.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public HorizontalScrollings HorizontalScrolling { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public HorizontalAlignments HorizontalAlignment { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public VerticalAlignments VerticalAlignment { get; set; }

        #endregion

        #region Constructor
        public DataEntryRecordPickerColumnProperties()
        {
            Initialize();
        }

        /// <summary>
        /// Properties whose attributes are absent keep values equal to Initialize's defaults,
        /// because each read passes the same fallback.
        /// </summary>
        public DataEntryRecordPickerColumnProperties(XElement columnElement)
        {
            Initialize();

            FieldName = columnElement.AttributeAsString("FieldName", string.Empty);
            DisplayName = columnElement.AttributeAsString("DisplayName", string.Empty);
            // A missing ForegroundColor or BackgroundColor attribute is read as Color.Transparent
            // before conversion to a hex string.
            ForeColor = DataEntryControl.ColorToHtmlHex(columnElement.AttributeAsColor("ForegroundColor", Color.Transparent));
            BackColor = DataEntryControl.ColorToHtmlHex(columnElement.AttributeAsColor("BackgroundColor", Color.Transparent));
            Visible = columnElement.AttributeAsBool("Visible", true);
            WrapText = columnElement.AttributeAsBool("Wrap", false);
            ColumnWidth = columnElement.AttributeAsInt("Width", 0);
            Bold = columnElement.AttributeAsBool("Bold", false);
            Italic = columnElement.AttributeAsBool("Italic", false);
            FontSizeDelta = columnElement.AttributeAsInt("FontSizeDelta", 0);
            // The attribute value is lowercased, so "Center", "CENTER" and "center" all match. A
            // missing attribute falls back to "Left", and an unrecognized value such as "Justify"
            // reaches the default branch and also becomes Left.
            switch (columnElement.AttributeAsString("Alignment", "Left").ToLowerInvariant())
            {
                case "center":
                    HorizontalAlignment = HorizontalAlignments.Center;
                    break;
                case "right":
                    HorizontalAlignment = HorizontalAlignments.Right;
                    break;
                default:
                    HorizontalAlignment = HorizontalAlignments.Left;
                    break;
            }
            // Same scheme as horizontal alignment: "Bottom" becomes Bottom, while a missing or
            // unknown value becomes Top.
            switch (columnElement.AttributeAsString("VerticalAlignment", "Top").ToLowerInvariant())
            {
                case "center":
                    VerticalAlignment = VerticalAlignments.Center;
                    break;
                case "bottom":
                    VerticalAlignment = VerticalAlignments.Bottom;
                    break;
                default:
                    VerticalAlignment = VerticalAlignments.Top;
                    break;
            }
            // "FixedOnLeft" lowercases to "fixedonleft" and matches the first case; a missing or
            // unknown value becomes Default.
            switch (columnElement.AttributeAsString("HorizontalScrolling", "Default").ToLowerInvariant())
            {
                case "fixedonleft":
                    HorizontalScrolling = HorizontalScrollings.FixedOnLeft;
                    break;
                case "fixedonright":
                    HorizontalScrolling = HorizontalScrollings.FixedOnRight;
                    break;
                default:
                    HorizontalScrolling = HorizontalScrollings.Default;
                    break;
            }

            // Presence alone counts, so Bold="false" still sets this true even though the values
            // equal the defaults.
            HasFontCustomizations = columnElement.Attribute("Bold") != null ||
                                    columnElement.Attribute("Italic") != null ||
                                    columnElement.Attribute("FontSizeDelta") != null;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Resets every property except FieldName, so the parameterless constructor leaves
        /// FieldName null, while the XML constructor sets it to an empty string when the attribute
        /// is absent.
        /// </summary>
        private void Initialize()
        {
            DisplayName = string.Empty;
            ForeColor = string.Empty;
            BackColor = string.Empty;
            Visible = true;
            ColumnWidth = 0;
            WrapText = false;
            Bold = false;
            Italic = false;
            FontSizeDelta = 0;
            HasFontCustomizations = false;
            HorizontalScrolling = HorizontalScrollings.Default;
            HorizontalAlignment = HorizontalAlignments.Left;
            VerticalAlignment = VerticalAlignments.Top;
        }
        #endregion
    }
}
