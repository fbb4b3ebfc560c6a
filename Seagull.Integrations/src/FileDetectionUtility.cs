/*
 * Finds files in repository folders for two kinds of actions, file trigger integrations and
 * wait-for-file actions, and checks those actions' filter and scan folder settings. GetFilterRegex
 * turns a filter into a Regex, and GetSortedFileList hands it to the recursive GetFiles. GetFiles
 * fills one shared collection with matches and uses one shared set of visited folder names to skip
 * repeats. The results are sorted and returned as full names. CheckFileCondition rechecks a single
 * detected file's size and age, and the Validate methods throw InvalidIntegrationActionException
 * with a message chosen by the action's type.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using Seagull.Repository;
using Seagull.Repository.FileTargets;
using Seagull.Framework;
using Seagull.Framework.Collections;
using Seagull.Framework.Logging;
using Seagull.Framework.Data.Storage;
using Seagull.Data.Core.Configuration;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations
{
    internal class FileDetectionUtility
    {
        /// <summary>
        /// Used only as the limit value in the too-long scan folder message that ValidateScanFolder
        /// raises.
        /// </summary>
        public static readonly Int32 MaxDirectoryLength = 248;
        public static readonly Int32 MaxPathLength = 260;

        /// <summary>
        /// A RegularExpression filter is used as given, so case sensitivity is up to the pattern
        /// itself. Wildcard and any other value are escaped, then each * becomes .* and each ?
        /// becomes a single dot, and the result is anchored and made case-insensitive. For example,
        /// "*.txt" escapes to \*\.txt and becomes (?i)^.*\.txt$, which matches "Report.TXT" but not
        /// "a.txt.bak".
        /// </summary>
        internal static Regex GetFilterRegex(string filter, FilterType filterType)
        {
            switch (filterType)
            {
                case FilterType.RegularExpression:

                    return new Regex(filter);

                case FilterType.Wildcard:
                default:

                    return new Regex("(?i)^" + Regex.Escape(filter).Replace("\\*", ".*").Replace("\\?", ".") + "$");
            }
        }

        /// <summary>
        /// Returns null in two cases: when actionObject is neither a FileTriggerIntegration nor a
        /// WaitForFileAction, and when the scan throws. In the second case a warning is written
        /// first. A file named tokenFileName, compared case-insensitively, is left out in every
        /// folder scanned.
        /// </summary>
        internal static List<String> GetSortedFileList(ActionContext actionContext, 
                                                       RepositoryFolder folder,
                                                       Regex filterRegex,
                                                       Boolean includeSubFolders, 
                                                       List<SortOrderItem> sortOrderItemList, 
                                                       IntegrationAction actionObject,
                                                       CancellationToken cancelToken,
                                                       String tokenFileName = null)
        {
            WaitForFileAction waitForFileAction = actionObject as WaitForFileAction;
            FileTriggerIntegration fileTriggerIntegration = actionObject as FileTriggerIntegration;

            if (fileTriggerIntegration == null && waitForFileAction == null)
            {
                return null;
            }
                                              

            try
            {
                RepositoryFileCollection allFiles = new RepositoryFileCollection();
                // Holds the full name of each folder already visited. It is shared through the
                // whole recursion, so a folder reached twice is scanned only once.
                HashSet<String> hashSet = new HashSet<String>();

                FileDetectionUtility.GetFiles(folder,
                                              filterRegex,
                                              tokenFileName,
                                              includeSubFolders, 
                                              allFiles,
                                              hashSet,
                                              cancelToken);

                List<RepositoryFile> genericList = new List<RepositoryFile>();
                genericList.AddRange(allFiles);

                // The order comes entirely from FileInfoComparer and the given sort items. The
                // list is sorted before the names are taken out.
                genericList.Sort(new FileInfoComparer(sortOrderItemList));

                List<String> list = new List<System.String>();

                foreach(RepositoryFile repositoryFile in genericList)
                {
                    list.Add(repositoryFile.FullName);
                }

                return list;
            }
            catch (Exception exception)
            {
                // The warning goes through whichever action type was detected above. It carries
                // the display name, the scan folder's full name and the exception text.
                if (fileTriggerIntegration != null)
                {
                    fileTriggerIntegration.WriteMessage(actionContext,
                                                        ActionMessageLevel.Warning,
                                                        Resources.Msg_FileTriggerIntegration_UnableToAccessScanFolder,
                                                        actionObject.DisplayName,
                                                        folder.FullName,
                                                        exception.Message);
                }
                else
                {
                    waitForFileAction.WriteMessage(actionContext,
                                                   ActionMessageLevel.Warning,
                                                   Resources.Msg_WaitForFileAction_UnableToAccessScanFolder,
                                                   actionObject.DisplayName,
                                                   folder.FullName,
                                                   exception.Message);
                }

                return null;
            }

        }

        /// <summary>
        /// Adds matching files from currentFolder to foundFiles and recurses into subfolders when
        /// asked. The recursive calls always pass true, so once subfolders are on, the scan covers
        /// every level.
        /// </summary>
        private static void GetFiles(RepositoryFolder currentFolder,
                                     Regex filter,
                                     String ignoredFileName,
                                     Boolean includeSubFolders,  
                                     RepositoryFileCollection foundFiles,
                                     HashSet<String> traversedFolders,
                                     CancellationToken cancelToken)
        {
            // The folder is marked as visited before its existence is checked, so a missing folder
            // is also skipped on any later visit. Names are compared with the set's default
            // comparer, which is ordinal and case-sensitive.
            if (traversedFolders.Contains(currentFolder.FullName))
            {
                return;
            }

            traversedFolders.Add(currentFolder.FullName);

            if (!currentFolder.Exists())
            {
                return;
            }

            // Only the item's Name is tested, not its full path, so the filter never sees folder
            // parts.
            FileFilter fileFilter = new FileFilter(delegate(Seagull.Repository.RepositoryItem file)
                                                   {
                                                       return filter.IsMatch(file.Name);
                                                   });


            RepositoryFileCollection matchingFiles = currentFolder.GetFiles(fileFilter, cancelToken);
            foreach(RepositoryFile repositoryFile in matchingFiles)
            {
                // Don't match ignored filename and don't match shortcuts
                if (String.Compare(repositoryFile.Name, ignoredFileName, true) != 0)
                {
                    // Shortcuts are dropped only for local paths. EndsWith here is case-sensitive,
                    // so a name ending in ".LNK" is still kept. When ignoredFileName is null, the
                    // comparison above is nonzero for every named file, so nothing is excluded by
                    // name.
                    if (!Path.IsLocalFilePath(repositoryFile.FullName) || !repositoryFile.FullName.EndsWith(".lnk"))
                    {
                        foundFiles.Add(repositoryFile);
                    }
                }
            }

            // Subfolders get the same shortcut rule as files before the recursion descends into
            // them.
            if (includeSubFolders)
            {
                RepositoryFolderCollection subFolders = currentFolder.GetFolders();

                foreach(RepositoryFolder folder in subFolders)
                {
                    if (!Path.IsLocalFilePath(folder.FullName) || !folder.FullName.EndsWith(".lnk"))
                    {
                        GetFiles(folder, filter, ignoredFileName, true, foundFiles, traversedFolders, cancelToken);
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from the permission check is reported as false, so an access error counts
        /// the same as missing permission.
        /// </summary>
        internal static Boolean CheckFolderHasReadWritePermission(FolderTarget folderFileTarget)
        {
            try
            {
                return folderFileTarget.HasReadWritePermissions();
            }
            catch (Exception exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only if the file exists, its size is within the limits, and it is at least
        /// detectedFileAge milliseconds old. Each exception is reported as false. waitForMs stays
        /// NaN unless the age check runs.
        /// </summary>
        internal static Boolean CheckFileCondition(Int32 detectedFileMinimumSize, Int32 detectedFileMaximumSize, Int32 detectedFileAge, FileTarget fileTarget, CancellationToken cancelToken, out Double waitForMs)
        {
            waitForMs = Double.NaN;

            try
            {
                RepositoryFile file = fileTarget.File;

                if (!file.Exists(cancelToken))
                {
                    return false;
                }

                // Double check the size. The file may have changed in the time it took from the
                // previous directory scan.
                if (detectedFileMinimumSize > 0 && file.FileInfo.Length < detectedFileMinimumSize)
                {
                    return false;
                }

                if (detectedFileMaximumSize > -1 && file.FileInfo.Length > detectedFileMaximumSize)
                {
                    return false;
                }

                // Check the age
                DateTime fileLastWriteTime = file.FileInfo.LastWriteTime;

                if (detectedFileAge > -1)
                {
                    // This is the time still to wait before the file is old enough. With an age of
                    // 5000 and a file written 2000 ms ago, the result is 3000, the method returns
                    // false, and the caller learns it can wait 3000 ms. If the file was written
                    // 6000 ms ago, the result is -1000 and the check passes.
                    waitForMs = (Double)detectedFileAge - (DateTime.Now - file.FileInfo.LastWriteTime).TotalMilliseconds;

                    if (waitForMs > 0)
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing for other action types. The null or empty check comes first, so
        /// HasUnresolvedVariables is only given a non-empty filter.
        /// </summary>
        internal static void ValidateFilter(String filter, IntegrationAction actionObject)
        {
            Boolean isFileTrigger = actionObject is FileTriggerIntegration;

            if (!isFileTrigger && !(actionObject is WaitForFileAction))
            {
                return;
            }

            if (String.IsNullOrEmpty(filter))
            {
                String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_ErrorEmptyFilter : Properties.Resources.Msg_WaitForFileAction_ErrorEmptyFilter;
                throw new InvalidIntegrationActionException(message, actionObject.DisplayName);
            }

            // Unresolved variables
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(filter))
            {
                String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_Filter_HasUnresolvedVariables : Properties.Resources.Msg_WaitForFileAction_Filter_HasUnresolvedVariables;
                throw new InvalidIntegrationActionException(message, actionObject.DisplayName, filter);
            }
        }

        /// <summary>
        /// The checks run in a fixed order: unresolved variables, then path validity, then
        /// existence (creating the folder if it is missing), then a second existence check, then
        /// read-write permission. The first failure throws, and the message is chosen by action
        /// type.
        /// </summary>
        internal static void ValidateScanFolder(ActionContext actionContext, FolderTarget scanFolder, IntegrationAction actionObject)
        {
            
            FileTriggerIntegration fileTriggerIntegration = actionObject as FileTriggerIntegration;
            WaitForFileAction waitForFileAction = actionObject as WaitForFileAction;

            Boolean isFileTrigger = fileTriggerIntegration != null;

            if (!isFileTrigger && waitForFileAction == null)
            {
                return;
            }

            // Unresolved variables

            if (DynamicConcurrentDictionary.HasUnresolvedVariables(scanFolder.Path))
            {
                String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_ScanFolder_HasUnresolvedVariables : Properties.Resources.Msg_WaitForFileAction_ScanFolder_HasUnresolvedVariables;
                throw new InvalidIntegrationActionException(message, actionObject.DisplayName, scanFolder.Path);
            }

            // Need a valid folder path
            if (!Seagull.Repository.Path.IsValidPath(scanFolder.Path))
            {
                String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_ScanFolder_InvalidFolderPath : Properties.Resources.Msg_WaitForFileAction_ScanFolder_InvalidFolderPath;
                throw new InvalidIntegrationActionException(message, actionObject.DisplayName, scanFolder.Path);
            }

            // Need a scan folder
            if (!scanFolder.Folder.Exists(actionObject.CancelToken))
            {
                try
                {
                    // The folder is created with the target file system's settings. On success an
                    // info message is written for the matching action type.
                    Seagull.Repository.RepositoryFolder.NewFolder(scanFolder.Path, scanFolder.FileSystem.Settings);

                    if (isFileTrigger)
                    {
                        fileTriggerIntegration.WriteMessage(actionContext, 
                                                            ActionMessageLevel.Info, 
                                                            Resources.Msg_FileTriggerIntegration_ScanFolderCreated, 
                                                            scanFolder.Path);
                    }
                    else
                    {
                        waitForFileAction.WriteMessage(actionContext, 
                                                       ActionMessageLevel.Info,
                                                       Resources.Msg_WaitForFileAction_ScanFolderCreated,
                                                       scanFolder.Path);
                    }
                }
                catch (System.IO.PathTooLongException pathTooLongException)
                {
                    String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_ScanFolderTooLong : Resources.Msg_WaitForFileAction_ScanFolderTooLong;
                    throw new InvalidIntegrationActionException(message, actionObject.DisplayName, scanFolder.Path, MaxDirectoryLength);
                }
                catch (Exception exception)
                {
                    String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_ScanFolderCreationFailed : Resources.Msg_WaitForFileAction_ScanFolderCreationFailed;
                    // Trailing whitespace is trimmed from the exception text before it goes into
                    // the message.
                    throw new InvalidIntegrationActionException(message, actionObject.DisplayName, scanFolder.Path, exception.Message.TrimEnd());
                }
            }

            // Need to double check the scan folder now that is exists.
            if (!scanFolder.Folder.Exists(actionObject.CancelToken))
            {
                String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_ScanFolderNotFound : Resources.Msg_WaitForFileAction_ScanFolderNotFound;
                throw new InvalidIntegrationActionException(message, actionObject.DisplayName, scanFolder.Path);
            }

            // The scan folder needs read-write permission
            if (!CheckFolderHasReadWritePermission(scanFolder))
            {
                String message = isFileTrigger ? Resources.Msg_FileTriggerIntegration_ScanFolderNoReadWritePermission : Resources.Msg_WaitForFileAction_ScanFolderNoReadWritePermission;
                throw new InvalidIntegrationActionException(message, actionObject.DisplayName, scanFolder.Path);
            }
        }

        /// <summary>
        /// Adapts a MatchChecker delegate to IRepositoryFilter so that RepositoryFolder.GetFiles
        /// can use it. A null delegate matches every item.
        /// </summary>
        public class FileFilter : IRepositoryFilter
        {
            private MatchChecker _matcherChecker;

            public FileFilter(MatchChecker matchChecker)
            {
                _matcherChecker = matchChecker;
            }

            public Boolean IsMatch(Seagull.Repository.RepositoryItem item)
            {
                return _matcherChecker == null || _matcherChecker(item);
            }

            public delegate Boolean MatchChecker(Seagull.Repository.RepositoryItem item);
        }
    }

    /// <summary>
    /// Integration list with a lookup by name. The indexer returns the first integration whose Name
    /// equals the argument exactly (case-sensitive), or null when none does.
    /// </summary>
    public class IntegrationCollection : List<Integration>
    {
        public IntegrationAction this[String name]
        {
            get
            {
                foreach (Integration integration in this)
                {
                    if (integration.Name == name)
                    {
                        return integration;
                    }
                }

                return null;
            }
        }
    }
}
