namespace BarTender.Services.Integrations
{
    using BarTender.Services.Integrations.Integrations;

    /// <summary>
    ///     Options for scanning a folder for files.
    /// </summary>
    public interface IFileFolderOptions
    {
        /// <summary>
        ///     The folder to scan.
        /// </summary>
        FolderTarget ScanFolder { get; set; }

        /// <summary>
        ///     Indicates whether sub folders are included.
        /// </summary>
        bool IncludeSubFolders { get; set; }

        /// <summary>
        ///     The detection method.
        /// </summary>
        DetectionMethod DetectionMethod { get; set; }

        /// <summary>
        ///     Indicates whether the immediate detection method can be used.
        /// </summary>
        bool CanUseImmediateDetectionMethod { get; }

        /// <summary>
        ///     The polling interval.
        /// </summary>
        int PollingInterval { get; set; }

        /// <summary>
        ///     The file filter.
        /// </summary>
        string Filter { get; set; }

        /// <summary>
        ///     The type of the filter.
        /// </summary>
        FilterType FilterType { get; set; }

        /// <summary>
        ///     The maximum size of a detected file.
        /// </summary>
        int DetectedFileMaximumSize { get; set; }

        /// <summary>
        ///     The minimum size of a detected file.
        /// </summary>
        int DetectedFileMinimumSize { get; set; }

        /// <summary>
        ///     The age of a detected file.
        /// </summary>
        int DetectedFileAge { get; set; }
    }
}
