/*
 * Custom formatter for byte counts, used with string.Format. A format string starting with fs
 * divides the value by powers of 1024 into the largest unit it exceeds and appends that unit's
 * suffix; any other format falls back to the value's own formatting. The suffixes come from
 * resources and can be replaced, and LowerOrderLimit forces at least a given unit.
 */
using System;

namespace Seagull.Framework.Utility
{
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private const string FileSizeFormat = "fs";
        private const decimal OneKilobyte = 1024M;
        private const decimal OneMegabyte = OneKilobyte * 1024M;
        private const decimal OneGigabyte = OneMegabyte * 1024M;
        private const decimal OneTerabyte = OneGigabyte * 1024M;
        private const decimal OnePetabyte = OneTerabyte * 1024M;

        public FileSizeFormatProvider()
        {
            ByteSuffix = Properties.Resources.IDS_SF_BYTES_SUFFIX;
            KiloSuffix = Properties.Resources.IDS_SF_KBYTES_SUFFIX;
            MegaSuffix = Properties.Resources.IDS_SF_MBYTES_SUFFIX;
            GigaSuffix = Properties.Resources.IDS_SF_GBYTES_SUFFIX;
            TeraSuffix = Properties.Resources.IDS_SF_TBYTES_SUFFIX;
            PetaSuffix = Properties.Resources.IDS_SF_PBYTES_SUFFIX;
            LowerOrderLimit = FileSizeFormatLimit.NoLimit;
            SpaceInSuffix = true;
        }

        public string ByteSuffix { get; set; }
        public string KiloSuffix { get; set; }
        public string MegaSuffix { get; set; }
        public string GigaSuffix { get; set; }
        public string TeraSuffix { get; set; }
        public string PetaSuffix { get; set; }
        public bool SpaceInSuffix { get; set; }
        public FileSizeFormatLimit LowerOrderLimit { get; set; }

        /// <summary>
        /// Acts only when called with this provider; returning null otherwise leaves formatting to
        /// the caller's default.
        /// </summary>
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (!Equals(formatProvider))
            {
                return null;
            }

            if (format == null || !format.StartsWith(FileSizeFormat))
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            decimal size;
            try
            {
                // Arguments that Convert cannot turn into a decimal fall back to default
                // formatting.
                size = Convert.ToDecimal(arg);
            }
            catch
            {
                return DefaultFormat(format, arg, formatProvider);
            }

            string suffix;
            // Thresholds are strict and checked from the largest unit down. For example, 1536 with
            // fs gives 1.5 and KiloSuffix, but exactly 1024 stays in bytes as 1,024.00. A
            // LowerOrderLimit at or above a unit forces that unit; with Megabyte, 512 bytes
            // becomes 0.00 with MegaSuffix.
            if (size > OnePetabyte || LowerOrderLimit >= FileSizeFormatLimit.Petabyte)
            {
                size /= OnePetabyte;
                suffix = PetaSuffix;
            }
            else if (size > OneTerabyte || LowerOrderLimit >= FileSizeFormatLimit.Terabyte)
            {
                size /= OneTerabyte;
                suffix = TeraSuffix;
            }
            else if (size > OneGigabyte || LowerOrderLimit >= FileSizeFormatLimit.Gigabyte)
            {
                size /= OneGigabyte;
                suffix = GigaSuffix;
            }
            else if (size > OneMegabyte || LowerOrderLimit >= FileSizeFormatLimit.Megabyte)
            {
                size /= OneMegabyte;
                suffix = MegaSuffix;
            }
            else if (size > OneKilobyte || LowerOrderLimit >= FileSizeFormatLimit.Kilobyte)
            {
                size /= OneKilobyte;
                suffix = KiloSuffix;
            }
            else
            {
                suffix = ByteSuffix;
            }

            string space = SpaceInSuffix ? " " : "";
            // The characters after fs become the N precision. fs3 gives three decimals, and plain
            // fs gives two, such as 1.50 followed by a space and KiloSuffix when SpaceInSuffix is
            // true.
            string precision = format.Substring(2);
            if (string.IsNullOrEmpty(precision))
            {
                precision = "2";
            }
            return string.Format("{0:N" + precision + "}" + space + "{1}", size, suffix);
        }

        /// <summary>
        /// string.Format asks for an ICustomFormatter; returning this sends every argument through
        /// Format.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            if (formatType != typeof(ICustomFormatter))
            {
                return null;
            }
            return this;
        }

        /// <summary>
        /// IFormattable values are formatted with the given format and provider; other values use
        /// ToString, and null gives an empty string.
        /// </summary>
        private static string DefaultFormat(string format, object arg, IFormatProvider formatProvider)
        {
            var formattable = arg as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(format, formatProvider);
            }
            return arg != null ? arg.ToString() : string.Empty;
        }
    }
}
