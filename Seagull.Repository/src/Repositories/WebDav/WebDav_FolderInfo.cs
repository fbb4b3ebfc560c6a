/*
 * Presents a WebDAV folder's name, full name and time stamps as read from the wrapped
 * WebDavObject, with the full URL converted by WebDav_Folder.GetWebDavUriFromHttpAddress. Setters
 * store their value only on the base class, so the getters keep returning the object's values.
 */
using Seagull.CloudStorage;
using System;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.WebDav
{
    internal class WebDav_FolderInfo : RepositoryFolderInfo, IWebDav_FolderInfo
    {
        private WebDavObject _folderObject;

        public WebDav_FolderInfo()
            : base()
        {
        }

        public WebDav_FolderInfo(WebDavObject obj)
        {
            _folderObject = obj;
            // Only folders are supported
            this.Supported = obj.IsFolder;

            // The instance is assigned to its own WebDav property.
            this.WebDav = this;
        }

        public override DateTime CreationTime
        {
            get { return _folderObject.CreationDate; }
            // Setting changes only the base value; reads still come from the object's
            // CreationDate.
            set { base.CreationTime = value; }
        }

        public override string FullName
        {
            get { return WebDav_Folder.GetWebDavUriFromHttpAddress(_folderObject.FullUrl); }
            protected set
            {
                base.FullName = value;
            }
        }

        public override DateTime LastWriteTime
        {
            get { return _folderObject.LastModified; }
            // Setting changes only the base value; reads still come from the object's
            // LastModified.
            set { base.LastWriteTime = value; }
        }

        public override string Name
        {
            // Path is Seagull.Repository.Path here: its GetDirectoryName gives the last segment of
            // the URL, the folder's own name.
            get { return Path.GetDirectoryName(_folderObject.FullUrl); }
            protected set { base.Name = value; }
        }

        public bool Supported { get; private set; }
    }
}
