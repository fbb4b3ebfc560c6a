using System;
using System.Xml.Serialization;

namespace Seagull.BtSystem
{
    /// <summary>
    /// An XML print script (btxmlscript): the request the service hands to the print engine.
    /// </summary>
    [Serializable]
    [XmlRoot("XMLScript")]
    public class Request
    {
        [XmlAttribute]
        public string Version { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute(Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation { get; set; }
        [XmlElement("Command")]
        public RequestCommand[] Commands { get; set; }
    }

    [Serializable]
    public class RequestCommand
    {
        public XmlRequestCommandDataServices DataServices { get; set; }
        [XmlElement("ReturnChecksum")]
        public RequestCommandReturnChecksum[] Checksums { get; set; }
    }

    [Serializable]
    public class XmlRequestCommandDataServices
    {
        public Guid RequestGuid { get; set; }
        public string User { get; set; }
    }

    [Serializable]
    public class RequestCommandReturnChecksum
    {
        public string Name { get; set; }
        public string Printer { get; set; }
        public string Version { get; set; }
        [XmlIgnore]
        public bool VersionSpecified { get; set; }
    }

    /// <summary>The engine's response to a script.</summary>
    [Serializable]
    [XmlRoot("XMLScript")]
    public class XmlResponse
    {
        [XmlElement("Command")]
        public XmlResponseCommand[] Commands { get; set; }

        public static XmlResponse Deserialize(string xml)
        {
            return XmlHelper.Deserialize<XmlResponse>(xml);
        }
    }

    [Serializable]
    public class XmlResponseCommand
    {
        [XmlElement("ReturnChecksum")]
        public XmlResponseChecksum[] Checksums { get; set; }
    }

    [Serializable]
    public class XmlResponseChecksum
    {
        public FormatChecksumType FormatChecksum { get; set; }
    }

    /// <summary>The checksums of a format, as hex text: the whole format, its components and its objects.</summary>
    [Serializable]
    public class FormatChecksumType
    {
        public string All { get; set; }
        public string PageSetup { get; set; }
        public string PCMActions { get; set; }
        public string PCMScript { get; set; }
        public string ObjectPrintMethod { get; set; }
        public string RegionalSettings { get; set; }
        public string BarTenderVersion { get; set; }
        [XmlElement("Object")]
        public FormatChecksumTypeObject[] Items { get; set; }
    }

    [Serializable]
    public class FormatChecksumTypeObject
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Type { get; set; }
        [XmlAttribute]
        public string Checksum { get; set; }
    }

    /// <summary>The summary of a printed format that the format log keeps.</summary>
    [Serializable]
    public class FormatSummaryType
    {
        public Guid FormatGUID { get; set; }
        public string FormatName { get; set; }
        public int FormatRevision { get; set; }
        public string FormatLastModified { get; set; }
        public bool SendFormat { get; set; }
        [XmlIgnore]
        public bool SendFormatSpecified { get; set; }
        public FormatChecksumType FormatChecksum { get; set; }
    }

    /// <summary>A format to print again, from its file or a temporary copy of its stored blob.</summary>
    [Serializable]
    public class FormatForReprintType
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public bool CloseAtEndOfJob { get; set; }
        [XmlIgnore]
        public bool CloseAtEndOfJobSpecified { get; set; }
        [XmlText]
        public string Value { get; set; }
    }

    /// <summary>Whether a format to reprint still exists and how it changed since it was logged.</summary>
    [Serializable]
    public class XmlValidationResult
    {
        public string Name { get; set; }
        public bool Exists { get; set; }
        public bool FormatBlobInDatabase { get; set; }
        public bool SendFormat { get; set; }
        [XmlIgnore]
        public bool SendFormatSpecified { get; set; }
        public ChecksumDiffType ChecksumDiff { get; set; }
    }

    [Serializable]
    public class ChecksumDiffType
    {
        public ComponentChecksumsType Components { get; set; }
        [XmlElement("Object")]
        public ObjectChecksumType[] Objects { get; set; }
    }

    /// <summary>Which components changed.</summary>
    [Serializable]
    public class ComponentChecksumsType
    {
        public bool PrintMethod { get; set; }
        public bool PageSetup { get; set; }
        public bool PcmActions { get; set; }
        public bool PcmScript { get; set; }
        public bool Regional { get; set; }
        public bool BtVersion { get; set; }
    }

    [Serializable]
    public class ObjectChecksumType
    {
        public enum ChangeType
        {
            Add,
            Delete,
            Modify
        }

        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public ChangeType Change { get; set; }
    }
}
