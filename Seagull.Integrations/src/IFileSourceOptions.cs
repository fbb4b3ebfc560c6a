namespace Seagull.Integrations
{
    /// <summary>
    ///     Options for reading source files.
    /// </summary>
    public interface IFileSourceOptions
    {
        /// <summary>
        ///     Indicates whether multiple scanning is used.
        /// </summary>
        bool MultipleScanning { get; set; }

        /// <summary>
        ///     Indicates whether multiple scanning can be used.
        /// </summary>
        bool CanUseMultipleScanning { get; }

        /// <summary>
        ///     The timeout for locked files.
        /// </summary>
        int LockedFileTimeout { get; set; }
    }
}
