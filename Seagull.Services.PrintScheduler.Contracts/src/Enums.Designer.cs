using System.ServiceModel;
using System.Runtime.Serialization;

namespace Seagull.Services.PrintScheduler.Contracts
{
    [DataContract]
    public enum InputDataFile
    {
        [EnumMember]
        TextFile = 0, 
        [EnumMember]
        ODBC = 1, 
        [EnumMember]
        SAPIdoc = 2, 
        [EnumMember]
        OLEDB = 3, 
    }
    
    [DataContract]
    public enum LinePrintMethod
    {
        [EnumMember]
        RasterGraphics = 0, 
        [EnumMember]
        DeviceLines = 1, 
        [EnumMember]
        Auto = 2, 
    }
    
    [DataContract]
    public enum MessageSeverity
    {
        [EnumMember]
        Information = 0, 
        [EnumMember]
        Warning = 1, 
        [EnumMember]
        Error = 2, 
    }
    
    [DataContract]
    public enum Orientation
    {
        [EnumMember]
        Portrait = 0, 
        [EnumMember]
        Landscape = 1, 
        [EnumMember]
        Portrait180 = 2, 
        [EnumMember]
        Landscape180 = 3, 
    }
    
    [DataContract]
    public enum OverwriteOptions
    {
        [EnumMember]
        DoNotOverwrite = 1, 
        [EnumMember]
        Overwrite = 2, 
    }
    
    [DataContract]
    public enum PctExportType
    {
        [EnumMember]
        Separate = 0, 
        [EnumMember]
        Combined = 1, 
        [EnumMember]
        Port = 2, 
    }
    
    [DataContract]
    public enum PrintEngineExceptionErrorCode
    {
        [EnumMember]
        WrongEdition = 0, 
        [EnumMember]
        NotStarted = 1, 
        [EnumMember]
        NotAssosciatedWithPrintEngine = 2, 
        [EnumMember]
        FailedStart = 3, 
        [EnumMember]
        AccessDenied = 4, 
        [EnumMember]
        LicenseCannotBeVerified = 5, 
        [EnumMember]
        Unresponsive = 6, 
        [EnumMember]
        PasswordRequired = 7, 
        [EnumMember]
        IncorrectPasswordSpecified = 8, 
        [EnumMember]
        FileNotFound = 9, 
        [EnumMember]
        DecryptionKeyNotFound = 10, 
        [EnumMember]
        NewerDocumentVersion = 11, 
        [EnumMember]
        Unknown = 999, 
    }
    
    [DataContract]
    public enum PrintSchedulerTaskStatus
    {
        [EnumMember]
        Created = 0, 
        [EnumMember]
        Submitted = 1, 
        [EnumMember]
        Started = 2, 
        [EnumMember]
        Success = 3, 
        [EnumMember]
        Failure = 4, 
        [EnumMember]
        Timeout = 5, 
        [EnumMember]
        None = 6, 
        [EnumMember]
        Pending = 7, 
        [EnumMember]
        Failed = 8, 
        [EnumMember]
        Complete = 9, 
        [EnumMember]
        Error = 10, 
        [EnumMember]
        Aborted = 11, 
    }
    
    [DataContract]
    public enum ResolutionMode
    {
        [EnumMember]
        Dimensions = 0, 
        [EnumMember]
        DPI = 1, 
        [EnumMember]
        ImageResolution = 2, 
    }
    
    [DataContract]
    public enum SaveChangesPrintOption
    {
        [EnumMember]
        All = 0, 
        [EnumMember]
        DataSourceValues = 1, 
        [EnumMember]
        SaveAs = 2, 
    }
    
    [DataContract]
    public enum SaveWhenPrintOption
    {
        [EnumMember]
        Always = 0, 
        [EnumMember]
        IfSerialized = 1, 
        [EnumMember]
        IfModified = 2, 
        [EnumMember]
        Never = 3, 
        [EnumMember]
        AfterConfigurationChanged = 4, 
    }
    
    [DataContract]
    public enum Shape
    {
        [EnumMember]
        Square = 1, 
        [EnumMember]
        Rectangle = 2, 
        [EnumMember]
        Round = 3, 
        [EnumMember]
        Ellipse = 4, 
    }
    
    [DataContract]
    public enum StartingCorners
    {
        [EnumMember]
        TopLeft = 0, 
        [EnumMember]
        TopRight = 1, 
        [EnumMember]
        BottomLeft = 2, 
        [EnumMember]
        BottomRight = 3, 
    }
    
    [DataContract]
    public enum StartingPositionDirections
    {
        [EnumMember]
        Horizontal = 0, 
        [EnumMember]
        Vertical = 1, 
    }
    
    [DataContract]
    public enum SubstringType
    {
        [EnumMember]
        ScreenData = 0, 
        [EnumMember]
        Date = 1, 
        [EnumMember]
        Time = 2, 
        [EnumMember]
        VBScript = 3, 
        [EnumMember]
        Database = 4, 
        [EnumMember]
        DiskWizard = 5, 
        [EnumMember]
        TemplateField = 6, 
        [EnumMember]
        LabelObject = 7, 
    }
    
    [DataContract]
    public enum TextPrintMethod
    {
        [EnumMember]
        RasterGraphics = 0, 
        [EnumMember]
        PlainText = 1, 
    }
    
    [DataContract]
    public enum Units
    {
        [EnumMember]
        Current = 0, 
        [EnumMember]
        Inches = 1, 
        [EnumMember]
        Centimeters = 2, 
        [EnumMember]
        Millimeters = 3, 
    }
}
