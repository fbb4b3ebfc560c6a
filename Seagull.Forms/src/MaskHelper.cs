using Seagull.Data.Formatting;

namespace Seagull.Forms
{
    public static class MaskHelper
    {
        /// <summary>
        /// The numeric input mask (a .NET custom numeric format) for the settings: group separators, the leading zero,
        /// the decimals (required when limited, optional up to the count for Maximum, unlimited otherwise) and the
        /// currency or percent sign.
        /// </summary>
        public static string GetCustomMask(NumericTypeFormatterSettings settings)
        {
            string integer = settings.GroupSeparator ? "#,##" + (settings.LeadingZero ? "0" : "#") : (settings.LeadingZero ? "0" : "#");
            string decimals;
            switch (settings.Precision)
            {
                case NumericPrecisionType.LimitedTo:
                    decimals = new string('0', settings.DecimalPlaces);
                    break;
                case NumericPrecisionType.Maximum:
                    decimals = new string('#', settings.DecimalPlaces);
                    break;
                default:
                    decimals = settings.Type == NumericType.Standard ? new string('#', 28) : new string('0', settings.DecimalPlaces);
                    break;
            }
            string mask = decimals.Length > 0 ? integer + "." + decimals : integer;
            if (settings.Type == NumericType.Currency)
                return "\u00A4" + mask;
            if (settings.Type == NumericType.Percentage)
                return mask + "%";
            return mask;
        }
    }
}
