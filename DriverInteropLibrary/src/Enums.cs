/*
 * Defines the numeric codes the library uses for print speed units, access levels, queue
 * attributes, device commands, status and extended-status bits, settings filters, security groups
 * and object kinds, and shell icon choices. Enums marked Flags are bit sets: members are combined
 * with bitwise OR and tested with AND, while the other enums hold one value at a time. No logic
 * lives here, so each member's number is its whole contract, and changing one changes what every
 * caller passes or compares.
 */
namespace DriverInteropLibrary
{
    using Microsoft.VisualC;
    using System;
    using System.Security;

    /// <summary>
    /// No member is 0, so default(PrintSpeedUnits) is not a named unit.
    /// </summary>
    public enum PrintSpeedUnits
    {
        CPS = 2,
        IPM = 4,
        LPM = 3,
        PPM = 1
    }

    public enum PrinterAccessLevel
    {
        Manage = 2,
        None = 0,
        Print = 1
    }

    [Flags]
    public enum PrinterAttributes
    {
        EnableBidirectionalSupport = 0x800,
        Fax = 0x4000,
        HoldMismatchedDocuments = 0x80,
        KeepPrintedJobsInQueue = 0x100,
        ListInDirectoryService = 0x2000,
        Local = 0x40,
        Network = 0x10,
        None = 0,
        PrintAfterLastPageSpooled = 1,
        PrintDirectlyToPrinter = 2,
        PrintSpooledDocumentsFirst = 0x200,
        RawDatatypeOnly = 0x1000,
        Shared = 8
    }

    /// <summary>
    /// Members cover 1 through 28 (0x1c) once each, with 0 unassigned, so an uninitialised value
    /// names no command.
    /// </summary>
    public enum PrinterCommand
    {
        Calibrate = 9,
        CancelAllJobs = 0x1b,
        CancelQueuedJobs = 0x1c,
        ConfigureMemory = 11,
        ConfigurePrinter = 0x11,
        Cut = 3,
        FactoryDefaults = 8,
        Feed = 4,
        FlushCache = 6,
        FormatMemory = 12,
        ManageCache = 5,
        PrintConfiguration = 10,
        PrintFileList = 0x13,
        PrintFontList = 20,
        PrintFormatList = 0x15,
        PrintGraphicsList = 0x16,
        PrintSensorProfile = 0x19,
        PrintSupportedBarCodes = 0x18,
        PrintSupportedFonts = 0x17,
        ReadInformation = 15,
        Reset = 7,
        RFIDOptions = 13,
        SendPrinterCommand = 0x10,
        SetLabelLength = 0x1a,
        StatusMonitoring = 14,
        TestInternal = 0x12,
        TestStandard = 1,
        TestBlank = 2
    }

    [Flags]
    public enum PrinterCommandFlags
    {
        HasUserInterface = 2,
        IsSupported = 1,
        None = 0,
        RequiresBidirectionalPort = 0x20,
        /// <summary>
        /// Example: IsSupported | RequiresManagementRights is 0x11.
        /// </summary>
        RequiresManagementRights = 0x10
    }

    [Flags]
    public enum PrinterExtendedStatusFlags
    {
        BatteryCharging = 8,
        BatteryLow = 4,
        CutterError = 0x400,
        HeadError = 0x200,
        HeadOpen = 0x100,
        LabelPresent = 1,
        PaperLow = 0x80,
        PrinterPaused = 2,
        RibbonError = 0x40,
        RibbonLow = 0x10,
        RibbonOut = 0x20,
        /// <summary>
        /// The two severity bits sit at the top of the 32-bit value, apart from the condition bits
        /// 0x1 to 0x400. SeverityError is 0x80000000 written as int.MinValue, so any value carrying
        /// it is negative.
        /// </summary>
        SeverityError = -2147483648,
        SeverityWarning = 0x40000000
    }

    [Flags]
    public enum PrinterIconType
    {
        Default = 1,
        Fax = 8,
        File = 4,
        Network = 2,
        Normal = 0,
        Shared = 0x10,
        /// <summary>
        /// The user's default printer; Default alone keeps the plain printer icon in GetPrinterIcon.
        /// </summary>
        UserDefault = 0x20,
        /// <summary>
        /// Net equals Network, so ToString on 2 may give either name.
        /// </summary>
        Net = Network,
        NetDefault = Network | Default,
        NetFile = Network | File,
        UserDefaultFile = Default | File,
        /// <summary>
        /// Composites are unions of the base bits. For example, NetDefaultFile is 2 | 1 | 4 = 7.
        /// </summary>
        NetDefaultFile = Network | Default | File,
        UserDefaultFax = Default | Fax,
        NetFax = Network | Fax,
        NetDefaultFax = Network | Default | Fax
    }

    [Flags]
    public enum PrinterSettingsFilter
    {
        /// <summary>
        /// All is -1 with every bit set, so it also covers bits that no member names.
        /// </summary>
        All = -1,
        DownloadedFonts = 0x40,
        FontAliases = 0x10,
        /// <summary>
        /// Fonts is the union of the five font bits: 0x4 + 0x10 + 0x20 + 0x40 + 0x80 = 0xf4.
        /// </summary>
        Fonts = 0xf4,
        FontSubstitutions = 0x20,
        NetworkSettings = 0x400,
        OptionalFonts = 0x80,
        PrinterProperties = 0x100,
        Presets = 2,
        PrintingPreferences = 0x200,
        Stocks = 1,
        UtilityFonts = 4
    }

    /// <summary>
    /// There is no zero member, so a status with no bits set is plain 0 and ToString gives "0".
    /// </summary>
    [Flags]
    public enum PrinterStatusFlags
    {
        Busy = 0x200,
        DoorOpen = 0x400000,
        IOActive = 0x100,
        Initializing = 0x8000,
        ManualFeed = 0x20,
        NotAvailable = 0x1000,
        NoToner = 0x40000,
        Offline = 0x80,
        OutOfMemory = 0x200000,
        OutputBinFull = 0x800,
        PagePunt = 0x80000,
        PaperJam = 8,
        PaperOut = 0x10,
        PaperProblem = 0x40,
        Paused = 1,
        PendingDeletion = 4,
        PowerSave = 0x1000000,
        Printing = 0x400,
        Processing = 0x4000,
        ServerUnknown = 0x800000,
        TonerLow = 0x20000,
        UserIntervention = 0x100000,
        WarmingUp = 0x10000,
        Waiting = 0x2000
    }

    public enum SecurityGroupType
    {
        Administrators = 2,
        AuthenticatedUsers = 1,
        Everyone = 0,
        Guests = 4,
        Users = 3
    }

    public enum SecurityObjectType
    {
        File = 1,
        KernelObject = 6,
        NetworkShare = 5,
        Printer = 3,
        Service = 2,
        RegistryKey = 4,
        /// <summary>
        /// Numbering skips 8 to 10, so the values are not a dense range.
        /// </summary>
        RegistryKeyWOW64 = 12,
        WindowObject = 7,
        WMIObject = 11
    }

    [Flags]
    public enum ShellIconType
    {
        LinkOverlay = 0x8000,
        /// <summary>
        /// Large and Normal are both 0, so HasFlag on either is always true, and large size shows
        /// only as Small being clear. Example: Small | Selected is 0x10001.
        /// </summary>
        Large = 0,
        Normal = 0,
        Selected = 0x10000,
        Shell = 4,
        Small = 1
    }

    /// <summary>
    /// This is not a Flags enum. Each member is one icon id, so variants such as PrinterNetDef are
    /// separate values, not unions of other members.
    /// </summary>
    public enum ShellStockIcon
    {
        OverlayShare = 0x1c,
        Printer = 0x10,
        PrinterFax = 0x34,
        PrinterFaxNet = 0x35,
        PrinterFaxNetDef = 0x77,
        PrinterFaxDef = 0x79,
        PrinterFile = 0x36,
        PrinterFileDef = 0x76,
        PrinterFolder = 0x25,
        PrinterNet = 50,
        PrinterNetDef = 0x75,
        PrinterNew = 0x71,
        PrinterDef = 120
    }
}
