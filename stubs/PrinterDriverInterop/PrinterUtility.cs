// Stand-in for the native printer-driver interop (Seagull.Framework.Interop.PrinterUtility), which
// queries the maker's own printer driver through a driver DLL that can't be had. It answers as a
// host where no printer uses that driver: no driver data, no driver features.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;

namespace Seagull.Framework.Interop
{
    public static class PrinterUtility
    {
        private const int SupportFlagCount = 6;

        /// <summary>
        /// Without driver data the list holds the default resolutions given (X, Y in dpi).
        /// </summary>
        public static List<Point> GetResolutionsFromDC(string printerName, PrinterSettings.PrinterResolutionCollection resolutions)
        {
            var result = new List<Point>();
            if (resolutions != null)
            {
                foreach (PrinterResolution resolution in resolutions)
                {
                    result.Add(new Point(resolution.X, resolution.Y));
                }
            }
            return result;
        }

        public static bool IsSeagullDriver(string printerName)
        {
            return false;
        }

        public static List<bool> PrinterSupportsPerformance(string printerName)
        {
            return new List<bool>(new bool[SupportFlagCount]);
        }

        public static List<bool> PrinterSupportsMediaHandlingAction(string printerName)
        {
            return new List<bool>(new bool[SupportFlagCount]);
        }

        /// <summary>
        /// 0: technology unknown.
        /// </summary>
        public static int GetPrintTechnology(string printerName)
        {
            return 0;
        }
    }
}
