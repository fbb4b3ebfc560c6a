using System;

namespace Seagull.Repository.Interfaces
{
    /// <summary>The FTP listing details of a file (from a LIST line).</summary>
    public interface IFtp_FileInfo
    {
        bool Supported { get; }
        Style FtpStyle { get; }
        string Permissions { get; }
        string FileCode { get; }
        string Owner { get; }
        string Group { get; }
    }

    /// <summary>The FTP listing details of a folder (from a LIST line).</summary>
    public interface IFtp_FolderInfo
    {
        bool Supported { get; }
        Style FtpStyle { get; }
        string Permissions { get; }
        string FileCode { get; }
        string Owner { get; }
        string Group { get; }
    }

    /// <summary>A local or UNC folder's time stamps in UTC.</summary>
    public interface ILocalFile_FolderInfo
    {
        bool Supported { get; }
        DateTime CreationTimeUtc { get; set; }
        DateTime LastAccessTimeUtc { get; set; }
        DateTime LastWriteTimeUtc { get; set; }
    }

    /// <summary>A library (vault) file's revision, lock and workflow details.</summary>
    public interface ILibrarian_FileInfo
    {
        bool Supported { get; }
        int Revision { get; }
        int HeadRevision { get; }
        bool Locked { get; }
        string Comment { get; }
        string DomainUserName { get; }
        string UserName { get; }
        string UserDiplayName { get; }
        string UserPrincpalName { get; }
        string Computer { get; }
        bool IsDeleted { get; }
        string State { get; }
        string LockUser { get; }
        int Transaction { get; }
        int TransactionID { get; }
        string TransactionPath { get; }
        string Action { get; }
        bool IsPublished { get; }
        int ItemID { get; }
        bool IsInDraft { get; }
        string ConnectionString { get; }
    }

    public interface ISFtp_FileInfo { bool Supported { get; } }

    public interface ISftp_FolderInfo { bool Supported { get; } }

    public interface IWebDav_FolderInfo { bool Supported { get; } }

    public interface IDropbox_FileInfo { bool Supported { get; } }

}

namespace Seagull.Repository
{
    /// <summary>Listing format of an FTP server.</summary>
    public enum Style
    {
        Unknown,
        Unix,
        Micorsoft
    }
}
