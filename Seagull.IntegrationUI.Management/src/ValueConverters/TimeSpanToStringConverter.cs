/*
 * Formats a bound TimeSpan as a readable duration in the single largest unit that fits, from
 * milliseconds up to years, using localized format strings from the resources. The unit is chosen
 * from the span's component fields, but the number shown is the fractional total in that unit. For
 * example, 90 seconds has Minutes = 1, so the minutes branch runs and shows TotalMinutes = 1.5
 * with the plural format. A converter parameter containing "showJustStarted" replaces every
 * non-zero result under one minute with a fixed just-started text. Conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Seagull.Framework.Logging;
using Seagull.IntegrationUI.Management.Properties;

namespace Seagull.IntegrationUI.Management.ValueConverters
{
    [ValueConversion(typeof (TimeSpan), typeof (string))]
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool showJustStarted = false;
            // The flag is matched as a case-insensitive substring, so any parameter text
            // containing it turns it on; a non-string parameter becomes null through the as-cast
            // and is ignored.
            if (parameter != null)
            {
                var converterParameter = parameter as string;

                if (!String.IsNullOrWhiteSpace(converterParameter))
                {
                    if (converterParameter.ToLowerInvariant().Contains("showjuststarted"))
                    {
                        showJustStarted = true;
                    }
                }
            }

            // The bound value must be a boxed TimeSpan for this unboxing cast.
            var ts = (TimeSpan) value;
            var returnValue = String.Empty;
            // A zero span shows nothing, even when showJustStarted is set.
            if (ts.TotalMilliseconds == 0)
            {
                return string.Empty;
            }
            if (ts.Days == 0)
            {
                if (ts.Hours == 0)
                {
                    if (ts.Minutes == 0)
                    {
                        // With the flag set, any span under one minute shows the just-started text
                        // instead of seconds or milliseconds.
                        if ((showJustStarted == true))
                        {
                            returnValue = Resources.RunTimeJustStarted;
                        }
                        else
                        {
                            if (ts.Seconds == 0)
                            {
                                // The singular or plural resource is chosen by rounding the total
                                // to one decimal and comparing it with 1. For example, 1.04 ms
                                // rounds to 1.0 and uses the singular, while 1.06 ms rounds to 1.1
                                // and uses the plural; each later unit follows the same rule.
                                if (Math.Round(ts.TotalMilliseconds, 1) == 1)
                                {
                                    returnValue = string.Format(culture, Resources.Millisecond,
                                                                ts.TotalMilliseconds);
                                }
                                else
                                {
                                    returnValue = string.Format(culture, Resources.Milliseconds, ts.TotalMilliseconds);
                                }
                            }
                            else
                            {
                                if (Math.Round(ts.TotalSeconds, 1) == 1)
                                {
                                    returnValue = string.Format(culture, Resources.Second, ts.TotalSeconds);
                                }
                                else
                                {
                                    returnValue = string.Format(culture, Resources.Seconds, ts.TotalSeconds);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Math.Round(ts.TotalMinutes, 1) == 1)
                        {
                            returnValue = string.Format(culture, Resources.Minute, ts.TotalMinutes);
                        }
                        else
                        {
                            returnValue = string.Format(culture, Resources.Minutes, ts.TotalMinutes);
                        }
                    }
                }
                else
                {
                    if (Math.Round(ts.TotalHours, 1) == 1)
                    {
                        returnValue = string.Format(culture, Resources.Hour, ts.TotalHours);
                    }
                    else
                    {
                        returnValue = string.Format(culture, Resources.Hours, ts.TotalHours);
                    }
                }
            }
            else
            {
                // More than 365 days switches to years computed as TotalDays/365; for example, 400
                // days gives about 1.096, which rounds to 1.1 and uses the plural years format.
                if (ts.Days > 365)
                {
                    if (Math.Round(ts.TotalDays/365, 1) == 1)
                    {
                        returnValue = string.Format(culture, Resources.Year, ts.TotalDays/365);
                    }
                    else
                    {
                        returnValue = string.Format(culture, Resources.Years, ts.TotalDays/365);
                    }
                }
                else
                {
                    // From 31 days up to and including 365, the value is shown in 30-day months;
                    // for example, 45 days shows 1.5 months and 365 days about 12.2 months. Under
                    // 31 days it stays in days.
                    if (ts.Days < 31)
                    {
                        if (Math.Round(ts.TotalDays, 1) == 1)
                        {
                            returnValue = string.Format(culture, Resources.Day, ts.TotalDays);
                        }
                        else
                        {
                            returnValue = string.Format(culture, Resources.Days, ts.TotalDays);
                        }
                    }
                    else
                    {
                        if (Math.Round(ts.TotalDays/30, 1) == 1)
                        {
                            returnValue = string.Format(culture, Resources.Month, ts.TotalDays/30);
                        }
                        else
                        {
                            returnValue = string.Format(culture, Resources.Months, ts.TotalDays/30);
                        }
                    }
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A display string cannot be turned back into a time span.
            throw new NotSupportedException();
        }
    }
}
