namespace Seagull.Repository.Repositories.Librarian
{
	using global::Seagull.Drawing.Imaging;
	using global::Seagull.Librarian.Core;
	using global::Seagull.Repository.Exceptions;
	using global::Seagull.Repository.Properties;
	using global::Seagull.Security;
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Drawing;
	using System.Text.RegularExpressions;
	using System.Threading;

	/// <summary>
	/// Provides methods for accessing Librarian folders
	/// </summary>
	internal class Librarian_Folder : RepositoryFolder
	{
		/// <summary>
		/// Cached folder thumbnail; rebuilt by GetPreview when the requested size or background
		/// color changes, and disposed by CleanUp.
		/// </summary>
		private Image _preview;
		private Color _lastPreviewColor = _defaultBackgroundColor;
		private Librarian_DirectoryInfo _directoryInfo;

		/// <summary>
		/// Builds the folder from a vault listing entry, so DirectoryInfo is filled at once and no
		/// later Refresh round trip is needed.
		/// </summary>
		public Librarian_Folder(VaultItem vaultItem, RepositorySettings settings)
			: base(vaultItem.Name, settings)
		{
			// The base constructor has already read vaultItem.Name, so a null vaultItem fails
			// there with a NullReferenceException before this check runs.
			if (vaultItem == null)
			{
				throw new ArgumentNullException("The vaultItem is null");
			}

			this.FullName = vaultItem.Path;
			this.DirectoryInfo = new Librarian_DirectoryInfo(vaultItem);
		}

		/// <summary>
		/// The full name comes from the base constructor; DirectoryInfo stays empty until its first
		/// read triggers Refresh.
		/// </summary>
		public Librarian_Folder(string uriString, RepositorySettings settings) // used on lib://
			: base(uriString, settings)
		{
			this.Name = Path.GetFileName(uriString);
		}

		#region IRepositoryFolder methods

		public override bool Exists(CancellationToken? cancelToken)
		{
			// Acts as a match template: only a directory that is not deleted counts as existing.
			VaultItem properties = new VaultItem
			{
				IsDirectory = true,
				IsDeleted = false
			};

			using(new ScopedSecurityContext())
			return Vault.Exists(this.FullName, properties);
		}

		public override RepositoryFolderCollection GetFolders(CancellationToken? cancelToken)
		{
			RepositoryFolderCollection folders = new RepositoryFolderCollection();

			using(new ScopedSecurityContext())
			{
				// The directory flag filters the listing, and the IsDirectory check below keeps
				// only folders even if the vault returns other items.
				foreach (VaultItem vaultItem in Vault.GetDirectoryListing(this.FullName, ListingFlags.Directories | ListingFlags.ExcludeDeleted, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property))))
				{
					if (vaultItem.IsDirectory)
					{
						folders.Add(new Librarian_Folder(vaultItem, this.Settings));
					}
				}
			}

			return folders;
		}

		public override RepositoryFileCollection GetFiles(CancellationToken? cancelToken)
		{
			return GetFiles((IRepositoryFilter)null, cancelToken);
		}

		public override RepositoryFileCollection GetFiles(IRepositoryFilter filter, CancellationToken? cancelToken)
		{
			RepositoryFileCollection files = new RepositoryFileCollection();

			// On Librarian getting file listing of thousands files is an heavy operation so we filter 
			// file on the fly. This optimization is really useful for VWR page to prevent time out because to get the 
			// actual total the VWR must get the operation is consume some time. At least in this way we
			// need a Acl per file.
			bool allowPrintDraft = FilterByPrintPermission() ? SecurityManager.Instance.HasPotentialPermission(PlotterSecurityNames.PlotDraft) : true;
			bool allowPrintFinal = FilterByPrintPermission() ? SecurityManager.Instance.HasPotentialPermission(PlotterSecurityNames.PlotFinal) : true;
			bool workflowIsActive = new Workflow().HasPublishedWorkflowState;

			RepositoryFile file;
			using(new ScopedSecurityContext())
			{
				// Unpublished files are dropped by the vault itself unless the settings allow
				// them, which keeps the listing smaller.
				ListingFlags listingFlags = (ListingFlags.Files | ListingFlags.ExcludeDeleted) | (this.AllowUnpublishedFiles() ? ListingFlags.None : ListingFlags.ExcludeUnpublished);

				foreach (VaultItem vaultItem in Vault.GetDirectoryListing(this.FullName, listingFlags, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property))))
				{
					if (!vaultItem.IsDirectory)
					{
						// With workflow active, a published file needs draft print permission and
						// an unpublished one needs final print permission plus the unpublished
						// setting; when print filtering is off both permissions count as granted.
						if (workflowIsActive && ((vaultItem.IsPublished && !allowPrintDraft) || (!vaultItem.IsPublished && (!allowPrintFinal || !this.AllowUnpublishedFiles()))))
						{
							// If workflow is not active files are files are published
							// skip this file
							continue;
						}

						// The filter works on the wrapped file, so a Librarian_File is built for
						// every listed entry, even ones the filter rejects.
						file = new Librarian_File(vaultItem, this.Settings);
						if (filter == null || filter.IsMatch(file))
						{
							files.Add(file);
						}
					}
				}
			}

			return files;
		}

		public override RepositoryFileCollection GetFiles(string searchPattern, CancellationToken? cancelToken)
		{
			RepositoryFileCollection files = new RepositoryFileCollection();

			bool filteredSearch = !string.IsNullOrEmpty(searchPattern);
			Regex regex = null;

			if (filteredSearch)
			{
				// converts searchPattern from wildcard to regex
				string searchPatternRegex = "^" + Regex.Escape(searchPattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
				// An empty or null pattern leaves regex null and returns every file that passes
				// the permission checks.
				regex = new Regex(searchPatternRegex, RegexOptions.IgnoreCase);
			}

			// On Librarian getting file listing of thousands files is an heavy operation so we filter 
			// file on the fly. This optimization is really useful for VWR page to prevent time out because to get the 
			// actual total the VWR must get the operation is consume some time. At least in this way we
			// need a Acl per file.
			bool allowPrintDraft = FilterByPrintPermission() ? SecurityManager.Instance.HasPotentialPermission(PlotterSecurityNames.PlotDraft) : true;
			bool allowPrintFinal = FilterByPrintPermission() ? SecurityManager.Instance.HasPotentialPermission(PlotterSecurityNames.PlotFinal) : true;
			bool workflowIsActive = new Workflow().HasPublishedWorkflowState;

			using(new ScopedSecurityContext())
			{
				ListingFlags listingFlags = (ListingFlags.Files | ListingFlags.ExcludeDeleted) | (this.AllowUnpublishedFiles() ? ListingFlags.None : ListingFlags.ExcludeUnpublished);

				foreach (VaultItem vaultItem in Vault.GetDirectoryListing(this.FullName, listingFlags, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property))))
				{
					if (!vaultItem.IsDirectory)
					{
						if (workflowIsActive && ((vaultItem.IsPublished && !allowPrintDraft) || (!vaultItem.IsPublished && (!allowPrintFinal || !this.AllowUnpublishedFiles()))))
						{
							// If workflow is not active files are files are published
							// skip this file
							continue;
						}

						// The name test comes after the permission test, so a file hidden by
						// permissions never reaches the pattern.
						if(filteredSearch && !regex.IsMatch(vaultItem.Name))
						{
							continue;
						}

						files.Add(new Librarian_File(vaultItem, this.Settings));
					}
				}
			}

			return files;
		}

		#endregion

		#region Public methods

		public override RepositoryFolderInfo DirectoryInfo
		{
			get
			{
				// Loaded lazily; Refresh throws RepositoryFileNotFoundException when the folder is
				// missing.
				if (_directoryInfo == null)
				{
					this.Refresh();
				}

				return _directoryInfo;
			}

			internal set
			{
				// Null or any other RepositoryFolderInfo type is ignored, and the existing value
				// stays.
				if (value != null && value is Librarian_DirectoryInfo)
				{
					_directoryInfo = value as Librarian_DirectoryInfo;
				}
			}
		}

		public override void Create()
		{
			using(new ScopedSecurityContext())
			try
			{
				// The info returned by the vault replaces the cached DirectoryInfo, so no Refresh
				// is needed after creating.
				VaultItem vaultItem = Vault.MakeDirectory(this.FullName, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property)));
				this.DirectoryInfo = new Librarian_DirectoryInfo(vaultItem);
			}
			catch (VaultSecurityException vsEx)
			{
				throw new RepositoryException(vsEx.Message, vsEx);
			}
			catch (VaultException vEx)
			{
				throw new RepositoryException(vEx.Message, vEx);
			}
		}

		public override void MoveTo(string destination, bool overwrite, CancellationToken? cancelToken)
		{
			using(new ScopedSecurityContext())
			try
			{
				// Rejects a non-Librarian destination before the vault is touched; the
				// RepositoryException thrown here is not caught by the handlers below.
				if(!Path.HasLibPrefix(destination))
				{
					throw new RepositoryException("Cannot move to a non Librarian destination");
				}

				Vault.Rename(this.FullName, destination, "Repository MoveTo operation");

				// Name and path are updated only after the vault rename succeeds, so a failed move
				// leaves this object unchanged.
				this.FullName = destination;
				this.Name = Path.GetFileName(destination);

				// Reloads DirectoryInfo from the new path; this throws if the moved folder is not
				// visible under the current publish filter.
				this.Refresh();
			}
			catch (VaultSecurityException vsEx)
			{
				throw new RepositoryException(vsEx.Message, vsEx);
			}
			catch (VaultException vEx)
			{
				throw new RepositoryException(vEx.Message, vEx);
			}
		}

		public override void Delete(bool recursive)
		{
			using(new ScopedSecurityContext())
			try
			{
				Vault.Delete(this.FullName, "Repository Delete operation");
			}
			catch(VaultSecurityException vsEx)
			{
				throw new RepositoryException(vsEx.Message, vsEx);
			}
			catch(VaultException vEx)
			{
				throw new RepositoryException(vEx.Message, vEx);
			}
		}

		/// <summary>
		/// Get the folder permissions on current security context. To plot you need at least
		/// RepositoryItemPermissions.Read permission
		/// </summary>
		/// <returns>The folder permission</returns>
		public override RepositoryItemPermissions GetPermissions(CancellationToken? cancelToken)
		{
			// A missing folder throws rather than returning None.
			if(!this.Exists(cancelToken))
			{
				throw new RepositoryFileNotFoundException(Resources.Msg_FileSystem_FileNotFound, new object[] { this.FullName });
			}

			// Requests the permission bits 10 (2 | 8); the result comes back in allowed.
			List<SecurityManager.FileSecurityQuery> queryList = new List<SecurityManager.FileSecurityQuery>() { new SecurityManager.FileSecurityQuery() { path = this.FullName, requested = (uint)(FileSecurityFlags.Write | FileSecurityFlags.Read) } };
			VaultSecurityNoOverride secNoOvr = VaultSecurityNoOverride.Instance;
			// When this call returns true the method grants Read and Write without looking at the
			// per-item bits.
			if(((VaultSecurityNormalized)secNoOvr).HasPermissions((string)null, FileSystemPermission.None, PlotterSecurityNames.None, queryList, (List<SecurityPermission>)null, (VaultSecurityExtraDetails)null, false))
			{
				return RepositoryItemPermissions.Read | RepositoryItemPermissions.Write;
			}

			// Bit 2 of the allowed mask maps to Write and bit 8 maps to Read; for example allowed
			// 10 gives both, and allowed 8 gives Read only.
			bool write = (queryList[0].allowed & (uint)FileSecurityFlags.Write) != 0;
			bool read = (queryList[0].allowed & (uint)FileSecurityFlags.Read) != 0;

			return (write ? RepositoryItemPermissions.Write : RepositoryItemPermissions.None) | (read ? RepositoryItemPermissions.Read : RepositoryItemPermissions.None);
		}

		private bool AllowUnpublishedFiles()
		{
			// Missing settings mean unpublished files are hidden.
			return this.Settings != null
				&& this.Settings.Librarian != null
				&& this.Settings.Librarian.AllowUnpublishedFiles;
		}

		private bool FilterByPrintPermission()
		{
			// Missing settings mean print filtering is on, the stricter default.
			return this.Settings == null
				|| this.Settings.Librarian == null
				|| this.Settings.Librarian.FilterByPrintPermission;
		}

		public override Image GetPreview(Size thumbnailSize, Color backgroundColor)
		{
			// The cache is reused only when the image, its size and the background color all
			// match.
			if (_preview == null || (_lastPreviewColor != backgroundColor) || _preview.Size != thumbnailSize)
			{
				StringCollection btwFilenames = new StringCollection();
				int count = 1;

				// here is pretty wrong use GetDirectoryListing (mantain of that method is not a priority)
				// but there is not any method of VAULT Ao to filter a page and/or only one extension
				// for pagination Page there are 3 hit on content of library (btw files) only to
				// build the picture icon.
				using(new ScopedSecurityContext())
				{
					ListingFlags listingFlags = (ListingFlags.Files | ListingFlags.ExcludeDeleted) | (this.AllowUnpublishedFiles() ? ListingFlags.None : ListingFlags.ExcludeUnpublished);

					foreach (VaultItem vaultItem in Vault.GetDirectoryListing(this.FullName, listingFlags, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property))))
					{
						// At most three entries ending in "btw" are collected for the thumbnail;
						// the rest of the listing is not read.
						if(count > 3)
						{
							break;
						}

						// This checks only the name ending, so a name like "abtw" without a dot
						// also matches.
						if(vaultItem.Name.EndsWith("btw", StringComparison.CurrentCultureIgnoreCase))
						{
							btwFilenames.Add(vaultItem.Path);
							count++;
						}
					}
				}

				Image preview = Thumbnail.Create(btwFilenames, backgroundColor, thumbnailSize, new RepositoryThumbnailGenerator());
				// A null result keeps the previous image, so an earlier preview can come back even
				// though size or color differ.
				if(preview != null)
				{
					_preview = preview;
					_lastPreviewColor = backgroundColor;
				}
			}
			return _preview;
		}

		public override void CleanUp()
		{
			if (_preview != null)
			{
				_preview.Dispose();
				_preview = null;
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Refreesh the DirectoryInfo's properties
		/// </summary>
		/// <remarks>
		/// The RepositoryFolder object holds a representation of the current state of the folder on the disk. 
		/// As the folder's state could change at any time, the repository folder should be refreshed by 
		/// calling the Refresh method before using RepositoryFolder.
		/// </remarks>
		private void Refresh()
		{
			// Exists template for a directory that is not deleted; IsPublished is required as well
			// when unpublished files are not allowed.
			VaultItem properties = new VaultItem
			{
				IsDirectory = true,
				Name = string.Empty,
				IsDeleted = false
			};

			if (!this.AllowUnpublishedFiles())
			{
				properties.IsPublished = true;
			}

			using(new ScopedSecurityContext())
			{ 
				if (Vault.Exists(FullName, properties))
				{
					VaultItem vaultItem;

					if (this.FullName.Equals("lib://", StringComparison.CurrentCultureIgnoreCase))
					{
						vaultItem = new VaultItem(); // empty, to create dummy DirectoryInfo
						vaultItem.Name = this.FullName;
						vaultItem.Path = this.FullName;
					}
					else
					{
						vaultItem = Vault.Get(this.FullName, (VaultItem.Property[])Enum.GetValues(typeof(VaultItem.Property)), properties);
					}

					// The existing DirectoryInfo instance is updated in place, so callers that
					// hold it see the new values.
					if (_directoryInfo == null)
					{
						_directoryInfo = new Librarian_DirectoryInfo(vaultItem);
					}
					else
					{
						_directoryInfo.UpdateVaultItem(vaultItem);
					}
				}
				else
				{
					throw new RepositoryFileNotFoundException("The repository folder {0} does not exist", this.FullName);
				}
			}
		}

		#endregion
	}
}
