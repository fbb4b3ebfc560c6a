// Stand-in for the label engine SDK's enumerations (Seagull.BarTender.Print, .Print.Database, .Print.Attributes):
// the members its callers name.
namespace Seagull.BarTender.Print
{
    public enum MessageSeverity { Information = 0, Warning = 1, Error = 2 }

    public enum PrintEngineExceptionErrorCode
    {
        WrongEdition = 0, NotStarted = 1, NotAssosciatedWithPrintEngine = 2, FailedStart = 3, AccessDenied = 4,
        LicenseCannotBeVerified = 5, Unresponsive = 6, PasswordRequired = 7, IncorrectPasswordSpecified = 8,
        FileNotFound = 9, DecryptionKeyNotFound = 10, NewerDocumentVersion = 11, Unknown = 999
    }

    public enum XMLSourceType { Direct, ScriptFile, String = Direct, Filename = ScriptFile }

    public enum MessageSource { Engine, UserCode }

    public enum ImageType { BMP, GIF, JPEG, PNG, TIFF }

    public enum ColorDepth { Mono = 1, Colors16 = 4, Colors256 = 8, Colors24Bit = 24 }

    public enum ImageResolution { Printer, Screen }

    public enum OverwriteOptions { DoNotOverwrite = 1, Overwrite = 2 }

    public enum BoxPrintMethod { RasterGraphics = 0, DeviceBoxes = 1, Auto = 2 }

    public enum EllipsePrintMethod { RasterGraphics = 0, DeviceEllipses = 1, Auto = 2 }

    public enum LinePrintMethod { RasterGraphics = 0, DeviceLines = 1, Auto = 2 }

    public enum TextPrintMethod { RasterGraphics = 0, PlainText = 1 }

    public enum Shape { Square = 1, Rectangle = 2, Round = 3, Ellipse = 4 }

    public enum Units { Current = 0, Inches = 1, Centimeters = 2, Millimeters = 3 }

    public enum Orientation { Portrait = 0, Landscape = 1, Portrait180 = 2, Landscape180 = 3 }

    public enum StartingCorners { TopLeft = 0, TopRight = 1, BottomLeft = 2, BottomRight = 3 }

    public enum StartingPositionDirections { Horizontal = 0, Vertical = 1 }

    public enum SubstringType { ScreenData = 0, Date = 1, Time = 2, VBScript = 3, Database = 4, DiskWizard = 5, TemplateField = 6, LabelObject = 7 }

    public enum PctExportType { Separate = 0, Combined = 1, Port = 2 }
}

namespace Seagull.BarTender.Print.Database
{
    public enum InputDataFile { TextFile = 0, ODBC = 1, SAPIdoc = 2, OLEDB = 3 }

    public enum DatabaseDelimitation { CommaDelimited = 0, TabDelimited = 1, QuoteAndCommaDelimited = 2, FixedWidth = 3, Custom = 4 }
}

namespace Seagull.BarTender.Print.Attributes
{
    using System;

    /// <summary>How a document property is read or set by its dotted path.</summary>
    public enum PropertyType { Primitive, Enum, Collection, Class }

    /// <summary>Marks a property of a document that can be queried or set by its dotted path.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DocumentFormatPropertyAttribute : Attribute
    {
        public DocumentFormatPropertyAttribute(PropertyType type)
        {
            Type = type;
        }

        public PropertyType Type { get; private set; }
    }
}
