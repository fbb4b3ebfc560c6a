/*
 * Exposes an SFTP folder's time stamps from the attribute record it was built with, and falls back
 * to the base class's stored values for any time the record does not include. Each constant is
 * both the flag checked with IsAttributeIncluded and the IncludedAttributes value of a one-field
 * record sent through the owning folder's SetAttribute. Setters send a value to the owner only
 * when the record includes that time and an owner is set; LastWriteTime and LastAccessTime
 * otherwise store it on the base class, while CreationTime does so only when the record lacks it.
 */
using System;
using SFTPRepository = Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.SFTP
{
    internal class SFTP_FolderInfo : RepositoryFolderInfo, SFTPRepository.ISftp_FolderInfo
    {
        private const int AttributeATime = 64;
        private const int AttributeMTime = 128;
        private const int AttributeCTime = 256;

        private SFTP_Folder _owner;
        private SBSftpCommon.TElSftpFileAttributes _attributes;
        /// <summary>
        /// Set to true by the constructor and never changed in this class.
        /// </summary>
        private bool _supported;

        public SFTP_FolderInfo(string path, SBSftpCommon.TElSftpFileAttributes attributes, SFTP_Folder owner)
        {
            this.Name = Path.GetDirectoryName(path);
            this.FullName = path;
            this._owner = owner;
            _attributes = attributes;
            _supported = true;
        }

        public override DateTime LastWriteTime
        {
            get
            {
                return _attributes.IsAttributeIncluded(AttributeMTime) ? _attributes.MTime : base.LastWriteTime;
            }
            set
            {
                if (_attributes.IsAttributeIncluded(AttributeMTime) && _owner != null)
                {
                    // Only MTime goes into the record sent; _attributes itself is not updated
                    // here.
                    _owner.SetAttribute(new SBSftpCommon.TElSftpFileAttributes { MTime = value, IncludedAttributes = AttributeMTime });
                }
                else
                {
                    base.LastWriteTime = value;
                }
            }
        }

        public override DateTime CreationTime
        {
            get
            {
                return _attributes.IsAttributeIncluded(AttributeCTime) ? _attributes.CTime : base.CreationTime;
            }
            set
            {
                // When CTime is included but no owner is set, the value is neither sent nor
                // stored.
                if (_attributes.IsAttributeIncluded(AttributeCTime))
                {
                    if (_owner != null)
                    {
                        _owner.SetAttribute(new SBSftpCommon.TElSftpFileAttributes { CTime = value, IncludedAttributes = AttributeCTime });
                    }
                }
                else
                {
                    base.CreationTime = value;
                }
            }
        }

        public override DateTime LastAccessTime
        {
            get
            {
                return _attributes.IsAttributeIncluded(AttributeATime) ? _attributes.ATime : base.LastAccessTime;
            }
            set
            {
                if (_attributes.IsAttributeIncluded(AttributeATime) && _owner != null)
                {
                    _owner.SetAttribute(new SBSftpCommon.TElSftpFileAttributes { ATime = value, IncludedAttributes = AttributeATime });
                }
                else
                {
                    base.LastAccessTime = value;
                }
            }
        }

        public Boolean Supported
        {
            get { return _supported; }
        }
    }
}
