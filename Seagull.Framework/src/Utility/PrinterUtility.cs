#region Usings

// system
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

// Seagull FW
using Seagull.Framework.Interop;
using InteropPrinterUtility = Seagull.Framework.Interop.PrinterUtility;

#endregion

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Provides functions that allows to retrieve some information on 
    /// printers installed on the current workstation.
    /// </summary>
    public static class PrinterUtility
    {
        /// <summary>
        /// Gets a list of resolutions (dpi) supported by a printer.
        /// </summary>
        /// <param name="printerName">Target printer.</param>
        /// <param name="resolutions">collection of default resolutions.</param>
        /// <returns>
        /// A list of resolutions:
        ///  If valid name is specified, the list will have one elements created from driver data, else the 
        ///  list will contains all the default resolutions assigned to collection parameters.
        /// </returns>
        public static System.Collections.Generic.List<System.Drawing.Point> GetResolutionsFromDC(string printerName, System.Drawing.Printing.PrinterSettings.PrinterResolutionCollection resolutions)
        {
            return InteropPrinterUtility.GetResolutionsFromDC(printerName, resolutions);
        }

        /// <summary>
        /// Indicates whenever the driver installed for that printer is Seagull.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <returns>true if printer uses Seagull driver, otherwise false.</returns>
        public static bool IsSeagullDriver(string printerName)
        {
            // Blank names return false without calling into the interop layer.
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return false;
            }
            return InteropPrinterUtility.IsSeagullDriver(printerName);
        }
        /// <summary>
        /// Indicates whenever the driver installed for that printer is supports static label.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <returns></returns>
        public static PerformancePrinterSupport PrinterSupportsPerformance(string printerName)
        {
            if(string.IsNullOrWhiteSpace(printerName))
            {
                return null;
            }
            List<bool> supports = InteropPrinterUtility.PrinterSupportsPerformance(printerName);
            // The result is null for a blank name, or unless exactly six flags come back. Flag i
            // fills the i-th field in declaration order.
            if (supports != null && supports.Count == 6)
            {
                return new PerformancePrinterSupport()
                {
                    m_prnSupportsStaticGraphic = supports[0],
                    m_prnSupportsStaticLabel = supports[1],
                    m_prnSupportsSerialization = supports[2],
                    m_prnSupportsLabelFormat = supports[3],
                    m_prnSupportsGraphicCache = supports[4],
                    m_prnSupportsFormatCache = supports[5]
                };
            }
            return null;
        }
        /// <summary>
        /// Indicates whenever the driver installed for that printer is supports media handling
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <returns></returns>
        public static MediaHandlingActionPrinterSupports PrinterSupportsMediaHandlingAction(string printerName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return null;
            }
            List<bool> mediaSupports = InteropPrinterUtility.PrinterSupportsMediaHandlingAction(printerName);
            // Same six-flag rule as PrinterSupportsPerformance: any other count yields null.
            if (mediaSupports != null && mediaSupports.Count == 6)
            {
                return new MediaHandlingActionPrinterSupports()
                {
                    m_bPrnSupportsCut = mediaSupports[0],
                    m_bPrnSupportsPartialCut = mediaSupports[1],
                    m_bPrnSupportsPause = mediaSupports[2],
                    m_bPrnSupportsCutAndPause = mediaSupports[3],
                    m_bPrnSupportsPartialCutAndPause = mediaSupports[4],
                    m_bPrnSupportsLabelTakenSensor = mediaSupports[5]
                };
            }
            return null;
        }
        /// <summary>
        /// GetPrintTechnology function retrieves printer technology.
        /// </summary>
        /// <param name="printerName">Name of the printer.</param>
        /// <returns></returns>
        public static UTPrintTechnology GetPrintTechnology(string printerName)
        {
            // The interop result is cast to UTPrintTechnology as it is, so both enumerations must
            // keep matching numeric values.
            return (UTPrintTechnology)InteropPrinterUtility.GetPrintTechnology(printerName);
        }

        /// <summary>
        /// Get the default printer name
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultPrinterName()
        {
            PrinterSettings defPrnSettings = new PrinterSettings();
            foreach (string prnName in PrinterSettings.InstalledPrinters)
            {
                // One PrinterSettings is reused. Setting PrinterName switches it to that printer
                // before IsDefaultPrinter is read.
                defPrnSettings.PrinterName = prnName;
                if (defPrnSettings.IsDefaultPrinter)
                    return prnName;
            }
            // Returns an empty string, not null, when no installed printer is the default or none
            // is installed.
            return string.Empty;
        }

        /// <summary>
        /// Get printer port of the printer specified by name
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <returns>printer port</returns>
        public static string GetPrinterPort(string printerName)
        {
            // Null or empty names give an empty string without querying WMI.
            if (string.IsNullOrEmpty(printerName))
                return string.Empty;

            return GetPropertyFromWin32Printer("PortName", printerName);
        }

        /// <summary>
        /// Get printer model of the printer specified by name
        /// </summary>
        /// <param name="printerName">printer name</param>
        /// <returns>prnter model</returns>
        public static string GetPrinterModel(string printerName)
        {
            if (string.IsNullOrEmpty(printerName))
                return string.Empty;

            return GetPropertyFromWin32Printer("DriverName", printerName);
        }

        private static string GetPropertyFromWin32Printer(string propertyName, string printerName)
        {
            // Escapes for a WQL string literal. Backslashes are doubled first so the backslashes
            // added before quotes are not doubled again. '[' is bracketed before '%' and '_' so
            // the brackets added for those LIKE wildcards are not escaped twice. Example:
            // \\srv\Label_1 becomes \\\\srv\\Label[_]1.
            string escapedName = printerName.Replace("\\", "\\\\").Replace("'", "\\'").Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
            // The leading % makes this match any printer whose name ends with the given name, not
            // only an exact match.
            string strFormat = string.Format("SELECT {0} from Win32_Printer WHERE Name LIKE '%{1}'", propertyName, escapedName);

            ManagementObjectSearcher objSearcher = new ManagementObjectSearcher(strFormat);
            ManagementObjectCollection objCollection = objSearcher.Get();
            // Only the first matching printer is read, and an empty string means none matched. A
            // property with no value comes back as null through the string cast.
            foreach (ManagementObject mo in objCollection)
            {
                return (string)mo.GetPropertyValue(propertyName);
            }

            return string.Empty;
        }

        /// <summary>
        /// The GUID that identifies this computer: Windows' MachineGuid, or where there is none, a
        /// GUID made from the computer name, so that every process on the computer gets the same one.
        /// </summary>
        public static string GetLocalComputerGuid()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                string machineGuid = key == null ? null : key.GetValue("MachineGuid") as string;
                if (!string.IsNullOrEmpty(machineGuid))
                    return machineGuid;
            }
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()))).ToString();
            }
        }

        /// <summary>
        /// True for this computer's name (also as \\name or name.domain), "localhost", "." and
        /// this computer's addresses.
        /// </summary>
        public static bool IsComputerLocal(string computerName)
        {
            if (string.IsNullOrEmpty(computerName))
                return false;

            string name = computerName.TrimStart('\\');
            IPAddress address;
            if (IPAddress.TryParse(name, out address))
                return IPAddress.IsLoopback(address) || Array.IndexOf(Dns.GetHostAddresses(Dns.GetHostName()), address) >= 0;
            name = name.Split('.')[0];
            return name.Length == 0 || name.EqualInvariantCultureIgnoreCase("localhost") || name.EqualInvariantCultureIgnoreCase(Environment.MachineName);
        }

        /// <summary>
        /// True for a printer of this computer; a connection to a shared printer is named
        /// \\server\printer.
        /// </summary>
        public static bool IsPrinterLocal(string printerName)
        {
            return !string.IsNullOrEmpty(printerName) && !printerName.StartsWith(@"\\");
        }

        /// <summary>
        /// Opens the print server properties of the computer.
        /// </summary>
        public static void ServerProperties(string computerName)
        {
            RunPrintUI("/s /t1", computerName);
        }

        /// <summary>
        /// Opens the printers folder of the computer.
        /// </summary>
        public static void PrintersFolder(string computerName)
        {
            Process.Start("explorer.exe", string.Format(@"\\{0}\Printers", computerName.TrimStart('\\')));
        }

        /// <summary>
        /// Starts the Add Printer wizard for the computer.
        /// </summary>
        public static void AddPrinterWizard(string computerName)
        {
            RunPrintUI("/il", computerName);
        }

        /// <summary>
        /// Starts the Add Printer Driver wizard for the computer.
        /// </summary>
        public static void AddDriverWizard(string computerName)
        {
            RunPrintUI("/id", computerName);
        }

        private static void RunPrintUI(string command, string computerName)
        {
            Process.Start("rundll32.exe", string.Format(@"printui.dll,PrintUIEntry {0} /c\\{1}", command, computerName.TrimStart('\\')));
        }
    }
}
