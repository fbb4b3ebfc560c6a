/*
 * Holds six performance flags for a printer, each false by default; PrinterSupportsPerformance
 * copies them in field order from a six-entry list, or returns null for any other length.
 */
namespace Seagull.Framework.Utility
{
    public class PerformancePrinterSupport
    {
        public bool    m_prnSupportsStaticGraphic   = false;
        public bool    m_prnSupportsStaticLabel     = false;
        public bool    m_prnSupportsSerialization   = false;
        public bool    m_prnSupportsLabelFormat     = false;
        public bool    m_prnSupportsGraphicCache    = false;
        public bool    m_prnSupportsFormatCache     = false;
    }
}
