namespace Seagull.Web.BarTender
{
    /// <summary>How users sign in to the Print Portal (None is NoAuthentication).</summary>
    public enum AuthenticationType
    {
        Unknown = -1,
        None = 0,
        NoAuthentication = 0,
        AuthenticationOverHTTP = 1,
        AuthenticationOverHTTPS = 2
    }

    /// <summary>Which print messages the user sees (ErrorsOnly is Errors).</summary>
    public enum PrintMessagesType
    {
        ErrorsOnly = 0,
        Errors = 0,
        ErrorsAndWarnings = 1,
        ErrorsWarningsAndInfo = 2
    }

    /// <summary>The client print modules a browser can print through.</summary>
    public enum ClientPrintModuleType
    {
        None,
        JavaApplet,
        AndroidApplication,
        IOSApplication,
        WebPrintSerivce
    }

    /// <summary>Where a print goes: a printer of the server, one of the client print module, a PDF file, or a cloud printer.</summary>
    public enum PrinterSource
    {
        Server,
        Client,
        PDF,
        Zatar
    }

    public enum TaskTypes
    {
        Print,
        PrintPreview
    }

    /// <summary>How the document browser lists its items.</summary>
    public enum ViewMode
    {
        Detail,
        Icons
    }

    /// <summary>dwLogonType values of LogonUser.</summary>
    public enum LogonType
    {
        LOGON32_LOGON_INTERACTIVE = 2,
        LOGON32_LOGON_NETWORK = 3
    }

    /// <summary>dwLogonProvider values of LogonUser.</summary>
    public enum LogonProvider
    {
        LOGON32_PROVIDER_DEFAULT = 0
    }
}
