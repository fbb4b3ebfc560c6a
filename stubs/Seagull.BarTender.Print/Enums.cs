// Stand-in for the label engine SDK's enumerations (Seagull.BarTender.Print, .Print.Database, .Print.Attributes):
// the members its callers name.
namespace Seagull.BarTender.Print
{
    public enum MessageSeverity { Information = 0, Warning = 1, Error = 2 }

    public enum PrintEngineExceptionErrorCode
    {
        FileNotFound = 9
    }

    public enum XMLSourceType { Direct, ScriptFile, String = Direct, Filename = ScriptFile }

    public enum MessageSource { Engine, UserCode }

    public enum ImageType { BMP, GIF, JPEG, PNG, TIFF }

    public enum ColorDepth { Colors24Bit = 24 }

    public enum ImageResolution { Printer, Screen }

    public enum OverwriteOptions { DoNotOverwrite = 1, Overwrite = 2 }

    public enum BoxPrintMethod { }

    public enum EllipsePrintMethod { }

    public enum LinePrintMethod { }

    public enum TextPrintMethod { }

    public enum Shape { Square = 1, Rectangle = 2, Round = 3, Ellipse = 4 }

    public enum Units { Current = 0, Inches = 1, Centimeters = 2, Millimeters = 3 }

    public enum Orientation { Portrait = 0, Landscape = 1, Portrait180 = 2, Landscape180 = 3 }

    public enum StartingCorners { TopLeft = 0, TopRight = 1, BottomLeft = 2, BottomRight = 3 }

    public enum StartingPositionDirections { Horizontal = 0, Vertical = 1 }

    public enum SubstringType { ScreenData = 0, Date = 1, Time = 2, VBScript = 3, Database = 4, DiskWizard = 5, TemplateField = 6, LabelObject = 7 }

    public enum PctExportType { }
}

namespace Seagull.BarTender.Print.Database
{
    public enum InputDataFile { }

    public enum DatabaseDelimitation { }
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
