using System.Runtime.Serialization;

namespace Seagull.Services.PrintScheduler.Contracts
{
    // Contract copies of the label engine's enumerations that the service hands on; values as the engine's.

    [DataContract]
    public enum BoxPrintMethod
    {
        [EnumMember] RasterGraphics = 0,
        [EnumMember] DeviceBoxes = 1,
        [EnumMember] Auto = 2,
    }

    [DataContract]
    public enum EllipsePrintMethod
    {
        [EnumMember] RasterGraphics = 0,
        [EnumMember] DeviceEllipses = 1,
        [EnumMember] Auto = 2,
    }

    [DataContract]
    public enum DatabaseDelimitation
    {
        [EnumMember] CommaDelimited = 0,
        [EnumMember] TabDelimited = 1,
        [EnumMember] QuoteAndCommaDelimited = 2,
        [EnumMember] FixedWidth = 3,
        [EnumMember] Custom = 4,
    }

    [DataContract]
    public enum ImageType
    {
        [EnumMember] BMP = 0,
        [EnumMember] GIF = 1,
        [EnumMember] JPEG = 2,
        [EnumMember] PNG = 3,
        [EnumMember] TIFF = 4,
    }

    [DataContract]
    public enum ColorDepth
    {
        [EnumMember] Mono = 1,
        [EnumMember] Colors16 = 4,
        [EnumMember] Colors256 = 8,
        [EnumMember] Colors24Bit = 24,
    }

    [DataContract]
    public enum ImageResolution
    {
        [EnumMember] Printer = 0,
        [EnumMember] Screen = 1,
    }
}

namespace Seagull.Services.PrintScheduler.Contracts.Exceptions
{
    // Declares the namespace that the service's files name (a namespace holds a type to be seen by other assemblies).
    internal static class NamespaceDoc
    {
    }
}
