/*
 * Opens an existing local or network directory as a repository root. A missing directory throws
 * RepositoryFolderNotFoundException.
 */
namespace Seagull.Repository.Repositories.FileSystem
{
	using global::Seagull.Repository.Exceptions;
	using global::Seagull.Repository.Properties;
	using System;
	using System.IO;

	internal class FileSystem_Repository : Repository
	{
		internal FileSystem_Repository(string uriString, RepositorySettings settings)
			: base(uriString)
		{
			if (Directory.Exists(uriString))
			{
				_rootFolder = new FileSystem_Folder(uriString, settings);
			}
			else
			{
				throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_DirectoryNotFound, uriString);
			}
		}

		internal FileSystem_Repository(Uri uri, RepositorySettings settings)
			: base(uri.OriginalString) // private fix to support the UNC path (also for the future)
		{
			if (Directory.Exists(uri.LocalPath))
			{
				_rootFolder = new FileSystem_Folder(uri.LocalPath, settings);
			}
			else
			{
				throw new RepositoryFolderNotFoundException(Resources.Msg_Repository_DirectoryNotFound, uri.LocalPath);
			}
		}
	}
}
