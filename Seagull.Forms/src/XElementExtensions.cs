using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml.Linq;

namespace Seagull.Forms
{
    /// <summary>
    /// Typed reads of the attributes of the form and settings XML; an absent or unreadable attribute gives the default.
    /// </summary>
    public static class XElementExtensions
    {
        public static string AttributeAsString(this XElement element, XName name, string defaultValue = null)
        {
            XAttribute attribute = element == null ? null : element.Attribute(name);
            return attribute == null ? defaultValue : attribute.Value;
        }

        private static T Parse<T>(XElement element, XName name, T defaultValue, Func<string, T> parse)
        {
            string value = AttributeAsString(element, name, null);
            if (string.IsNullOrEmpty(value))
                return defaultValue;
            try
            {
                return parse(value.Trim());
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        public static bool AttributeAsBool(this XElement element, XName name, bool defaultValue)
        {
            return Parse(element, name, defaultValue, v => v == "1" || (v != "0" && bool.Parse(v)));
        }

        public static int AttributeAsInt(this XElement element, XName name, int defaultValue)
        {
            return Parse(element, name, defaultValue, v => int.Parse(v, NumberStyles.Integer, CultureInfo.InvariantCulture));
        }

        public static decimal AttributeAsDecimal(this XElement element, XName name, decimal defaultValue)
        {
            return Parse(element, name, defaultValue, v => decimal.Parse(v, NumberStyles.Number, CultureInfo.InvariantCulture));
        }

        public static Guid AttributeAsGuid(this XElement element, XName name, Guid defaultValue = default(Guid))
        {
            return Parse(element, name, defaultValue, v => new Guid(v));
        }

        public static DateTime AttributeAsDateTime(this XElement element, XName name, DateTime defaultValue)
        {
            return Parse(element, name, defaultValue, v => DateTime.Parse(v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind));
        }

        /// <summary>A colour by name ("White"), as #RRGGBB / #AARRGGBB, or as an ARGB integer.</summary>
        public static Color AttributeAsColor(this XElement element, XName name, Color defaultValue)
        {
            return Parse(element, name, defaultValue, v =>
            {
                if (v.StartsWith("#"))
                    return v.Length == 9 ? Color.FromArgb(Convert.ToInt32(v.Substring(1), 16)) : ColorTranslator.FromHtml(v);
                int argb;
                if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out argb))
                    return Color.FromArgb(argb);
                Color named = Color.FromName(v);
                if (!named.IsKnownColor)
                    throw new FormatException();
                return named;
            });
        }

        public static ScrollBars AttributeAsScrollBars(this XElement element, XName name, ScrollBars defaultValue)
        {
            return Parse(element, name, defaultValue, v => (ScrollBars)Enum.Parse(typeof(ScrollBars), v, true));
        }

        /// <summary>
        /// A length in screen pixels (96 per inch): a plain number is pixels; the units in, cm, mm, pt and px are converted.
        /// </summary>
        public static int AttributeAsMeasurement(this XElement element, XName name, int defaultValue = 0)
        {
            return Parse(element, name, defaultValue, v =>
            {
                string unit = v.TrimStart('-', '+', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
                double number = double.Parse(v.Substring(0, v.Length - unit.Length), NumberStyles.Float, CultureInfo.InvariantCulture);
                switch (unit.Trim().ToLowerInvariant())
                {
                    case "": case "px": return (int)Math.Round(number);
                    case "in": return (int)Math.Round(number * 96);
                    case "cm": return (int)Math.Round(number * 96 / 2.54);
                    case "mm": return (int)Math.Round(number * 96 / 25.4);
                    case "pt": return (int)Math.Round(number * 96 / 72);
                    default: throw new FormatException();
                }
            });
        }
    }
}
