/*
 * Record-set path options and comparison outcomes.
 */
using System;

namespace TorraTia.Interfaces
{
    /// <summary>
    /// Because this is a flags enum, values combine bitwise; for example, Quote | Escape is 0x03.
    /// </summary>
    [Flags]
    public enum PathOptions
    {
        None = 0x00,
        Quote = 0x01, 
        Escape = 0x02,
        AliasParent = 0x04, 
        AliasChild = 0x08
    }

    public enum RecordSetComparison
    {
        BadParameter,
        NoConnection,
        NoOriginalConnection,
        NoNewConnection,
        DatabaseTypeMismatch,
        DatabaseFormatMismatch,
        NearMatch,
        SchemaMismatch,
        Unknown
    }
}
