/*
 * Creates a Dropbox repository whose root folder is a Dropbox_Folder built from the same address,
 * given as a string or as a Uri's original string, with the supplied settings.
 */
using System;

namespace Seagull.Repository.Repositories.Dropbox
{
    internal class Dropbox_Repository : Repository
    {
        internal Dropbox_Repository(String uriPath, RepositorySettings settings)
            : base(uriPath)
        {
            _rootFolder = new Dropbox_Folder(uriPath, settings);
        }

        internal Dropbox_Repository(Uri uri, RepositorySettings settings)
            : base(uri.OriginalString)
        {
            _rootFolder = new Dropbox_Folder(uri.OriginalString, settings);
        }
    }
}
