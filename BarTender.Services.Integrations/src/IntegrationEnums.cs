namespace BarTender.Services.Integrations
{
    using System;
    using System.Xml.Serialization;
    using Seagull.Framework.Extensions;

    /// <summary>
    ///     Languages that can be used for action conditions.
    /// </summary>
    public enum ActionConditionLanguage
    {
        /// <summary>
        ///     C#.
        /// </summary>
        CSharp = 0,

        /// <summary>
        ///     Visual Basic.
        /// </summary>
        VB = 1,
    }

    /// <summary>
    ///     The way a group of actions is run.
    /// </summary>
    public enum ActionGroupRunMethod
    {
        /// <summary>
        ///     Actions run one after another.
        /// </summary>
        Sequential = 0,

        /// <summary>
        ///     Actions run at the same time.
        /// </summary>
        Parallel = 1,
    }

    /// <summary>
    ///     Indicates when an action is run.
    /// </summary>
    [Serializable]
    public enum ActionRunType
    {
        /// <summary>
        ///     The action always runs.
        /// </summary>
        [XmlEnum]
        Always = 0,

        /// <summary>
        ///     The action runs depending on a condition expression.
        /// </summary>
        [XmlEnum]
        UseConditionExpression = 1,

        /// <summary>
        ///     The action never runs.
        /// </summary>
        [XmlEnum]
        Never = 2,
    }

    /// <summary>
    ///     Text encodings, given by their code page.
    /// </summary>
    [Serializable]
    public enum ActionTextEncoding
    {
        /// <summary>
        ///     The Windows default encoding.
        /// </summary>
        [XmlEnum]
        WindowsDefault = 0,

        /// <summary>
        ///     Unicode UTF-8.
        /// </summary>
        [XmlEnum]
        UnicodeUTF8 = 65001,

        /// <summary>
        ///     Unicode UTF-16.
        /// </summary>
        [XmlEnum]
        UnicodeUTF16 = 1200,

        /// <summary>
        ///     Unicode UTF-16 big endian.
        /// </summary>
        [XmlEnum]
        UnicodeUTF16BE = 1201,

        /// <summary>
        ///     Arabic ISO 8859-6.
        /// </summary>
        [XmlEnum]
        Arabic_8859_6 = 28596,

        /// <summary>
        ///     Arabic Windows 1256.
        /// </summary>
        [XmlEnum]
        Arabic_1256 = 1256,

        /// <summary>
        ///     Baltic ISO 8859-4.
        /// </summary>
        [XmlEnum]
        Baltic_8859_4 = 28594,

        /// <summary>
        ///     Baltic ISO 8859-13.
        /// </summary>
        [XmlEnum]
        Baltic_8859_13 = 28603,

        /// <summary>
        ///     Baltic Windows 1257.
        /// </summary>
        [XmlEnum]
        Baltic_1257 = 1257,

        /// <summary>
        ///     Central European ISO 8859-2.
        /// </summary>
        [XmlEnum]
        CentralEurope_8859_2 = 28592,

        /// <summary>
        ///     Central European Windows 1250.
        /// </summary>
        [XmlEnum]
        CentralEurope_1250 = 1250,

        /// <summary>
        ///     Chinese Simplified GB2312.
        /// </summary>
        [XmlEnum]
        ChineseSimplified_GB2312 = 936,

        /// <summary>
        ///     Chinese Simplified GB18030.
        /// </summary>
        [XmlEnum]
        ChineseSimplified_GB18030 = 54936,

        /// <summary>
        ///     Chinese Traditional 950.
        /// </summary>
        [XmlEnum]
        ChineseTraditional_Taiwan_950 = 950,

        /// <summary>
        ///     Cyrillic ISO 8859-5.
        /// </summary>
        [XmlEnum]
        Cyrillic_8859_5 = 28595,

        /// <summary>
        ///     Cyrillic Windows 1251.
        /// </summary>
        [XmlEnum]
        Cyrillic_1251 = 1251,

        /// <summary>
        ///     Greek ISO 8859-7.
        /// </summary>
        [XmlEnum]
        Greek_8859_7 = 28597,

        /// <summary>
        ///     Greek Windows 1253.
        /// </summary>
        [XmlEnum]
        Greek_1253 = 1253,

        /// <summary>
        ///     Hebrew ISO 8859-8.
        /// </summary>
        [XmlEnum]
        Hebrew_8859_8 = 28598,

        /// <summary>
        ///     Hebrew Windows 1255.
        /// </summary>
        [XmlEnum]
        Hebrew_1255 = 1255,

        /// <summary>
        ///     Japanese Shift-JIS.
        /// </summary>
        [XmlEnum]
        Japanese_ShiftJIS = 932,

        /// <summary>
        ///     Korean Hangeul 949.
        /// </summary>
        [XmlEnum]
        Korean_Hangeul_949 = 949,

        /// <summary>
        ///     Korean Johab 1361.
        /// </summary>
        [XmlEnum]
        Korean_Johab_1361 = 1361,

        /// <summary>
        ///     Thai 874.
        /// </summary>
        [XmlEnum]
        Thai_874 = 874,

        /// <summary>
        ///     Turkish ISO 8859-9.
        /// </summary>
        [XmlEnum]
        Turkish_8859_9 = 28599,

        /// <summary>
        ///     Turkish Windows 1254.
        /// </summary>
        [XmlEnum]
        Turkish_1254 = 1254,

        /// <summary>
        ///     US / Western European Windows 1252.
        /// </summary>
        [XmlEnum]
        USWesternEurope_1252 = 1252,

        /// <summary>
        ///     US / Western European 850.
        /// </summary>
        [XmlEnum]
        USWesternEurope_850 = 850,

        /// <summary>
        ///     US / Western European ISO 8859-1.
        /// </summary>
        [XmlEnum]
        USWesternEurope_8859_1 = 28591,

        /// <summary>
        ///     US ASCII.
        /// </summary>
        [XmlEnum]
        USWesternEurope_ASCII = 20127,

        /// <summary>
        ///     Vietnamese Windows 1258.
        /// </summary>
        [XmlEnum]
        VietNam_1258 = 1258,

        /// <summary>
        ///     Binary data.
        /// </summary>
        [XmlEnum]
        Binary = -899,
    }

    /// <summary>
    ///     Content types that can be displayed or stored.
    /// </summary>
    [Serializable]
    public enum ContentDataType
    {
        /// <summary>
        ///     No special format.
        /// </summary>
        [UserString("Unstructured")]
        [XmlEnum]
        Unstructured = 0,

        /// <summary>
        ///     Named field values.
        /// </summary>
        [UserString("XMLVariables")]
        [XmlEnum]
        XmlVariables = 1,

        /// <summary>
        ///     JSON name-value pairs.
        /// </summary>
        [UserString("JSONVariables")]
        [XmlEnum]
        JsonVariables = 2,

        /// <summary>
        ///     XML without a schema.
        /// </summary>
        [UserString("XML")]
        [XmlEnum]
        XML = 3,

        /// <summary>
        ///     XML script format.
        /// </summary>
        [UserString("BTXMLScript")]
        [XmlEnum]
        BTXML = 4,

        /// <summary>
        ///     Comma-separated file.
        /// </summary>
        [UserString("TextCSV")]
        [XmlEnum]
        TextCSV = 5,

        /// <summary>
        ///     Tab-delimited file.
        /// </summary>
        [UserString("TextTabDelimited")]
        [XmlEnum]
        TextTabDelimited = 6,

        /// <summary>
        ///     A Print Driver script.
        /// </summary>
        [UserString("PrintCommandScript")]
        [XmlEnum]
        PrintCommandScript = 7,
    }

    /// <summary>
    ///     The way an integration file is deployed.
    /// </summary>
    public enum DeployMethod
    {
        /// <summary>
        ///     Replaces the existing integration file.
        /// </summary>
        Replace = 0,

        /// <summary>
        ///     Updates the existing integration file.
        /// </summary>
        Update = 1,

        /// <summary>
        ///     Deploys as a new integration file.
        /// </summary>
        New = 2,
    }

    /// <summary>
    ///     When a deployment is scheduled.
    /// </summary>
    public enum DeploymentScheduleMethod
    {
        /// <summary>
        ///     Deploy immediately.
        /// </summary>
        Immediately = 0,

        /// <summary>
        ///     Deploy on a specified date.
        /// </summary>
        OnSpecifiedDate = 1,

        /// <summary>
        ///     Deploy on a specified day of the week.
        /// </summary>
        OnSpecifiedDayOfWeek = 2,

        /// <summary>
        ///     Deploy on a specified day of the month.
        /// </summary>
        OnSpecifiedDayOfMonth = 3,

        /// <summary>
        ///     Deploy on a specified week day of the month.
        /// </summary>
        OnSpecifiedWeekDayOfMonth = 4,

        /// <summary>
        ///     Deploy when published in the librarian.
        /// </summary>
        WhenPublishedInLibrarian = 5,
    }

    /// <summary>
    ///     The status of an integration action.
    /// </summary>
    [Serializable]
    [XmlRoot("ActionStatus")]
    public enum IntegrationActionStatus
    {
        /// <summary>
        ///     The action was created.
        /// </summary>
        Created = 0,

        /// <summary>
        ///     The action is waiting for activation.
        /// </summary>
        WaitingForActivation = 1,

        /// <summary>
        ///     The action is waiting to run.
        /// </summary>
        WaitingToRun = 2,

        /// <summary>
        ///     The action is running.
        /// </summary>
        Running = 3,

        /// <summary>
        ///     The action is waiting for its children to complete.
        /// </summary>
        WaitingForChildrenToComplete = 4,

        /// <summary>
        ///     The action ran to completion.
        /// </summary>
        RanToCompletion = 5,

        /// <summary>
        ///     The action was canceled.
        /// </summary>
        Canceled = 6,

        /// <summary>
        ///     The action faulted.
        /// </summary>
        Faulted = 7,
    }

    /// <summary>
    ///     The status of an integration deployment.
    /// </summary>
    public enum IntegrationDeploymentStatus
    {
        /// <summary>
        ///     The deployment is scheduled.
        /// </summary>
        Scheduled = 0,

        /// <summary>
        ///     The deployment failed.
        /// </summary>
        Failed = 1,

        /// <summary>
        ///     The deployment succeeded.
        /// </summary>
        Success = 2,
    }

    /// <summary>
    ///     How an integration is started.
    /// </summary>
    [Serializable]
    public enum IntegrationStartupType
    {
        /// <summary>
        ///     Starts automatically.
        /// </summary>
        [XmlEnum]
        [UserString("Automatic")]
        Automatic = 0,

        /// <summary>
        ///     Starts manually.
        /// </summary>
        [XmlEnum]
        [UserString("Manual")]
        Manual = 1,

        /// <summary>
        ///     Is disabled.
        /// </summary>
        [XmlEnum]
        [UserString("Disabled")]
        Disabled = 2,
    }

    /// <summary>
    ///     Severity levels of print messages.
    /// </summary>
    [Serializable]
    public enum PrintMessageSeverity
    {
        /// <summary>
        ///     Information.
        /// </summary>
        [XmlEnum]
        Information = 0,

        /// <summary>
        ///     Warning.
        /// </summary>
        [XmlEnum]
        Warning = 1,

        /// <summary>
        ///     Error.
        /// </summary>
        [XmlEnum]
        Error = 2,
    }

    /// <summary>
    ///     The outcome of a wait.
    /// </summary>
    [Serializable]
    public enum WaitStatus
    {
        /// <summary>
        ///     No status.
        /// </summary>
        [XmlEnum]
        None = 0,

        /// <summary>
        ///     The wait completed.
        /// </summary>
        [XmlEnum]
        Completed = 1,

        /// <summary>
        ///     The wait was canceled.
        /// </summary>
        [XmlEnum]
        Canceled = 2,

        /// <summary>
        ///     The wait timed out.
        /// </summary>
        [XmlEnum]
        Timedout = 3,

        /// <summary>
        ///     The wait faulted.
        /// </summary>
        [XmlEnum]
        Faulted = 4,
    }
}
