/*
 * Looks up the default printer's name, model and port through a printer utility. Any failure is
 * rewrapped in an exception whose message is a resource text filled with the flattened inner
 * message, and the original exception is kept as the inner exception.
 */
namespace Seagull.Integrations
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using Seagull.Data;
    using Seagull.Data.Core;
    using Seagull.Framework;
    using Seagull.Framework.Extensions;
    using Seagull.Framework.Logging;
    using Seagull.Framework.Native;
    using Seagull.Framework.Serialization;
    using Seagull.Framework.Utility;
    using Seagull.Integrations.Properties;

    public static class PrinterHelper
    {
        public static string GetDefaultPrinterName()
        {
            try
            {
                return PrinterUtility.GetDefaultPrinterName();
            }
            catch (Exception ex)
            {
                var msg = String.Format(Resources.Msg_GetDefaultPrinterNameFailed, ex.FlattenMessage());
                throw new Exception(msg, ex);
            }
        }

        public static string GetDefaultPrinterModel()
        {
            try
            {
                return PrinterUtility.GetPrinterModel(PrinterUtility.GetDefaultPrinterName());
            }
            catch (Exception ex)
            {
                // The error path asks for the default printer name again to put it in the message.
                // If that lookup also fails, its exception replaces the wrapped one.
                var msg = String.Format(
                    Resources.Msg_GetDefaultPrinterModelFailed,
                    PrinterUtility.GetDefaultPrinterName(),
                    ex.FlattenMessage());
                throw new Exception(msg , ex);
            }
        }

        public static string GetDefaultPrinterPort()
        {
            try
            {
                return PrinterUtility.GetPrinterPort(PrinterUtility.GetDefaultPrinterName());
            }
            catch (Exception ex)
            {
                var msg = String.Format(
                    Resources.Msg_GetDefaultPrinterPortFailed,
                    PrinterUtility.GetDefaultPrinterName(),
                    ex.FlattenMessage());
                throw new Exception(msg, ex);
            }
        }

        private static Log _log = new Log();
    }
}
