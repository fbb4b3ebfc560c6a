using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using Seagull.Data;
using Seagull.Framework;
using Seagull.Xml;
using System.Diagnostics;
using Seagull.Security;
using Seagull.Librarian.Core;
using Seagull.Librarian.Core.Filter;
using DirectoryServices = System.DirectoryServices;
using Seagull.Librarian.Core.Properties;

namespace Seagull.Librarian.Core
{
    public class Vault
    {
		static IVaultSecurityContext _security = VaultSecurityContext.Instance;
		
        public static ReadOnlyCollection<VaultItem> GetDirectoryListing(string directory, 
                                            ListingFlags flags = ListingFlags.DefaultEditCentric, 
											IEnumerable<VaultItem.Property> properties = null) {
			ChildType childType = ChildType.FilesAndDirectories;

			switch (flags & (ListingFlags.HideFiles | ListingFlags.HideFolders)){
				//regular stuff here.
				case ListingFlags.HideFiles:
					childType = ChildType.Directories;
					goto default;
				case ListingFlags.HideFolders:
					childType = ChildType.Files;
					goto default;
				case ListingFlags.HideFiles | ListingFlags.HideFolders:
					//exit case... just return empty.
					return new ReadOnlyCollection<VaultItem>( new List<VaultItem>());
				case ListingFlags.None:
				default:
					break;
			}

            var requestedProperties = properties == null ? DefaultRequestedProperties() : properties;

            try {
				VaultSecurityExtraDetails permissions = new VaultSecurityExtraDetails();
				var sPr = new List<SecurityPermission>{SecurityPermission.VaultListDirectory, SecurityPermission.EditWorkflowState, SecurityPermission.VaultCheckOut};

				using (new SuppressSecurityUI()){
					_security.HasPermissions(directory, FileSystemPermission.ListDirectory, SecurityPermission.None, null, sPr, permissions, true);
				}

				if (!permissions.allowed.Contains(SecurityPermission.VaultListDirectory)) {
					if (permissions.fileQuery[0].allowed != permissions.fileQuery[0].requested) {
						// if we don't have permission to list all of the files in the directory, and 
						// we don't have listDir permission for the folder, return an empty list. 
						return new ReadOnlyCollection<VaultItem>(new List<VaultItem>()); 
					}
				}

				//wait to apply filtering until the very end. It's correct for filters to be applied "late" but it's not performance optimal.
				VString vs = new VString(directory);
				var result = Repository.GetDirectoryListing(vs, requestedProperties, GetStandardFileFilters(flags),
											GetStandardFolderFilters(flags), childType, (flags & ListingFlags.Recursive)!= 0);

				//Take it very slow if we have more than one set to block
				if ((flags&ListingFlags.HideFiles) != 0 || ((flags & ListingFlags.HideUnopenable) == 0 && (flags & ListingFlags.HideUnpublished) == 0)) //if the vault doesn't have any workflow then there is no need to do this.
					return new ReadOnlyCollection<VaultItem>(result);
				//else filter security-denied checkouts.

				//if we are hiding things by workflow we have to check the permissions again. alas.
				//if the current workflow is the edit state, I need to optimize out the HideFiles bit.  checking all these checkouts for permissions is deathly. We just have to trust that when they do a checkout they aren't going to look at the file.

				List<SecurityManager.FileSecurityQuery> filesQuery = new List<SecurityManager.FileSecurityQuery>();
				
				//Separate files from folders: folders don't need to be checked for checked out status.

				List<VaultItem> files = new List<VaultItem>(), folders = new List<VaultItem>();

				foreach (VaultItem v in result) {
					if (v.IsDirectory) {
						folders.Add(v);
					} else {
						files.Add(v);
					}
				}

				foreach (VaultItem v in files) {
					filesQuery.Add(new SecurityManager.FileSecurityQuery(v.Path, (uint)FileSecurityFlags.Write));
				}

				//Optimistice case: assume all are viewable.
				using (new SuppressSecurityUI()){
					if (filesQuery.Count == 0 || _security.HasPermissions(null, FileSystemPermission.None, SecurityPermission.None, filesQuery, null, null, false)) { //unchecked mem mgmt - not big deal until folder counts approach millions
						return new ReadOnlyCollection<VaultItem>(result);
					}
				}
				
				//Pessimistic case: many files are not viewable; compare expected permission to requested permission and weed out those.
				for (int x = 0; x < files.Count; x++) {
					if (filesQuery[x].requested == filesQuery[x].allowed) {//There's no way to distinguish between permission denied and File not found here, therefore return nothing if the allowed value != requested. this isn't as close to windows as I'd like, but it's as close as I can manage now.
						folders.Add(files[x]);
					}
				}

				return new ReadOnlyCollection<VaultItem>(folders);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }


        static IEnumerable<VaultItem.Property>DefaultRequestedProperties() { //not const because of memory management concerns.
            var requestedProperties = new List<VaultItem.Property>();
            foreach (VaultItem.Property p in Enum.GetValues(typeof(VaultItem.Property))) {
                if (p == VaultItem.Property.Bytes || p == VaultItem.Property.Preview)
                    continue;
                requestedProperties.Add(p);
            }
            return requestedProperties;
        }

		#region Filters
		internal static Filter.Test GetStandardFolderFilters(ListingFlags flags) {
			if ((flags & ListingFlags.HideFolders) != 0) {
				return null;
			}

			else if ((flags & ListingFlags.HideDeleted) != 0) {
				return new Filter.Test(i => (i.Entity.IsDeleted) ? Filter.TestResult.Deny : Filter.TestResult.Allow);
			}
			//pass through.
			return new Filter.Test(i =>Filter.TestResult.Allow);
		}

		internal static Filter.Test GetStandardFileFilters(ListingFlags flags) {
			if ((flags & ListingFlags.HideFiles) != 0) {
				return null;
			}
			var test = new Filter.Test(i => Filter.TestResult.Allow);

			bool hasWS = (new Workflow().HasPublishedWorkflowState);
			bool flagPublished = hasWS && ((flags & ListingFlags.HideUnpublished) != 0);

			if ((flags & ListingFlags.HideUnopenable) != 0) {
				List<SecurityPermission> list = new List<SecurityPermission> { SecurityPermission.VaultGetFile, SecurityPermission.VaultCheckOut, SecurityPermission.EditWorkflowState };
				var extra = new VaultSecurityExtraDetails();
				_security.HasPermissions(null, FileSystemPermission.None, SecurityPermission.None, null, list, extra, true);
				extra.allowed.AddRange(extra.potential);
				bool getFile = (extra.allowed.Contains(SecurityPermission.VaultGetFile) ) && extra.allowed.Contains(SecurityPermission.VaultCheckOut);
				bool published = !hasWS || extra.allowed.Contains(SecurityPermission.EditWorkflowState); 

				//early out
				if(!published){
					return new Test(i=> Filter.TestResult.Deny);
				}				

				if (!getFile && !flagPublished) {
					test = LambdaGenerator.FileTypeOnlyPublished(".btw", test);
				}

			}

			if (flagPublished) {
				//Only show files with workflow state
				var t = test;
				test = new Filter.Test(i => TestResult.Published | t.test(i));
			}
			if ((flags & ListingFlags.HideDeleted) != 0) {
				var t = test;
				test = new Filter.Test(i => (i.Entity.IsDeleted) ? Filter.TestResult.Deny : t.test(i));
			}
			return test;
		}
		
		private class LambdaGenerator{
			private static string extension(string name) {
				return Path.GetExtension(name);
			}

			public static Filter.Test FileTypeDeny(string ext, Filter.Test next){
				return new Filter.Test(i => (string.Compare(extension(i.Path), ext, true) == 0) ? Filter.TestResult.Deny : next.test(i) );
			}

			public static Filter.Test FileTypeOnlyPublished(string ext, Filter.Test next){
				return new Filter.Test(i => (string.Compare(extension(i.Path), ext, true) == 0) ? Filter.TestResult.Published |next.test(i) : next.test(i) );
			}
			

		}
        #endregion Filters

        #region File and folder listing
        /// <summary>
        /// Gets the history of a file.
        /// <para>
        /// The database supports storing multiple revisions of a given file with the same name, along with their history.  
        /// </para>
        /// <para>
        /// This method returns the history of the file, ignoring any alternate revisions which may have been created.
        /// The returned history is limited to properties which apply to all revisions; properties which may be unique to
        /// a single revision of the file are not included in the history list.
        /// </para>
        /// </summary>
        /// <param name="fileName">The name of the file for which to retrieve the history</param>
        /// <returns>A collection of VaultItems, as a result of the file history listing</returns>
        public static ReadOnlyCollection<VaultItem> GetFileHistory(string fileName) {
            return GetFileHistory(fileName, DefaultRequestedProperties());
        }

        public static ReadOnlyCollection<VaultItem> GetFileHistory(string fileName, IEnumerable<VaultItem.Property> requestedProperties) {
            ReadOnlyCollection<VaultItem> vi = null;
            try {
                if (!_security.HasPermissions(fileName, FileSystemPermission.Read)){
					return new ReadOnlyCollection<VaultItem>(new List<VaultItem>());
				}
				VString vs = new VString(fileName);
                vi = Repository.GetFileHistory(vs, requestedProperties, false);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
            return vi;
        }
        #endregion File and folder listing

        #region Revision History
        /// <summary>
        /// Gets the revision history of a file.
        /// <para>
        /// The database supports storing multiple revisions of a given file with the same name, along with their history.  
        /// </para>
        /// <para>
        /// This method returns the revision history of the file, showing all revisions of a given file with the same name.
        /// The returned revision history is limited to properties which apply to all revisions; properties which may be 
        /// unique to a single revision of the file are not included in the history list.
        /// </para>
        /// </summary>
        /// <param name="fileName">The name of the file for which to retrieve the revision history</param>
        /// <returns>A collection of VaultItems, as a result of the file revision history listing</returns>
        public static ReadOnlyCollection<VaultItem> GetFileRevisionHistory(string fileName) {
            return GetFileRevisionHistory(fileName, DefaultRequestedProperties());
        }

        public static ReadOnlyCollection<VaultItem> GetFileRevisionHistory(string fileName, IEnumerable<VaultItem.Property> requestedProperties) {
            ReadOnlyCollection<VaultItem> vi = null;
            try {
                if (!_security.HasPermissions(fileName, FileSystemPermission.ViewDeletedRevisions)) { // ensure it's an undelete sort of permission. This is probably a sane permission to check as a proxy for getting
					return new ReadOnlyCollection<VaultItem>(new List<VaultItem>());
				}
				VString vs = new VString(fileName);
                vi = Repository.GetFileHistory(vs, requestedProperties, true);
				
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
            return vi;
        }
        #endregion Revision History

        #region Get operations
        public static void Get(string sourceFile, string fileSystemPath) {
            Get(sourceFile, fileSystemPath, null);
        }
        public static void Get(string sourceFile, string fileSystemPath, VaultItem criteria) {
            try {
				if (!_security.HasPermissions(sourceFile, FileSystemPermission.Read)) {
					return;
				}

				VString vs = new VString(sourceFile);
                VaultItem.Property[] requestedProperties = new VaultItem.Property[] {
                    VaultItem.Property.Path,
                    default(VaultItem.Property),
                    VaultItem.Property.Bytes,
                    VaultItem.Property.Size
                };

                VaultItem item = Repository.Get(vs, requestedProperties, criteria);
                if (item == null)
                    throw new VaultException(Resources.ErrorRevisionNotFound, VaultException.Code.RevisionNotFound);
                FileStream srcStream = new FileStream(fileSystemPath, FileMode.Create, FileAccess.Write, FileShare.None);
                try {
                    srcStream.Write(item.FileData, 0, item.Size);
                } finally {
                    if (srcStream != null) {
                        srcStream.Dispose();
                        srcStream = null;
                    }
                }
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        public static VaultItem Get(string path, params VaultItem.Property[] requestedProperties) {
            return Get(path, requestedProperties, null);
        }
        public static VaultItem Get(string path, IEnumerable<VaultItem.Property> requestedProperties) {
            return Get(path, requestedProperties, null);
        }
        public static VaultItem Get(string path, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria) {
            try {
                //No permissions check is made when no properties are requested, and thus no db is hit - but long-term could leak info about existence of files in secured folders.
				if (!HasPermissionsForParent(path,FileSystemPermission.ListDirectory)) {
					return null;
				}
				if (requestedProperties == null )
                    return Exists(path) ? new VaultItem() : null;
				if (requestedProperties.Contains(VaultItem.Property.Bytes)) {
                    if (!_security.HasPermissions(path, FileSystemPermission.Read)) {
						return null;
					}
                }
				//VString with clean path
                return Repository.Get(new VString(path), requestedProperties, criteria);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        public static VaultItem Get(int itemID, params VaultItem.Property[] requestedProperties) {
            return Get(itemID, requestedProperties, null);
        }
        public static VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties) {
            return Get(itemID, requestedProperties, null);
        }
        public static VaultItem Get(int itemID, IEnumerable<VaultItem.Property> requestedProperties, VaultItem criteria) {
            try {
                //No permissions check is made when no properties are requested, and thus no db is hit - but long-term could leak info about existence of files in secured folders.
                // add path to the properties that are requested, so we can apply the permissions check

                if (requestedProperties == null || !requestedProperties.Contains(VaultItem.Property.Path)) {
                    List<VaultItem.Property> temp= requestedProperties == null ? new List<VaultItem.Property>():new List<VaultItem.Property>(requestedProperties);
                    temp.Add(VaultItem.Property.Path);
                    requestedProperties = temp;
                }

                VaultItem vi = Repository.Get(itemID, requestedProperties, criteria);
                if (vi == null)
                    return null;
                string path = (string)vi[VaultItem.Property.Path];

                if (!HasPermissionsForParent(path, FileSystemPermission.ListDirectory))
                    return null;

                if (requestedProperties.Contains(VaultItem.Property.Bytes)) {
                    if (!_security.HasPermissions(path, FileSystemPermission.Read)) {
						return null;
					}
                }

                return vi;
            } catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Get operations

        #region Put operations
        public static void Put(string fileName, VaultItem transactionProperties) {
            Put(fileName, transactionProperties, PutFlags.None, null);
        }

        public static VaultItem Put(string fileName, VaultItem transactionProperties, PutFlags flags, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
                VString vPath = new VString(fileName);
                if (Exists(fileName)) {
                    //If the user is editing, and has less then this set of info, we want to let them through. We are relying on the fact that we got this far in the call, so we know they have permissions to be in the folder. Updating a file requires read permissions.
                    bool editMinimum = transactionProperties.Count == 1 && vPath.OptionType==VString.VStringOptionType.Transaction && transactionProperties.ContainsKey(VaultItem.Property.Comment);

                    if (!editMinimum && !_security.HasPermissions(fileName, FileSystemPermission.Write)) { // hacky, we should be doing this at a lower level, where the file details are getting to the db by binding name. This assumes a file found by a Vstring, and not a transactionId.

						return null;
					}
                }
                else {
                    if (!HasPermissionsForParent(fileName, FileSystemPermission.CreateChildren)) {
						return null;
					}
                }
                return Repository.Put(vPath, transactionProperties, flags, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }

        public static int EnableDraft(string fileName) {
            try {
				//all draft editing must be by an edit state person.
                if (!_security.HasPermissions(fileName, FileSystemPermission.Write)) {
					return 0;
				}
                VString vPath = new VString(fileName);
                return Repository.EnableDraft(vPath);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Put operations

        public static void Update(string fileName, Byte[] data) {
            try {
				if (!_security.HasPermissions(fileName, FileSystemPermission.Write)) {
					return;
				}
                var sPath = new VString(fileName);
                Repository.Update(sPath, data);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }

        #region Lock operations
        public static void Lock(string item) {
            Lock(item, null, null, null);
        }
        public static void Lock(string item, int? revisionNumber) {
            Lock(item, revisionNumber, null, null);
        }
        public static VaultItem Lock(string item, int? revisionNumber, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
				if (!_security.HasPermissions(item, FileSystemPermission.Write)) {
                    throw new VaultException("Couldn't lock vault object", VaultException.Code.PermissionDenied);
				}
                VString vPath = new VString(item);
                return Repository.Lock(vPath, true, revisionNumber, transactionProperties, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Lock operations

        #region Unlock operations
        public static void Unlock(string item) {
            Unlock(item, null, null);
        }
        public static VaultItem Unlock(string item, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
                VString vPath = new VString(item);
                //We need to know some things about the item now.
                VaultItem criteria = Repository.Get(vPath, new List<VaultItem.Property> {VaultItem.Property.LockedByUser,VaultItem.Property.Locked,VaultItem.Property.ItemID}, null);
                if (criteria == null)
                    throw new VaultException("Couldn't lock vault object", VaultException.Code.PermissionDenied);

                if (!criteria.Locked) {
                    return Get(criteria.ItemID, requestedProperties);
                }

				
				if (string.Compare(criteria.LockUser, WindowsIdentity.GetCurrent().Name) != 0) {
					if (!_security.HasPermissions(null, FileSystemPermission.None, SecurityPermission.ForceUnlock, null, null, null, true))
						throw new VaultException("Couldn't unlock vault object. The file has been checked out by another user.", VaultException.Code.PermissionDenied);
				}
				return Repository.Lock(vPath, false, null, transactionProperties, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Unlock operations
        
        #region Delete operations
        public static void Delete(string item, string comment) {
            VaultItem ti = new VaultItem();
            ti.Comment = comment;
            Delete(item, ti, DeleteFlags.Recursive, null);
        }
        public static VaultItem Delete(string item, VaultItem transactionProperties, DeleteFlags flags, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
				if (!_security.HasPermissions(item, FileSystemPermission.ViewDeletedRevisions)) {
					return null;
				}
                VString vPath = new VString(item);
                return Repository.Delete(vPath, transactionProperties, flags, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        public static void Undelete(string item, string comment) {
            VaultItem ti = new VaultItem();
            ti.Comment = comment;
            Undelete(item, ti, null);
        }
        public static VaultItem Undelete(string item, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
				if (!_security.HasPermissions(item, FileSystemPermission.ViewDeletedRevisions)) {
					return null;
				}
                VString vPath = new VString(item);
                return Repository.Undelete(vPath, transactionProperties, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }


        #endregion Delete operations

        #region Rename operations
        public static void Rename(string name, string newName, string comment) {
            VaultItem ti = new VaultItem();
            ti.Comment = comment;
            Rename(name, newName, ti, null);
        }
        // Rename a file
        public static VaultItem Rename(string name, string newName, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
				if (!_security.HasPermissions(name, FileSystemPermission.ViewDeletedRevisions)) {
					return null;
				}

				//Permissions to create new folders are also required, if applicable.
				if(!HasPermissionsForParent(newName, FileSystemPermission.ViewDeletedRevisions)){
					return null;
				}

                VString vName = new VString(name);
                VString vNewName = new VString(newName);
                return Repository.Rename(vName, vNewName, transactionProperties, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Rename operations

        #region Copy operations
        public static void Copy(string source, string destinationFolder, string comment) {
            VaultItem ti = new VaultItem();
            ti.Comment = comment;
            Copy(source, destinationFolder, ti, null);
        }
        public static VaultItem Copy(string source, string destinationFolder, VaultItem transactionProperties, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
				if (!_security.HasPermissions(source, FileSystemPermission.Read)) {
					return null;
				}
				if (!_security.HasPermissions(destinationFolder, FileSystemPermission.ViewDeletedRevisions)) {
					return null;
				}
                VString vSource = new VString(source);
                VString vDestinationFolder = new VString(destinationFolder);
                return Repository.Copy(vSource, vDestinationFolder, transactionProperties, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Copy operations

        #region Rollback operations
        public static void Rollback(string fileName, string comment, int? stateId) {
            VaultItem ti = new VaultItem();
            ti.Comment = comment;
            Rollback(fileName, ti, stateId, null);
        }
        public static VaultItem Rollback(string fileName, VaultItem transactionProperties, int? stateId, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
				if (!_security.HasPermissions(fileName, FileSystemPermission.ViewDeletedRevisions)) {
					return null;
				}
                VString vSource = new VString(fileName);
                return Repository.Rollback(vSource, transactionProperties, stateId, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Rollback operations

        #region MakeDirectory operations
        public static void MakeDirectory(string newDirectoryName) {
            try {
                if (!HasPermissionsForParent(newDirectoryName, FileSystemPermission.ViewDeletedRevisions)) {
					return;
				}
                VString vPath = new VString(newDirectoryName);
                Repository.CreateDirectory(vPath, null);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        public static VaultItem MakeDirectory(string newDirectoryName, IEnumerable<VaultItem.Property> requestedProperties) {
            try {
                if (!HasPermissionsForParent(newDirectoryName, FileSystemPermission.ViewDeletedRevisions)) {
					return null;
				}
                VString vPath = new VString(newDirectoryName);
                return Repository.CreateDirectory(vPath, requestedProperties);
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion MakeDirectory operations

        public static bool Exists(string item) {
            return Exists(item, null, false);
        }

        public static bool Exists(string item, VaultItem criteria) {
            return Exists(item, criteria, false);
        }

        private static bool Exists_NoSecurityCheck(string item) {
            return Exists(item, null, true);
        }

        private static bool Exists(string item, VaultItem criteria, bool skipSecurityCheck) {
            if (NodeString.IsRoot(item)) // always exists
                return true;
            try {
                VString vPath = new VString(item);
                if (!Repository.Exists(vPath, criteria) || (!skipSecurityCheck && !HasPermissionsForParent(item, FileSystemPermission.ListDirectory)))
                    return false;
            }catch {
                return false;
            }

            return true;
        }

        #region Purge Operations
        public static void Purge(string item) {
            try {
                if (!_security.HasPermissions(item, FileSystemPermission.ViewDeletedRevisions)) {
					return;
				}
                VString vPath = new VString(item);
                Repository.Purge(vPath);
            } catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }

        public static void PurgeDeleted() {
            try {
                Repository.PurgeDeleted();
            } catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }

        public static void PurgeAll() {
            try {
                Repository.PurgeAll();
            } catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion
        #region Capture/Restore
        internal static void Capture(string xmlFile) {
            try {
                Repository.Capture(xmlFile);
            } catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }

        internal static void Restore(string xmlFile) {
            try {
                Repository.Restore(xmlFile);
            } catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion Capture restore

        #region Connect and Disconnect
        public static void Connect() {
            //This function gets called to allow the method to connect to the specific Vault.
            try {
                Repository.Connect();
            } catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }

        public static string GetConnectionString() {
            try {
                return Repository.GetConnectionString();
            }catch (Exception ex) {
                HandleException(ex);
                throw;
            }
        }
        #endregion

        public static void SetCulture(System.Globalization.CultureInfo culture) {
            Repository.CultureInfo = culture;
        }

        public static string GetPermissions(string path) {
            if (NodeString.IsRoot(path))
                path = NodeString.RootNodePath;
            return Repository.GetPermissions(new VString(path));
        }

        public static string GetInheritedPermissions(string path) {
            if (NodeString.IsRoot(path))
                path = NodeString.RootNodePath;
            else if (!Exists_NoSecurityCheck(path) && string.Compare(path, NodeString.RootNodePath) != 0)
                return "D:"; // invalid path or path doesn't exist

            FileSystemSecurity ds = new DirectorySecurity();
            NodeString np = new NodeString(path);
            while (np.Segments > 0) {
                if (!Vault.AddAccessRules(ds, Vault.GetPermissions(np.ToString())))
                    break;
                np.Remove();
            }

            if (np.Segments == 0)
                Vault.AddAccessRules(ds, Vault.GetPermissions(NodeString.RootNodePath));

            return ds.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
        }

        public static string GetParentPath(string path) {
            if (NodeString.IsRoot(path))
                return null;
            NodeString np = new NodeString(path);
            np.Remove();
            return np.ToString();
        }

        public static void SetPermissions(string path, string permissions) {
            bool isRoot = NodeString.IsRoot(path);
            if (isRoot)
                path = NodeString.RootNodePath;

            VaultSecurityExtraDetails details = new VaultSecurityExtraDetails();
			var query = new List<SecurityManager.FileSecurityQuery>();
			//We need to be able to change the permissions on this object
			query.Add( new SecurityManager.FileSecurityQuery(path, (uint)FileSecurityFlags.ChangePermissions)); 
			

			if (!isRoot) {
				//We need to be able to change the permissions on the parent item
				var np = new NodeString(path);
				np.Remove();
				query.Add(new SecurityManager.FileSecurityQuery(np.Path, (uint)FileSecurityFlags.ChangePermissions));
			}


            if (! (VaultSecurityContext.Instance.HasPermissions(null, FileSystemPermission.None, SecurityPermission.None, query, null, details, false) 
				|| details.fileQuery[0].allowed == details.fileQuery[0].requested
				|| (details.fileQuery.Count > 1 && details.fileQuery[1].allowed == details.fileQuery[1].requested ))){

					if (!VaultSecurityContext.Instance.HasPermissions(null, FileSystemPermission.None, SecurityPermission.ForceUnlock, null, null, null, false)) {
						return;
					}
			}

			Repository.SetPermissions(new VString(path), permissions);
        }

        private static void HandleException(Exception ex) {
            Settings settings = new Settings();
            if (settings.ShowExceptionMessages) {
                string caption = "Vault Interface Library";
                StringBuilder message = new StringBuilder();
                message.Append(ex.Message);
                message.Append("\n\n");
                message.Append(ex.StackTrace);
                MessageBox.Show(message.ToString(), caption);
            }
        }

        public static bool IsSdk {
            set {
                SecuritySupport.ValidationEnabled = value;
            }
        }

        public static void ValidateRunPermission() {
            SecuritySupport.ValidatePermission(SecurityPermission.VaultRun);
        }

#region security Helpers
        // static so it can be utilized by DatabaseSecurity module
        public static bool AddAccessRules(FileSystemSecurity accumulatedSecurity, string sddl) {
            if (sddl==null || sddl.Length == 0)
                return true;

            bool inheritable = sddl[0] == 'I';
            if (sddl[0]=='I')
                sddl = sddl.Substring(1);
            if (sddl == "D:")
                return inheritable;

            FileSystemSecurity ds = new DirectorySecurity();
            ds.SetSecurityDescriptorSddlForm(sddl);

            AuthorizationRuleCollection acl = ds.GetAccessRules(true, true, typeof(SecurityIdentifier));
            foreach (FileSystemAccessRule rule in acl) {
                accumulatedSecurity.AddAccessRule(rule);
            }
            return inheritable;
        }

		/// <summary>
		/// sets the query objects sddl properties to appropriately inherited permission strings.
		/// </summary>
		/// <param name="query"></param>
		/// <returns></returns>
		public static List<SecurityManager.FileSecurityQuery> GetSDDL(List<SecurityManager.FileSecurityQuery> query) {
			foreach (SecurityManager.FileSecurityQuery q in query) {
				q.sddl = GetInheritedPermissions(q.path);
			}
			return query;
		}
		#endregion
		#region external security helpers

		private static bool HasPermissionsForParent(string path, FileSystemPermission permissions) {
			var np = new NodeString(path);
			if (np.IsRoot()) return true; // we're at root; no parent to consider
			np.Remove(); // get rid of the last section of the path

			return _security.HasPermissions(np.ToString(), permissions, SecurityPermission.None, null, null, null, false);
		}
		#endregion
		#region security delegation
		public static void DisableSecurityCaching() {
			_security = VaultSecurityNoOverride.Instance;
		}
		/// <summary>
		/// Internal use only, exposed as hack by VaultPropertyPageSecurity. Use with caution.
		/// </summary>
		/// <returns></returns>
		public static IVaultSecurityContext GetSecurityContext() {
			return _security;
		}
		#endregion
    }
}
