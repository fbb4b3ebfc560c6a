/*
 * Stores integration files as .btin documents in one folder on the local disk, and keeps two
 * in-memory maps, keyed by full path, of each file's last write time and GUID. The constructor
 * builds the folder path from the configured repository folder (or the common application data
 * folder), three fixed subfolders and an optional instance name. Saving, removing and listing
 * files update both maps, and callers can read the maps back by path or refresh a write time. The
 * maps therefore know only files that this object has saved or listed. Changes in the folder can
 * be reported to a caller-supplied handler through a file system watcher.
 */
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Integrations;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Seagull.Services.Integration.Server.Core.Data
{
    /// <summary>
    /// IIntegrationFileStorage based on the local file system.
    /// </summary>
    class LocalIntegrationFileStorage : IIntegrationFileStorage
    {
        /// <summary>
        /// Shared by all instances; used for folder-creation errors and removal traces.
        /// </summary>
        private static Log _log = new Log();

        private string _storagePath = string.Empty;
        /// <summary>
        /// Every file this class saves, lists, removes or deletes matches this extension, and the
        /// leading dot is part of it.
        /// </summary>
        private string _integrationFileExtension = ".btin";
        /// <summary>
        /// Keyed by full path as built by Path.Combine or returned by Directory.GetFiles; lookups
        /// are exact string matches, so a path written in another form finds nothing.
        /// </summary>
        private Dictionary<string, DateTime> _integrationFileLastWriteTimes = new Dictionary<string, DateTime>();
        /// <summary>
        /// Uses the same keys as the write-time map; entries are added on save and list and removed
        /// one by one on removal.
        /// </summary>
        private Dictionary<string, Guid> _integrationFileGUIDs = new Dictionary<string, Guid>();

        public LocalIntegrationFileStorage()
        {
            _storagePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Seagull", "Services", "Integrations");

            string appDataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string repositoryFolderPath = string.Empty;
            try
            {
                // An empty or whitespace setting falls back to the common application data folder,
                // as does any exception thrown while reading the configuration.
                repositoryFolderPath = ConfigurationManager.AppSettings["Integration.Service.RepositoryFolder"];
                if (string.IsNullOrWhiteSpace(repositoryFolderPath))
                {
                    repositoryFolderPath = appDataFolderPath;
                }
            }
            catch
            {
                repositoryFolderPath = appDataFolderPath;
            }

            List<string> pathItems = new List<string>();
            pathItems.Add(repositoryFolderPath);
            pathItems.Add("Seagull");
            pathItems.Add("Services");
            pathItems.Add("Integrations");

            // Try to get the name of the instance.
            string instanceName = Framework.Services.Host.WcfDomainCache.GetValue("InstanceName") as string;
            // The instance name becomes the last folder, which keeps each instance's files apart;
            // with no name, files go straight into the Integrations folder.
            if (!string.IsNullOrWhiteSpace(instanceName))
            {
                pathItems.Add(instanceName);
            }

            // With instance name A the path ends in Services\Integrations\A; without a name it
            // ends in Integrations.
            _storagePath = Path.Combine(pathItems.ToArray());

            try
            {
                // Ensure the directory exists
                Directory.CreateDirectory(_storagePath);
            }
            catch (Exception err)
            {
                // The failure is logged and not thrown, so construction still succeeds;
                // AddIntegrationFile tries to create the folder again, and the listing methods
                // treat a missing folder as empty.
                _log.Error(@"Unable to create folder {0}. Details: {1}", _storagePath, err.FlattenMessage());
            }
        }

        /// <summary>
        /// Saves an integration file to storage
        /// </summary>
        /// <param name="file"></param>
        public bool AddIntegrationFile(IntegrationFile file)
        {
            // Recreates the folder if it was removed or could not be made in the constructor.
            if (!Directory.Exists(_storagePath))
            {
                Directory.CreateDirectory(_storagePath);
            }

            // The name and GUID together form the file name, e.g. name Orders and GUID g give
            // Orders.g.btin; saving under a new name gives a new path and does not touch the file
            // at the old one.
            string fileNameWithFullPath = Path.Combine(_storagePath, GetNameOfIntegration(file) + "." + file.GUID + _integrationFileExtension);
            // The temporary name has the same extension, so it matches the listing pattern for as
            // long as it exists.
            string tempFileNameWithFullPath = Path.Combine(_storagePath, GetNameOfIntegration(file) + ".T_" + Guid.NewGuid().ToString() + _integrationFileExtension);

            bool overwriteFile = File.Exists(fileNameWithFullPath);

            // An existing file is not written over in place: the new content goes to the temporary
            // file first, while a new file is written directly.
            file.SaveDocument(overwriteFile ? tempFileNameWithFullPath : fileNameWithFullPath);

            if (overwriteFile)
            {
                // File.Move throws when the destination exists, so the old file is deleted first.
                File.Delete(fileNameWithFullPath);
                File.Move(tempFileNameWithFullPath, fileNameWithFullPath);
            }

            // The time is read after the move, so the map holds the final file's time.
            _integrationFileLastWriteTimes[fileNameWithFullPath] = File.GetLastWriteTime(fileNameWithFullPath);
            _integrationFileGUIDs[fileNameWithFullPath] = file.GUID;

            return true;
        }

        /// <summary>
        /// Removes an integration from storage
        /// </summary>
        /// <param name="file"></param>
        public bool RemoveIntegrationFile(IntegrationFile file)
        {
            // Any exception, including one from a null file, yields false instead of propagating.
            try
            {
                // The path is rebuilt from the current name and GUID, so a file saved under a
                // different name is not found and false is returned.
                string fileNameWithFullPath = Path.Combine(_storagePath, GetNameOfIntegration(file) + "." + file.GUID + _integrationFileExtension);

                if (!File.Exists(fileNameWithFullPath))
                {
                    return false;
                }

                _log.Trace(@"Removing integration file {0} at '{1}'", GetNameOfIntegration(file), fileNameWithFullPath);

                File.Delete(fileNameWithFullPath);
                _integrationFileLastWriteTimes.Remove(fileNameWithFullPath);
                _integrationFileGUIDs.Remove(fileNameWithFullPath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Remomes and integration from storage
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public bool RemoveIntegrationFile(Guid fileId)
        {
            try
            {
                // The names in the paths are not parsed: each file is loaded and its stored GUID
                // compared, so the cost grows with the number and size of the files.
                string[] files = Directory.GetFiles(_storagePath, "*" + _integrationFileExtension);
                foreach (string file in files)
                {
                    IntegrationFile integrationFile = IntegrationFile.LoadDocument(file);
                    if (integrationFile != null && integrationFile.GUID == fileId)
                    {
                        _log.Trace(@"Removing integration file {0} at '{1}'", GetNameOfIntegration(integrationFile), file);

                        File.Delete(file);
                        _integrationFileLastWriteTimes.Remove(file);
                        _integrationFileGUIDs.Remove(file);
                        // Only the first file with a matching GUID is removed.
                        return true;
                    }
                }
            }
            catch (DirectoryNotFoundException)
            {
            }

            // Reached when no file matches or the folder is missing; any other exception
            // propagates.
            return false;
        }

        /// <summary>
        /// Retrieves all integrations from storage.
        /// </summary>
        /// <returns></returns>
        public List<IntegrationFile> GetAllIntegrationFiles()
        {
            List<IntegrationFile> files = new List<IntegrationFile>();
            try
            {
                string[] integrationFiles = Directory.GetFiles(_storagePath, "*" + _integrationFileExtension);
                foreach (string integrationFile in integrationFiles)
                {
                    // The write time is cached before loading, so a file whose load returns null
                    // still gets a time entry, while only loaded files get a GUID entry.
                    _integrationFileLastWriteTimes[integrationFile] = File.GetLastWriteTime(integrationFile);
                    IntegrationFile file = IntegrationFile.LoadDocument(integrationFile);
                    if (file != null)
                    {
                        _integrationFileGUIDs[integrationFile] = file.GUID;
                        files.Add(file);
                    }
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
            // A missing folder yields an empty list.
            return files;
        }

        /// <summary>
        /// Deletes all integrations from storage.
        /// </summary>
        public void DeleteAllIntegrationFiles()
        {
            try
            {
                // Only files with the integration extension are deleted; a missing folder is
                // ignored.
                string[] integrationFiles = Directory.GetFiles(_storagePath, "*" + _integrationFileExtension);
                _log.Trace(@"Deleting all integration files at {0}", _storagePath);
                foreach (string integrationFile in integrationFiles)
                {
                    File.Delete(integrationFile);
                }
            }
            catch (DirectoryNotFoundException)
            {
            }
        }

        /// <summary>
        /// Sets up a file watcher that watches for changes to the integration files.
        /// </summary>
        /// <param name="handler"></param>
        public void WatchIntegrationFiles(FileSystemEventHandler handler)
        {
            // Filter keeps its default, so events fire for every file in the folder, not only
            // .btin files; only Changed and Deleted are wired, so creations and renames raise no
            // event here.
            FileSystemWatcher watcher = new FileSystemWatcher();
            watcher.Path = _storagePath;
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            watcher.Changed += handler;
            watcher.Deleted += handler;
            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Retrieves the last write time for the specified file.
        /// </summary>
        /// <param name="fileNameWithFullPath"></param>
        /// <returns></returns>
        public DateTime? GetIntegrationFileLastWriteTime(string fileNameWithFullPath)
        {
            DateTime lastWriteTime;
            // Null means this object has not saved, listed or refreshed a file at that exact path.
            if (_integrationFileLastWriteTimes.TryGetValue(fileNameWithFullPath, out lastWriteTime))
            {
                return lastWriteTime;
            }

            return null;
        }

        /// <summary>
        /// Sets the last write time of the specified file to the current write time of the file.
        /// </summary>
        /// <param name="fileNameWithFullPath"></param>
        public void SetIntegrationFileLastWriteTime(string fileNameWithFullPath)
        {
            // Null or empty paths are ignored; whether the file exists is not checked.
            if (string.IsNullOrEmpty(fileNameWithFullPath))
            {
                return;
            }

            // Replaces the cached time with the file's current time on disk.
            _integrationFileLastWriteTimes[fileNameWithFullPath] = File.GetLastWriteTime(fileNameWithFullPath);
        }

        /// <summary>
        /// Retrieves the ID of the specified integration file.
        /// </summary>
        /// <param name="fileNameWithFullPath"></param>
        /// <returns></returns>
        public Guid GetIntegrationFileGUID(string fileNameWithFullPath)
        {
            Guid guid;
            if (_integrationFileGUIDs.TryGetValue(fileNameWithFullPath, out guid))
            {
                return guid;
            }

            // Guid.Empty stands for a path that has not been saved or listed.
            return Guid.Empty;
        }

        /// <summary>
        /// Retrieves the name of the integration.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public string GetNameOfIntegration(IntegrationFile file)
        {
            // first, let's find the name of the integration
            // either from the Name property, or from the file name
            if (!string.IsNullOrWhiteSpace(file.Name))
            {
                return file.Name;
            }
            else
            {
                // A null or whitespace Name falls back to the SourcePath file name without its
                // extension, e.g. C:\in\Orders.xml gives Orders; a null SourcePath gives null.
                return Path.GetFileNameWithoutExtension(file.SourcePath);
            }
        }
    }
}
