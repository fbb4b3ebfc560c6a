/*
 * Defines the base for every repository. CreateInstance chooses the concrete subclass from the URI
 * prefix, and each subclass constructor sets _rootFolder. The listing methods then pass their
 * calls to that root folder after checking it is set.
 */
namespace Seagull.Repository
{
	using global::Seagull.Repository.Exceptions;
	using global::Seagull.Repository.Repositories.Dropbox;
	using global::Seagull.Repository.Repositories.FileSystem;
	using global::Seagull.Repository.Repositories.Ftp;
	using global::Seagull.Repository.Repositories.Librarian;
	using global::Seagull.Repository.Repositories.SFTP;
	using global::Seagull.Repository.Repositories.WebDav;
	using System;
	using System.Threading;

	/// <summary>
	/// This abstract class is the base definition of all the managed repositories
	/// </summary>
	public abstract class Repository
	{
		#region fields

		protected RepositoryFolder _rootFolder;

		#endregion

		#region constructors

		/// <summary>
		/// A null or empty string throws ArgumentNullException. The prefixes are tested in this
		/// order: file, lib, FTP, SFTP, WebDAV, Dropbox. Only a file-prefixed string is parsed into
		/// a Uri; the others are passed on as strings. Anything with no known prefix falls back to
		/// a local directory, so an unknown scheme ends in the folder-not-found exception.
		/// </summary>
		public static Repository CreateInstance(string uriString, RepositorySettings settings)
		{
			if (String.IsNullOrEmpty(uriString))
			{
				throw new ArgumentNullException();
			}

			if (Path.HasFilePrefix(uriString))
			{
				Uri uri = new Uri(uriString);
				return new FileSystem_Repository(uri, settings);
			}

			// Uri schema is not supported for Librarian
			if (Path.HasLibPrefix(uriString))
			{
				return new Librarian_Repository(uriString, settings);
			}

			if (Path.HasFTPPrefix(uriString))
			{
				return new Ftp_Repository(uriString, settings);
			}

			if (Path.HasSFTPPrefix(uriString))
			{
				return new SFTP_Repository(uriString, settings);
			}

			if (Path.HasWebDavPrefix(uriString))
			{
				return new WebDav_Repository(uriString, settings);
			}

			if (Path.HasDropboxPrefix(uriString))
			{
				return new Dropbox_Repository(uriString, settings);
			}

			// local
			return new FileSystem_Repository(uriString, settings);
		}

		/// <summary>
		/// Stores only the URI; setting the root folder is left to the subclass constructor.
		/// </summary>
		internal Repository(string uri)
		{
			URI = uri;
		}

		#endregion

		#region properties

		/// <summary>
		/// The URI that provides access to a repository. The property could be:
		/// local disk path <c>C:\folder</c>, local network path <c>\\computer\folder</c>, Librarian
		/// <c>lib://</c>, SFTP site <c>sftp://</c>
		/// </summary>
		public string URI { get; set; }

		#endregion

		#region methods

		public virtual RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
		{
			// Every listing method checks the root first. RootFolder itself does no check and can
			// return null.
			this.SanityCheck();
			return _rootFolder.GetFolders(cancelToken);
		}

		public virtual RepositoryFolder RootFolder
		{
			get
			{
				return _rootFolder;
			}
		}

		public virtual RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
		{
			this.SanityCheck();
			return _rootFolder.GetFiles(filter, cancelToken);
		}

		public virtual RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
		{
			this.SanityCheck();
			return _rootFolder.GetFiles(cancelToken);
		}

		public virtual RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
		{
			this.SanityCheck();
			return _rootFolder.GetFiles(searchPattern, cancelToken);
		}

		#endregion

		#region private methods

		/// <summary>
		/// Turns a missing root folder into a RepositoryException instead of a
		/// NullReferenceException.
		/// </summary>
		private void SanityCheck()
		{
			if (_rootFolder == null)
			{
				throw new RepositoryException("_root is null");
			}
		}

		#endregion
	}
}
