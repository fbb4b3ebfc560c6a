/*
 * Turns a document library plus a relative folder into a checked repository path and builds what
 * the print portal's browse pages show: a breadcrumb trail, the list of folders and label files,
 * and the child nodes of two DevExpress virtual tree views. The constructor validates the path
 * once, and the instance methods check IsValid or DocumentLibrary before reading storage. Storage
 * is read inside a CurrentUserImpersonator scope, so folder existence, listings and library
 * visibility follow the requesting user. The static tree callbacks read route values and cast
 * HttpContext.Current.Handler, so they need an MVC request.
 */
using DevExpress.Web;
using Seagull.Repository;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Properties;
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Web.Mvc;
using RepositoryPath = Seagull.Repository.Path;

namespace Seagull.Web.BarTender.PrintPortal
{
    public class RepositoryProvider
    {
        public string RootRepositoryPath { get; private set; }
        public string RelativeFolderPath { get; private set; }
        public DocumentLibrary DocumentLibrary { get; private set; }
        public string FileFilter { get; private set; }
        public string FullPath { get; private set; }
        public bool IsValid { get; private set; }
        public string UserFacingErrorMessage { get; private set; }

        public AdminSettings AdminSettings { get; private set; }
        public UserSetting UserSettings { get; private set; }

        /// <summary>
        /// A null library means the multi-library root view: IsValid is set true and every other
        /// property stays null, which GetBrowserItems uses to list libraries instead of a folder.
        /// Otherwise three checks run in order, each only if the previous one passed: the folder
        /// exists, the combined path lies under the library root, and the library is visible to the
        /// impersonated user. A failure leaves IsValid false, with the same user-facing message
        /// naming FullPath.
        /// </summary>
        public RepositoryProvider(DocumentLibrary library, string relativeFolderPath, AdminSettings adminSettings, UserSetting userSettings)
        {
            if (library == null)
            {
                IsValid = true;  // This is the root or "multiple library" repository
                return;
            }

            AdminSettings = adminSettings;
            UserSettings = userSettings;
            DocumentLibrary = library;
            RootRepositoryPath = Utility.SanitizeRepositoryPathString(library.Location, true);
            RelativeFolderPath = Utility.SanitizeRepositoryPathString(relativeFolderPath, false);
            // A library with no filter string has its files matched against *.btw.
            FileFilter = string.IsNullOrEmpty(library.FilterString) ? "*.btw" : library.FilterString;
            // An empty relative path means the library root itself; otherwise the relative part is
            // joined to the root and the result is sanitized again.
            FullPath = string.IsNullOrEmpty(RelativeFolderPath) ? RootRepositoryPath :
                                                                  Utility.SanitizeRepositoryPathString(RepositoryPath.Combine(RootRepositoryPath, RelativeFolderPath), true);
            using (var impersonator = new CurrentUserImpersonator())
            {
                var folder = RepositoryFolder.FromPath(FullPath);
                IsValid = folder.Exists();
                if (!IsValid)
                {
                    UserFacingErrorMessage = String.Format(Resources.ErrorFileDoesntExist, FullPath);
                    Log.Error("Path does not exist: {0}", FullPath);
                }
                // Runs only when a relative path was supplied, since the root trivially contains
                // itself. It rejects a combined path whose segments no longer lie under the
                // library root.
                if (IsValid && !string.IsNullOrEmpty(RelativeFolderPath))
                {
                    var fullRepositoryPath = new RepositoryPath(FullPath);
                    var rootRepositoryPath = new RepositoryPath(RootRepositoryPath);
                    IsValid = fullRepositoryPath.Contains(rootRepositoryPath);
                    if (!IsValid)
                    {
                        UserFacingErrorMessage = String.Format(Resources.ErrorFileDoesntExist, FullPath);
                        Log.Error("Repository {0} from ID {1} does not contain {2}", library.Name, library.Id, FullPath);
                    }
                }
                if (IsValid)
                {
                    // With no impersonated identity the visibility check is skipped and the path
                    // stays valid.
                    if (impersonator.Identity != null)
                    {
                        IsValid = DocumentLibrary.IsVisibleToUser(impersonator.Identity);
                        if (!IsValid)
                        {
                            UserFacingErrorMessage = String.Format(Resources.ErrorFileDoesntExist, FullPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the trail from the library name down to the current folder. It walks parent
        /// directories up from FullPath, stopping at the root or at a parent no longer under it,
        /// and then reverses the list. For example, FullPath root/Sales/Q1 first gives [Q1, Sales,
        /// library name], and after Reverse [library name, Sales, Q1], each item carrying its path
        /// relative to the root. The root view and invalid paths give an empty list, and the
        /// library root itself gives only the library name.
        /// </summary>
        public List<BreadcrumbItem> GetBreadcrumbDirectoryList()
        {
            var list = new List<BreadcrumbItem>();

            if (!IsValid || DocumentLibrary == null)
            {
                return list;
            }

            var fullRepositoryPath = new RepositoryPath(FullPath);
            var rootRepositoryPath = new RepositoryPath(RootRepositoryPath);
            if (rootRepositoryPath.Equals(fullRepositoryPath))
            {
                list.Add(new BreadcrumbItem(string.Empty, DocumentLibrary.LibraryDisplayName));
                return list;
            }

            // The relative path comes from removing the root's text from the full path and then
            // sanitizing the remainder.
            var relativeParentPath = Utility.SanitizeRepositoryPathString(fullRepositoryPath.ToString().Replace(rootRepositoryPath.ToString(), ""), false);
            list.Add(new BreadcrumbItem(relativeParentPath, RepositoryPath.GetFileName(FullPath)));

            for (var folderPath = fullRepositoryPath.ParentDirectory; folderPath != null && folderPath.Contains(rootRepositoryPath); folderPath = folderPath.ParentDirectory)
            {
                if (folderPath.Equals(rootRepositoryPath))
                {
                    break;
                }
                var relativeFolderPath = Utility.SanitizeRepositoryPathString(folderPath.ToString().Replace(rootRepositoryPath.ToString(), ""), false);
                list.Add(new BreadcrumbItem(relativeFolderPath, RepositoryPath.GetFileName(folderPath.ToString())));
            }
            list.Add(new BreadcrumbItem(string.Empty, DocumentLibrary.LibraryDisplayName));
            list.Reverse();
            return list;
        }

        /// <summary>
        /// Same as the two-argument overload with an empty search string.
        /// </summary>
        public List<RepositoryBrowserItem> GetBrowserItems(bool showFolders)
        {
            return GetBrowserItems(string.Empty, showFolders);
        }

        /// <summary>
        /// Works in two modes. With no DocumentLibrary it lists every library the user can see and
        /// whose location exists; otherwise it lists the current folder's subfolders (when
        /// showFolders is set) followed by its label files. A null regex from
        /// RegexFromWildcardString is treated as no filter.
        /// </summary>
        public List<RepositoryBrowserItem> GetBrowserItems(string searchText, bool showFolders)
        {
            var thumbnailPhysicalPath = HttpContext.Current.Server.MapPath("~/Content/Cache/Thumbnail/");
            var items = new List<RepositoryBrowserItem>();
            var searchFilter = Utility.RegexFromWildcardString(searchText);
            var fileFilter = Utility.RegexFromWildcardString(FileFilter);
            if (DocumentLibrary == null)
            {
                using (var impersonator = new CurrentUserImpersonator())
                {
                    var libraryManager = new DocumentLibraryManager();

                    foreach (var library in libraryManager)
                    {
                        // In the root view the search text is matched against each library's
                        // trimmed display name.
                        if (searchFilter != null && !searchFilter.IsMatch(library.LibraryDisplayName.Trim()))
                        {
                            continue;
                        }

                        if (impersonator.Identity != null)
                        {
                            if (!library.IsVisibleToUser(impersonator.Identity))
                            {
                                continue;
                            }
                        }

                        var rootFolderAccessible = false;
                        // A library whose location throws on access is logged and skipped, like
                        // one that does not exist, so one broken library does not fail the whole
                        // listing.
                        try
                        {
                            var browserRootFolder = RepositoryFolder.FromPath(library.Location);

                            rootFolderAccessible = browserRootFolder.Exists();
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e, "Library {0} is not valid for user {1}", library.LibraryDisplayName, impersonator.UserName);
                            rootFolderAccessible = false;
                        }

                        if (!rootFolderAccessible)
                        {
                            continue;
                        }

                        var item = new RepositoryBrowserItem(library.LibraryDisplayName, library.Location, thumbnailPhysicalPath, "~/Content/Cache/Thumbnail/");
                        items.Add(item);
                    }
                }

                return items;
            }

            // An invalid path yields an empty list rather than an exception.
            if (!IsValid)
            {
                return items;
            }

            using (var impersonator = new CurrentUserImpersonator())
            {
                var folder = RepositoryFolder.FromPath(FullPath);


                if (showFolders)
                {
                    foreach (RepositoryFolder subfolder in folder.GetFolders())
                    {
                        // search filter
                        if (searchFilter != null && !searchFilter.IsMatch(subfolder.Name.Trim()))
                        {
                            continue;
                        }

                        {
                            // hidden segment filter
                            var visible = true;
                            // A folder is hidden when its lowercased, trimmed name equals a listed
                            // segment exactly; a partial match stays visible.
                            foreach (var hiddenSegment in Utility.GetHiddenSegmentsList())
                            {
                                if (subfolder.Name.ToLowerInvariant().Trim() == hiddenSegment)
                                {
                                    visible = false;
                                    break;
                                }
                            }
                            if (!visible)
                            {
                                continue;
                            }
                        }

                        // Counting children lists each subfolder's own folders and files, so every
                        // visible subfolder costs two extra storage reads.
                        var subFolderCount = subfolder.GetFolders().Count;
                        var fileCount = subfolder.GetFiles().Count;

                        var i = new RepositoryBrowserItem(subfolder, DocumentLibrary.LibraryDisplayName, fileCount, subFolderCount, thumbnailPhysicalPath, "~/Content/Cache/Thumbnail/");
                        // RelativePath is the sanitized full name with the library root's text
                        // removed; for example, root/Sales gives Sales.
                        i.RelativePath = Utility.SanitizeRepositoryPathString(Utility.SanitizeRepositoryPathString(subfolder.FullName, true).Replace(RootRepositoryPath, ""), false);

                        items.Add(i);
                    }
                }

                foreach (RepositoryFile file in folder.GetFiles())
                {
                    if (fileFilter != null && !fileFilter.IsMatch(file.Name))
                    {
                        continue;
                    }

                    if (searchFilter != null && !searchFilter.IsMatch(file.Name))
                    {
                        continue;
                    }

                    // Files must also end in .btw, compared case-insensitively, whatever
                    // FileFilter says. A custom library filter can therefore narrow the list but
                    // cannot add other file types.
                    if (!file.FullName.ToLowerInvariant().EndsWith(".btw"))
                    {
                        // Not a label file
                        continue;
                    }

                    var i = new RepositoryBrowserItem(file, DocumentLibrary.LibraryDisplayName, thumbnailPhysicalPath, "~/Content/Cache/Thumbnail/");
                    i.RelativePath = Utility.SanitizeRepositoryPathString(Utility.SanitizeRepositoryPathString(file.FullName, true).Replace(RootRepositoryPath, ""), false);
                    items.Add(i);
                }
            }

            return items;
        }

        /// <summary>
        /// DevExpress virtual-mode callback for the folder navigator. An empty NodeName asks for
        /// the top level, which is one node per accessible library; any other name is passed to
        /// GetTreeViewListFromNodeName to list that node's subfolders. The RootFolderName and
        /// RelativePath route values decide which nodes start expanded.
        /// </summary>
        public static void FolderBrowserVirtualModeCreateChildren(TreeViewVirtualModeCreateChildrenEventArgs args)
        {
            var adminSettings = new AdminSettingsFactory();
            var settingsFromDB = adminSettings.CurrentSettings;
            var handler = (MvcHandler)HttpContext.Current.Handler;

            var rootName = string.Empty;
            if (handler.RequestContext.RouteData.Values["RootFolderName"] != null)
            {
                rootName = (string)handler.RequestContext.RouteData.Values["RootFolderName"];
            }
            var currentRelativePath = Utility.SanitizeRepositoryPathString((string)handler.RequestContext.RouteData.Values["RelativePath"], false);

            var libraryManager = new DocumentLibraryManager();
            if (!string.IsNullOrEmpty(args.NodeName))
            {
                args.Children = GetTreeViewListFromNodeName(libraryManager, args.NodeName, currentRelativePath, settingsFromDB);
            }
            else
            {
                var nodes = new List<TreeViewVirtualNode>();

                // Library access is checked inside the impersonation scope and stored as (library,
                // hasChildren) pairs; the nodes are built afterwards, outside that scope.
                var accessibleLibraries = new List<Tuple<DocumentLibrary, bool>>();
                using (var impersonator = new CurrentUserImpersonator())
                {
                    foreach (var library in libraryManager)
                    {
                        if (impersonator.Identity != null &&
                            !library.IsVisibleToUser(impersonator.Identity))
                        {
                            continue;
                        }

                        var accessibleFolder = false;
                        var hasChildren = false;

                        try
                        {
                            var browserRootFolder = RepositoryFolder.FromPath(library.Location);

                            if (browserRootFolder.Exists())
                                {
                                accessibleFolder = true;
                                var children = browserRootFolder.GetFolders();
                                // A library with no subfolders becomes a leaf, so the tree shows
                                // no expand control for it.
                                hasChildren = children != null && children.Count > 0;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e, "Library {0} is not valid for user {1}", library.Name, impersonator.UserName);

                            accessibleFolder = false;
                            hasChildren = false;
                        }

                        if (accessibleFolder)
                        {
                            accessibleLibraries.Add(new Tuple<DocumentLibrary, bool>(library, hasChildren));
                        }
                    }
                }

                foreach (var accessibleLibraryInfo in accessibleLibraries)
                {
                    var library = accessibleLibraryInfo.Item1;
                    var libraryHasChildren = accessibleLibraryInfo.Item2;

                    // The library display name serves as both node name and text, which is why
                    // child node names begin with it followed by a slash.
                    var rootNode = new TreeViewVirtualNode(library.LibraryDisplayName, library.LibraryDisplayName,
                                                           string.Empty, GetFolderBrowserURL(library.LibraryDisplayName, string.Empty))
                        {
                            IsLeaf = !libraryHasChildren
                        };
                    var dataItemRelativeURL = "~/Content/Cache/Thumbnail/";
                    var dataItemAbsolutePath = HttpContext.Current.Server.MapPath(dataItemRelativeURL);

                    var browserItem = new RepositoryBrowserItem(library.LibraryDisplayName, library.Location,
                                                                dataItemAbsolutePath, dataItemRelativeURL);
                    var urlHelper = new UrlHelper(handler.RequestContext);
                    // Folder icons are attached only when the admin setting enables them.
                    if (settingsFromDB.ShowFolderIconsInFolderNavigator)
                    {
                        rootNode.DataItem = urlHelper.Content(browserItem.RelativeThumbnailPath);
                    }
                    // Only the library named in the current route opens expanded.
                    rootNode.Expanded = !string.IsNullOrEmpty(rootName) && rootName == library.LibraryDisplayName;
                    
                    nodes.Add(rootNode);
                }

                args.Children = nodes;
            }
        }

        /// <summary>
        /// Node names take the form display name, slash, relative path, such as
        /// Labels/Shipping/Boxes; a name with no slash is a library itself. Returns an empty list
        /// when the library name is empty or unknown, the library is not visible to the user, or
        /// the resolved folder falls outside the library. The subfolder listing and child checks
        /// run under impersonation; nodes are then built from the collected folders and the lookup
        /// after that scope ends.
        /// </summary>
        private static List<TreeViewVirtualNode> GetTreeViewListFromNodeName(DocumentLibraryManager libraryManager, string nodeName, string currentRelativePath, AdminSettings adminSettings)
        {
            var nodes = new List<TreeViewVirtualNode>();
            var isFirstLevel = !nodeName.Contains("/");

            var libraryName = isFirstLevel ? nodeName : nodeName.Substring(0, nodeName.IndexOf('/'));
            if (String.IsNullOrEmpty(libraryName))
            {
                Log.Error("Failed to find library name");
                return nodes;
            }
            var library = libraryManager.GetLibraryByName(libraryName);
            if (library == null)
            {
                Log.Error("Did not find library matching name {0}", libraryName);
                return nodes;
            }
            
            var visibleSubFolders = new RepositoryFolderCollection();
            var folderHasChildrenLookup = new Dictionary<string, bool>();
            var rootFolderPath = string.Empty;

            using (var impersonator = new CurrentUserImpersonator())
            {
                if (impersonator.Identity != null)
                {
                    if (!library.IsVisibleToUser(impersonator.Identity))
                    {
                        Log.Error("User {0} does not have access to root folder {1}", impersonator.UserName, library.LibraryDisplayName);
                        return nodes;
                    }
                }

                rootFolderPath = Utility.SanitizeRepositoryPathString(library.Location, true);
                // For Labels/Shipping/Boxes with display name Labels, removing the first seven
                // characters leaves Shipping/Boxes.
                var nodeRelativePath = isFirstLevel ? string.Empty : nodeName.Remove(0, library.LibraryDisplayName.Length + 1);
                var folderFullPath = isFirstLevel ? rootFolderPath : Utility.SanitizeRepositoryPathString(RepositoryPath.Combine(rootFolderPath, Utility.SanitizeRepositoryPathString(nodeRelativePath, false)), true);
                // RepositoryPath.Contains compares segments and does not resolve "..", so those are refused here.
                if (!isFirstLevel && (!new RepositoryPath(folderFullPath).Contains(new RepositoryPath(rootFolderPath)) || Array.IndexOf(nodeRelativePath.Split('/', '\\'), "..") >= 0))
                {
                    Log.Error("Repository {0} from ID {1} does not contain {2}", library.Name, library.Id, folderFullPath);
                    return nodes;
                }
                var folder = RepositoryFolder.FromPath(folderFullPath);

                foreach (RepositoryFolder subFolder in folder.GetFolders())
                {
                    // hidden segment filter
                    var visible = true;
                    foreach (var hiddenSegment in Utility.GetHiddenSegmentsList())
                    {
                        if (subFolder.Name.ToLowerInvariant().Trim() == hiddenSegment)
                        {
                            visible = false;
                            break;
                        }
                    }
                    if (!visible)
                    {
                        continue;
                    }

                    visibleSubFolders.Add(subFolder);
                }

                foreach (var visibleSubFolder in visibleSubFolders)
                {
                    // Keyed by full name, so the node-building loop below can set IsLeaf without
                    // reading storage again.
                    folderHasChildrenLookup[visibleSubFolder.FullName] = visibleSubFolder.GetFolders().Count > 0;
                }
            }

            foreach (var folder in visibleSubFolders)
            {
                // First-level children use just the folder name; deeper ones strip the library
                // root's text from the full name to get a path relative to the library.
                var relativePath = isFirstLevel ? folder.Name : Utility.SanitizeRepositoryPathString(folder.FullName.Replace(rootFolderPath, ""), false);
                var relativeName = library.LibraryDisplayName + "/" + relativePath;
                var node = new TreeViewVirtualNode(relativeName, folder.Name, string.Empty, GetFolderBrowserURL(library.LibraryDisplayName, relativePath));
                var dataItemRelativeURL = "~/Content/Cache/Thumbnail/";
                var dataItemAbsolutePath = HttpContext.Current.Server.MapPath(dataItemRelativeURL);
                var browserItem = new RepositoryBrowserItem(folder, folder.Name, 0, 0, dataItemAbsolutePath, dataItemRelativeURL);
                var handler = (MvcHandler)HttpContext.Current.Handler;
                var urlHelper = new UrlHelper(handler.RequestContext);
                if (adminSettings.ShowFolderIconsInFolderNavigator)
                {
                    node.DataItem = urlHelper.Content(browserItem.RelativeThumbnailPath);
                }
                node.IsLeaf = !folderHasChildrenLookup[folder.FullName];
                // A node opens when the current route's relative path starts with its own, so the
                // tree unfolds down to the folder being browsed.
                node.Expanded = !string.IsNullOrEmpty(currentRelativePath) && currentRelativePath.StartsWith(relativePath);

                nodes.Add(node);
            }
            return nodes;
        }

        /// <summary>
        /// Builds the Browse action URL in the PrintPortal area and turns encoded backslashes (%5C)
        /// back into forward slashes, so the relative path reads as URL segments.
        /// </summary>
        private static string GetFolderBrowserURL(string rootFolderName, string relativePath)
        {
            var handler = (MvcHandler)HttpContext.Current.Handler;
            var urlHelper = new UrlHelper(handler.RequestContext);
            return urlHelper.Action("Default", "Browse", new {area="PrintPortal", RootFolderName = rootFolderName, RelativePath = Utility.SanitizeRepositoryPathString(relativePath, false) }).Replace("%5C", "/");
        }

        public static void RootFolderBrowserVirtualModeCreateChildren(TreeViewVirtualModeCreateChildrenEventArgs args)
        {
            var nodes = new List<TreeViewVirtualNode>();
            if (string.IsNullOrEmpty(args.NodeName))
            {
                // the root BarTender site
                using (new CurrentUserImpersonator())
                {
                    var rootPath = HttpContext.Current.Server.MapPath("~").TrimEnd(new char[] { '\\' });
                    var rootName = System.IO.Path.GetFileName(rootPath);
                    // The root's node name is a single backslash; once trimmed below, it resolves
                    // back to the site root.
                    var rootNode = new TreeViewVirtualNode("\\", rootName);
                    rootNode.IsLeaf = System.IO.Directory.GetDirectories(rootPath).Length == 0;
                    rootNode.Image.Url = "~/Content/Images/folder-verysmall.png";
                    nodes.Add(rootNode);

                    // A failure to read the Librarian root is logged and that root node is left
                    // out, while the site root node is still returned.
                    if (Utility.IsLibrarianInstalled())
                    {
                        try
                        {
                            var libFolder = RepositoryFolder.FromPath("lib://");
                            var libFolders = libFolder.GetFolders();
                            var libRootNode = new TreeViewVirtualNode("lib://", Resources.Librarian);
                            libRootNode.IsLeaf = libFolders == null || libFolders.Count == 0;
                            libRootNode.Image.Url = "~/Content/Images/Librarian.png";
                            nodes.Add(libRootNode);
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e, "Failed to access Librarian root folder.");
                        }
                    }

                }
            }
            else
            {
                // Not the root or Librarian folder
                var impersonator = new CurrentUserImpersonator();
                try
                {
                    if (args.NodeName.StartsWith("lib://"))
                    {
                        try
                        {
                            // The Librarian root
                            var libraryFolder = RepositoryFolder.FromPath(args.NodeName);

                            foreach (RepositoryFolder subFolder in libraryFolder.GetFolders())
                            {
                                var node = new TreeViewVirtualNode(subFolder.FullName, subFolder.Name);
                                var children = subFolder.GetFolders();
                                node.IsLeaf = children == null || children.Count == 0;
                                node.Image.Url = "~/Content/Images/folder-verysmall.png";
                                nodes.Add(node);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Exception(e, "Failed to access {0}", args.NodeName);
                        }
                    }
                    else
                    {
                        // Normal directory
                        var siteRootPath = System.IO.Path.GetFullPath(HttpContext.Current.Server.MapPath("~"));
                        // Node names are site-relative paths. The leading backslash is trimmed so
                        // Combine does not treat the name as rooted, and GetFullPath resolves any
                        // .. segments before the containment check.
                        var dir = System.IO.Path.GetFullPath(System.IO.Path.Combine(siteRootPath, args.NodeName.TrimStart('\\')));
                        // A path outside the site root is logged and yields no children.
                        if (!IsWithinFolder(dir, siteRootPath))
                        {
                            Log.Error("Path {0} is outside of the site root", args.NodeName);
                        }
                        else
                        {
                            var subDirs = System.IO.Directory.GetDirectories(dir);
                            foreach (var subDir in subDirs)
                            {
                                // Child node names are paths relative to the site root; for
                                // example, site\Content\Images becomes Content\Images, so the next
                                // expansion can feed it back through the combine above.
                                var relativePath = subDir.Replace(HttpContext.Current.Server.MapPath("~"), string.Empty).TrimStart(new char[] { '\\' });
                                var node = new TreeViewVirtualNode(relativePath, System.IO.Path.GetFileName(subDir.TrimEnd(new char[] { '\\' })));
                                node.IsLeaf = System.IO.Directory.GetDirectories(subDir).Length == 0;
                                node.Image.Url = "~/Content/Images/folder-verysmall.png";
                                nodes.Add(node);
                            }
                        }
                    }

                }
                finally
                {
                    // The impersonator is disposed in finally, so impersonation ends even if a
                    // listing throws.
                    if (impersonator != null)
                    {
                        impersonator.Dispose();
                    }
                }
            }

            args.Children = nodes;
        }

        /// <summary>
        /// Compares both paths with exactly one trailing backslash each, ignoring case. So
        /// C:\site\a is inside C:\site but C:\site2 is not, and a folder counts as within itself.
        /// </summary>
        private static bool IsWithinFolder(string fullPath, string baseFolder)
        {
            var basePath = baseFolder.TrimEnd('\\') + "\\";
            var candidatePath = fullPath.TrimEnd('\\') + "\\";
            return candidatePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
