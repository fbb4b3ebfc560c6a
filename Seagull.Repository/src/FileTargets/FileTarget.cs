/*
 * Pairs a path string with a pluggable FileSystem and builds from them, on first use, a cached
 * RepositoryFile through which reads, writes, deletes, renames, copies and moves run. The cached
 * file is dropped when Path or CancelToken changes, after Rename, and after an instance Move
 * within one file system, so the next File access rebuilds it. Copy and Move call the file's own
 * CopyTo/MoveTo when both targets share a file system; otherwise they read all bytes from the
 * source and write them to the destination. For XML, Path is an attribute and FileSystem is one of
 * several named elements.
 */
namespace Seagull.Repository.FileTargets
{
	using global::Seagull.Framework.Collections;
	using global::Seagull.Repository.Exceptions;
	using global::Seagull.Repository.Internal;
	using global::Seagull.Repository.Properties;
	using System;
	using System.Text;
	using System.Threading;
	using System.Xml.Serialization;

	[Serializable]
	public class FileTarget
	{
		/// <summary>
		/// Built lazily by File from _path and FileSystem.Settings; null means the next File access
		/// must rebuild it.
		/// </summary>
		private RepositoryFile _repositoryFile;
		private string _path;

		private CancellationToken _cancelToken = CancellationToken.None;

		#region constructors

		/// <summary>
		/// Defaults to the local file system and an empty path, so a new or deserialized target
		/// always has a FileSystem to resolve against.
		/// </summary>
		public FileTarget()
		{
			this.FileSystem = new LocalFileSystem();
			this.Path = String.Empty;
		}

		#endregion

		#region public properties

		[XmlElement(typeof(LibrarianFileSystem), ElementName = "FileSystem.Librarian")]
		[XmlElement(typeof(SFTPFileSystem), ElementName = "FileSystem.SFTP")]
		[XmlElement(typeof(FTPFileSystem), ElementName = "FileSystem.FTP")]
		[XmlElement(typeof(LocalFileSystem), ElementName = "FileSystem.System")]
		[XmlElement(typeof(VariableFileSystem), ElementName = "FileSystem.Variable")]
		[XmlElement(typeof(DropboxFileSystem), ElementName = "FileSystem.Dropbox")]
        [XmlElement(typeof(WebDavFileSystem), ElementName = "FileSystem.WebDav")]
		public FileSystem FileSystem { get; set; }
		/// <summary>
		/// XmlSerializer finds this method by its name pattern; returning true means FileSystem is
		/// always written.
		/// </summary>
		public bool ShouldSerializeFileSystem()
		{
			return true;
		}

		[XmlAttribute]
		public string Path
		{
			get { return _path; }
			set
			{
				// Setting the same path again keeps the cached file; any real change discards it.
				if (_path != value)
				{
					_path = value;
					_repositoryFile = null;
				}
			}
		}

		[XmlIgnore]
		public RepositoryFile File
		{
			get
			{
				if(_repositoryFile == null)
				{
					_ = this.FileSystem.Settings;

					// A path the chosen file system rejects throws RepositoryException and leaves
					// the cache null, so every later access repeats the check.
					if (!this.FileSystem.IsCompatiblePath(_path))
					{
						throw new RepositoryException(string.Format(Resources.Msg_TargetFS_Mismatch, _path));
					}

					_repositoryFile = RepositoryFile.FromPath(_path, this.FileSystem.Settings);
				}
				return _repositoryFile;
			}
		}

		[XmlIgnore]
		public CancellationToken CancelToken
		{
			get
			{
				return _cancelToken;
			}
			set
			{
				if (_cancelToken != value)
				{
					_cancelToken = value;
					// A new token discards the cached file, so the next File access builds a fresh
					// one.
					_repositoryFile = null;
				}
			}
		}

		#endregion

		#region public methods

		/// <summary>
		/// The instance overload passes this target's own CancelToken to the static Copy.
		/// </summary>
		public void Copy(FileTarget destination, bool overwrite)
		{
			FileTarget.Copy(this, destination, overwrite, this.CancelToken);
		}

		public void Move(FileTarget destination, bool overwrite)
		{
			if (FileTarget.IsSameFileSystem(this, destination))
			{
				this.File.MoveTo(destination.Path, overwrite, this.CancelToken);
				// Path still holds the source path, so the next File access rebuilds the file from
				// that unchanged path.
				_repositoryFile = null;
			}
			else
			{
				// Here the cache is kept, and the source file object is deleted by the helper
				// after its bytes are written.
				MoveToDifferentFileSystem(this.File, destination.File, overwrite, this.CancelToken);
			}
		}

		public static void Copy(FileTarget source, FileTarget destination, bool overwrite, CancellationToken? cancelToken)
		{
			if (FileTarget.IsSameFileSystem(source, destination))
			{
				source.File.CopyTo(destination.Path, overwrite, cancelToken);
			}
			else
			{
				CopyToDifferentFileSystem(source.File, destination.File, overwrite, cancelToken);
			}
		}

		public static void Move(FileTarget source, FileTarget destination, bool overwrite, CancellationToken? cancelToken)
		{
			if (FileTarget.IsSameFileSystem(source, destination))
			{
				source.File.MoveTo(destination.Path, overwrite, cancelToken);
			}
			else
			{
				MoveToDifferentFileSystem(source.File, destination.File, overwrite, cancelToken);
			}
		}

		public void Rename(string newName)
		{
			// Rename returns the new path, which goes into Path. The setter clears the cache only
			// when the path differs; the reset below also covers an unchanged name.
			this.Path = this.File.Rename(newName, this.CancelToken);
			_repositoryFile = null;
		}

		public bool Exists
		{
			get
			{
				// A cancellation is rethrown. Any other failure, including the incompatible-path
				// exception from File, is reported as false.
				try
				{
					return this.File.Exists(this.CancelToken);
				}
				catch (Exception ex)
				{
					if (ex is OperationCanceledException)
					{
						throw;
					}

					// All the other errors are treated as file not exists
					return false;
				}
			}
		}

		public void Delete()
		{
			this.File.Delete(this.CancelToken);
		}

		public byte[] ReadBytes()
		{
			return this.File.ReadAllBytes(this.CancelToken);
		}

		public string ReadString(Encoding encoding, bool shareRead = true)
		{
			return this.File.ReadAllText(encoding, this.CancelToken, shareRead);
		}

		public void Write(byte[] data)
		{
			this.File.WriteAllBytes(data, this.CancelToken);
		}

		public void Write(string text, Encoding encoding)
		{
			this.File.WriteAllText(text, encoding, this.CancelToken);
		}

		#endregion

		#region public static methods

		/// <summary>
		/// A null target throws ArgumentNullException, and a target with a null FileSystem throws
		/// ArgumentException. Otherwise the decision is left to the source FileSystem.
		/// </summary>
		public static bool IsSameFileSystem(FileTarget source, FileTarget destination)
		{
			if(source == null || destination == null)
			{
				throw new ArgumentNullException();
			}

			if(source.FileSystem == null || destination.FileSystem == null)
			{
				throw new ArgumentException();
			}

			return source.FileSystem.IsSameFileSystem(destination.FileSystem);
		}

		public static bool IsSamePath(FileTarget source, FileTarget destination)
		{
			if(!IsSameFileSystem(source, destination))
			{
				return false;
			}

			string sourcePath = source.Path;
			if(sourcePath.StartsWith("file://", StringComparison.InvariantCultureIgnoreCase))
			{
				sourcePath = sourcePath.Substring("file://".Length);
			}

			string destinationPath = destination.Path;
			if(destinationPath.StartsWith("file://", StringComparison.InvariantCultureIgnoreCase))
			{
				destinationPath = destinationPath.Substring("file://".Length);
			}

			bool ignoreCase = true;
			return String.Compare(sourcePath, destinationPath, ignoreCase) == 0;
		}

		/// <summary>
		/// A null target counts as having an empty path.
		/// </summary>
		public static bool IsPathNullOrWhiteSpace(FileTarget fileTarget)
		{
			if(fileTarget == null)
			{
				return true;
			}

			return String.IsNullOrWhiteSpace(fileTarget.Path);
		}

		public virtual FileTarget ResolveFileSystem(DynamicConcurrentDictionary variableDictionary)
		{
			// The copy keeps Path but gets the FileSystem returned by Substitute, and its
			// CancelToken starts again as CancellationToken.None.
			return new FileTarget
			{
				Path = this.Path,
				FileSystem = this.FileSystem.Substitute(variableDictionary)
			};
		}

		#endregion

		#region private methods

		private static void CopyToDifferentFileSystem(RepositoryFile sourceFile, RepositoryFile destinationFile, bool overwrite, CancellationToken? cancelToken)
		{
			// The whole source is read into memory before the existence check, so it is read even
			// when the copy is then refused. Exists is called without the token.
			byte[] data = sourceFile.ReadAllBytes(cancelToken);

			if (!destinationFile.Exists() || overwrite)
			{
				destinationFile.WriteAllBytes(data, cancelToken);
			}
			else
			{
				throw new RepositoryFileAlreadyExistsException(string.Format(Resources.Msg_FileSystem_FileExists, destinationFile.FullName));
			}
		}

		private static void MoveToDifferentFileSystem(RepositoryFile sourceFile, RepositoryFile destinationFile, bool overwrite, CancellationToken? cancelToken)
		{
			byte[] data = sourceFile.ReadAllBytes(cancelToken);

			if (!destinationFile.Exists() || overwrite)
			{
				destinationFile.WriteAllBytes(data, cancelToken);
				// The source is deleted only after WriteAllBytes returns, so a failed write leaves
				// the source in place.
				sourceFile.Delete();
			}
			else
			{
				throw new RepositoryFileAlreadyExistsException(string.Format(Resources.Msg_FileSystem_FileExists, destinationFile.FullName));
			}
		}

		#endregion
	}
}
