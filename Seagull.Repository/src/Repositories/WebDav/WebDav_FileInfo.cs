using System;
using Seagull.CloudStorage;

namespace Seagull.Repository.Repositories.WebDav
{
    /// <summary>
    /// File entry read from a WebDAV item's properties.
    /// </summary>
    internal class WebDav_FileInfo : RepositoryFileInfo
    {
        private readonly WebDavObject _object;

        public WebDav_FileInfo(WebDavObject davObject)
        {
            _object = davObject;
            FullName = WebDav_File.GetWebDavUriFromHttpAddress(davObject.FullUrl);
            Name = Path.GetFileName(new Uri(davObject.FullUrl).LocalPath);
        }

        public override long Length
        {
            get { return _object.Length; }
        }

        public override DateTime CreationTime
        {
            get { return _object.CreationDate; }
            set { throw new NotSupportedException(); }
        }

        public override DateTime LastWriteTime
        {
            get { return _object.LastModified; }
            set { throw new NotSupportedException(); }
        }
    }
}
