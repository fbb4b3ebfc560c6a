/*
 * Holds the mutable working state of one file-trigger integration. This covers its settings, the
 * folders it scans and moves files to, token-file handles, trigger-file timestamps and per-file
 * lock times. The constructor copies the folder targets from the settings. Every other field is
 * left at its default for other code to fill in.
 */
using System;
using System.Collections.Generic;
using Seagull.Repository;
using Seagull.Framework.Collections;
using Seagull.Repository.FileTargets;

namespace Seagull.Integrations.Integrations
{
    internal class FileTriggerIntegrationState
    {
        /// <summary>
        /// Keeps a reference to the original settings object, not a copy.
        /// </summary>
        public FileTriggerIntegration Properties;

        public RepositoryFile TokenFileLock;
        public FileTarget TokenFileTarget;

        public FolderTarget ScanFolder;
        public string Filter;
        public string DetectionExtension;

        public FolderTarget MoveToFolder;
        public FolderTarget FailureMoveToFolder;
        public string FailureRenameExtension;

        public Cache<string, int> FileRenameIndexCache;
        public DateTime? TriggerEventFileCreationTime;
        public DateTime? TriggerEventFileLastAccessTime;
        public DateTime? TriggerEventFileLastWriteTime;

        /// <summary>
        /// Created inline, so it is never null even though the constructor does not touch it.
        /// </summary>
        public Dictionary<string, DateTime> LockedFileTimeStampDictionary = new Dictionary<string, DateTime>();

        public FileTriggerIntegrationState(FileTriggerIntegration properties)
        {
            this.Properties = properties;

            // Builds a fresh FolderTarget from FileSystem and Path, so the state holds its own
            // folder object. properties.ScanFolder is dereferenced with no null check, so it must
            // be set.
            ScanFolder = new FolderTarget
            {
                FileSystem = properties.ScanFolder.FileSystem,
                Path = properties.ScanFolder.Path
            };

            // The move folder is optional; when it is not configured, MoveToFolder stays null.
            if (properties.MoveToFolder != null)
            {
                MoveToFolder = new FolderTarget
                {
                    FileSystem = properties.MoveToFolder.FileSystem,
                    Path = properties.MoveToFolder.Path
                };
            }

            // The failure folder is treated the same way: it stays null when not configured.
            if (properties.FailureMoveToFolder != null)
            {
                FailureMoveToFolder = new FolderTarget()
                {
                    FileSystem = properties.FailureMoveToFolder.FileSystem,
                    Path = properties.FailureMoveToFolder.Path
                };
            }
        }
    }
}
