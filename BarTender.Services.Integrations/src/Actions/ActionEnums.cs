namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.Xml.Serialization;
    using Seagull.Framework.Extensions;

    /// <summary>
    ///     Field delimitation types.
    /// </summary>
    [Serializable]
    public enum DelimitationType
    {
        /// <summary>
        ///     Mixed quote and comma.
        /// </summary>
        [UserString("btDelimMixedQuoteAndComma")]
        [XmlEnum]
        MixedQuoteAndComma = 0,

        /// <summary>
        ///     Quote and comma.
        /// </summary>
        [UserString("btDelimQuoteAndComma")]
        [XmlEnum]
        QuoteAndComma = 1,

        /// <summary>
        ///     Comma.
        /// </summary>
        [UserString("btDelimComma")]
        [XmlEnum]
        Comma = 2,

        /// <summary>
        ///     Tab.
        /// </summary>
        [UserString("btDelimTab")]
        [XmlEnum]
        Tab = 3,

        /// <summary>
        ///     Custom delimiter.
        /// </summary>
        [UserString("btDelimCustom")]
        [XmlEnum]
        Custom = 4,
    }

    /// <summary>
    ///     Languages of a .NET script.
    /// </summary>
    [Serializable]
    public enum DotNetScriptType
    {
        /// <summary>
        ///     Visual Basic.
        /// </summary>
        [XmlEnum]
        VB = 0,

        /// <summary>
        ///     C#.
        /// </summary>
        [XmlEnum]
        CSharp = 1,
    }

    /// <summary>
    ///     How a file is saved when it already exists.
    /// </summary>
    [Serializable]
    public enum FileActionSaveMethod
    {
        /// <summary>
        ///     A serialized suffix is added.
        /// </summary>
        [XmlEnum]
        SerializedSuffix = 0,

        /// <summary>
        ///     The data is appended.
        /// </summary>
        [XmlEnum]
        Append = 1,

        /// <summary>
        ///     The file is overwritten.
        /// </summary>
        [XmlEnum]
        Overwrite = 2,
    }

    /// <summary>
    ///     HTTP authentication modes.
    /// </summary>
    [Serializable]
    public enum HttpAuthentication
    {
        /// <summary>
        ///     Anonymous.
        /// </summary>
        [XmlEnum]
        Anonymous = 0,

        /// <summary>
        ///     The current user.
        /// </summary>
        [XmlEnum]
        CurrentUser = 1,

        /// <summary>
        ///     A specified user.
        /// </summary>
        [XmlEnum]
        SpecifiedUser = 2,
    }

    /// <summary>
    ///     HTTP content types.
    /// </summary>
    [Serializable]
    public enum HttpContentType
    {
        /// <summary>
        ///     application/octet-stream.
        /// </summary>
        [XmlEnum]
        [UserString("application/octet-stream")]
        OctetStream = 0,

        /// <summary>
        ///     application/soap+xml.
        /// </summary>
        [UserString("application/soap+xml")]
        [XmlEnum]
        SoapXml = 1,

        /// <summary>
        ///     application/x-www-form-urlencoded.
        /// </summary>
        [XmlEnum]
        [UserString("application/x-www-form-urlencoded")]
        W3FormUrlencoded = 2,

        /// <summary>
        ///     text/plain.
        /// </summary>
        [UserString("text/plain")]
        [XmlEnum]
        TextPlain = 3,

        /// <summary>
        ///     text/xml.
        /// </summary>
        [UserString("text/xml")]
        [XmlEnum]
        TextXml = 4,

        /// <summary>
        ///     application/json.
        /// </summary>
        [UserString("application/json")]
        [XmlEnum]
        Json = 5,
    }

    /// <summary>
    ///     Mail content types.
    /// </summary>
    [Serializable]
    public enum MailContentType
    {
        /// <summary>
        ///     application/octet-stream.
        /// </summary>
        [UserString("application/octet-stream")]
        [XmlEnum]
        ApplicationOctet = 0,

        /// <summary>
        ///     application/pdf.
        /// </summary>
        [XmlEnum]
        [UserString("application/pdf")]
        ApplicationPdf = 1,

        /// <summary>
        ///     application/rtf.
        /// </summary>
        [XmlEnum]
        [UserString("application/rtf")]
        ApplicationRtf = 2,

        /// <summary>
        ///     application/soap+xml.
        /// </summary>
        [UserString("application/soap+xml")]
        [XmlEnum]
        ApplicationSoap = 3,

        /// <summary>
        ///     application/zip.
        /// </summary>
        [UserString("application/zip")]
        [XmlEnum]
        ApplicationZip = 4,

        /// <summary>
        ///     text/html.
        /// </summary>
        [UserString("text/html")]
        [XmlEnum]
        TextHtml = 5,

        /// <summary>
        ///     text/plain.
        /// </summary>
        [UserString("text/plain")]
        [XmlEnum]
        TextPlain = 6,

        /// <summary>
        ///     text/richtext.
        /// </summary>
        [XmlEnum]
        [UserString("text/richtext")]
        TextRichText = 7,

        /// <summary>
        ///     text/xml.
        /// </summary>
        [UserString("text/xml")]
        [XmlEnum]
        TextXml = 8,

        /// <summary>
        ///     image/gif.
        /// </summary>
        [XmlEnum]
        [UserString("image/gif")]
        ImageGif = 9,

        /// <summary>
        ///     image/jpeg.
        /// </summary>
        [UserString("image/jpeg")]
        [XmlEnum]
        ImageJpeg = 10,

        /// <summary>
        ///     image/tiff.
        /// </summary>
        [XmlEnum]
        [UserString("image/tiff")]
        ImageTiff = 11,
    }

    /// <summary>
    ///     Mail delivery notification options.
    /// </summary>
    [Serializable]
    public enum MailDeliveryNotificationOptions
    {
        /// <summary>
        ///     No notification.
        /// </summary>
        [XmlEnum]
        None = 0,

        /// <summary>
        ///     Notify on success.
        /// </summary>
        [XmlEnum]
        Success = 1,

        /// <summary>
        ///     Notify on failure.
        /// </summary>
        [XmlEnum]
        Failure = 2,

        /// <summary>
        ///     Notify on delay.
        /// </summary>
        [XmlEnum]
        Delay = 4,

        /// <summary>
        ///     Never notify.
        /// </summary>
        [XmlEnum]
        Never = 134217728,
    }
}
