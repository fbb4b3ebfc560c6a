/*
 * Holds six media-handling flags for a printer, each false by default;
 * PrinterSupportsMediaHandlingAction copies them in field order from a six-entry list.
 */
namespace Seagull.Framework.Utility
{
    public class MediaHandlingActionPrinterSupports
    {
        public bool m_bPrnSupportsCut = false;
        public bool m_bPrnSupportsPartialCut = false;
        public bool m_bPrnSupportsPause = false;
        public bool m_bPrnSupportsCutAndPause = false;
        public bool m_bPrnSupportsPartialCutAndPause = false;
        public bool m_bPrnSupportsLabelTakenSensor = false;
    }
}
