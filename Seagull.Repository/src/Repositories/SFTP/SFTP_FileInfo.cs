/*
 * Presents an SFTP file's size and timestamps from a TElSftpFileAttributes set, using each value
 * only when its flag is included and otherwise falling back to the base RepositoryFileInfo value.
 * Timestamp setters do not change local state when the attribute is present; they send a new
 * attribute set through the owning SFTP_File.
 */
using System;

using SBSftpCommon;

using Seagull.Repository.Interfaces;
using System.IO;

namespace Seagull.Repository.Repositories.SFTP {
    internal class SFTP_FileInfo: RepositoryFileInfo, ISFtp_FileInfo {

        /// <summary>
        /// Bit flags tested against IncludedAttributes, both directly and through
        /// IsAttributeIncluded.
        /// </summary>
        const int AttributeSize = 1, AttributeATime = 64, AttributeMTime = 128, AttributeCTime = 256;

        TElSftpFileAttributes _attributes;

        SFTP_File _owner;
        bool _supported;

        /// <summary>
        /// Leaves _attributes null and Supported false, so the getters below, which read
        /// _attributes, need the other constructor.
        /// </summary>
        public SFTP_FileInfo() { /* By default object has no allocated atrributes */ }

        public SFTP_FileInfo(String fullName, TElSftpFileAttributes attributes, SFTP_File owner) {
            this.FullName = fullName;
            this.Name = Path.GetFileName(fullName);
            _attributes = attributes;
            _owner = owner;
            _supported = true;
        }
        public override long Length {
            get {
                if ((_attributes.IncludedAttributes & AttributeSize) > 0) {
                    return _attributes.Size;
                } 
                return base.Length;
            }
        }

        public override DateTime CreationTime {
            get {
                if(_attributes.IsAttributeIncluded(AttributeCTime)) {
                    return _attributes.CTime;
                }
                return base.CreationTime;
            }
            set {
                // If the server reported CTime but there is no owner, the assignment is dropped;
                // the other two setters fall back to the base value in that case.
                if(_attributes.IsAttributeIncluded(AttributeCTime)) {
                    // Set attributes on server
                    if(_owner != null) {
                        // Only the CTime flag is set, so only that attribute is sent.
                        _owner.SetAttribute(new TElSftpFileAttributes() {
                            CTime = value,
                            IncludedAttributes = AttributeCTime
                        });
                    } 
                } else base.CreationTime = value;
            }
        }

        public override DateTime LastWriteTime {
            get {
                if(_attributes.IsAttributeIncluded(AttributeMTime)) {
                    return _attributes.MTime;
                } 
                return base.LastWriteTime;
            }
            set {
                if(_attributes.IsAttributeIncluded(AttributeMTime) && _owner != null) {
                    _owner.SetAttribute(new TElSftpFileAttributes() {
                        MTime = value,
                        IncludedAttributes = AttributeMTime
                    });
                } else base.LastWriteTime = value;
            }
        }

        public override DateTime LastAccessTime {
            get {
                if (_attributes.IsAttributeIncluded(AttributeATime)) {
                    return _attributes.ATime;
                } 
                return base.LastAccessTime;
            }
            set {
                if(_attributes.IsAttributeIncluded(AttributeATime) && _owner != null) {
                    _owner.SetAttribute(new TElSftpFileAttributes() {
                        ATime = value,
                        IncludedAttributes = AttributeATime
                    });
                } else base.LastAccessTime = value;
            }
        }

        public bool Supported  { get { return this._supported; } }
    }
}
