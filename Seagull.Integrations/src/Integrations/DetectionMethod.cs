using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The FileSystemTriggerIntegration enum sets the detection method for detecting when files arrive
    /// in the directory.
    /// </summary>
    [Serializable]
    public enum DetectionMethod
    {
        /// <summary>Immediately triggers a file arrival when the file is created by the operating system.</summary>
        ///
        /// <remarks>This option is less reliable than polling for detecting files arriving in the directory.
        /// This option should be used only in situations where arriving files are detected quickly.</remarks>
        [XmlEnum]
        Immediate,

        /// <summary>Periodically polls the directory to detect arriving files.</summary>
        ///
        /// <remarks>This option is more reliable than the immediate option. If files arrive quickly, however,
        /// this option can cause multiple files to be printed unintentionally. For example, if the polling
        /// interval was one second and a file was detected 0.1 seconds after it arrived, then another file
        /// would arrive 0.8 seconds later. The second file would be printed after the polling interval of
        /// one second expired, but then a third file would arrive 0.7 seconds later.</remarks>
        ///
        [XmlEnum]
        Polling,

        /// <summary>The name callers use for Immediate.</summary>
        [XmlIgnore]
        FileSystemWatcher = Immediate
    }
}
