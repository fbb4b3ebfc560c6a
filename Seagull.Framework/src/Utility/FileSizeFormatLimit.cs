namespace Seagull.Framework.Utility
{
    /// <summary>
    /// The smallest unit FileSizeFormatProvider shows a size in; ordered from the smallest.
    /// </summary>
    public enum FileSizeFormatLimit
    {
        NoLimit,
        Kilobyte,
        Megabyte,
        Gigabyte,
        Terabyte,
        Petabyte
    }
}
