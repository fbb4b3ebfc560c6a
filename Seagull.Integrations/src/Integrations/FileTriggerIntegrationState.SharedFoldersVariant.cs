/*
 * Holds the working values for one FileTriggerIntegration run: the settings object, folders,
 * filter and extensions after variable substitution, the rename counter cache, locked-file
 * timestamps, the trigger file's captured times and the token file target and lock. OnRun builds a
 * new instance each run.
 */
using System;
using System.Collections.Generic;

using Seagull.Framework.Collections;
using Seagull.Framework.Scripting;
using Seagull.Repository;
using Seagull.Repository.FileTargets;
using IOPath = System.IO.Path;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// FileTriggerIntegrationState holds the variables used by a single FileTriggerIntegration at runtime.
    /// </summary>
    public class FileTriggerIntegrationState
    {
        public FileTriggerIntegration Properties { get; }

        public FolderTarget ScanFolder { get; set; }
        public string Filter { get; set; }
        public string DetectionExtension { get; set; }
        public FolderTarget MoveToFolder { get; set; }
        public FolderTarget FailureMoveToFolder { get; set; }
        public string FailureRenameExtension { get; set; }

        public Cache<string, int> FileRenameIndexCache { get; set; }
        public Dictionary<string, DateTime> LockedFileTimeStampDictionary { get; set; }

        /// <summary>
        /// Fields rather than properties so GetFileDateTimes can fill them through ref.
        /// </summary>
        public DateTime? TriggerEventFileCreationTime;
        public DateTime? TriggerEventFileLastWriteTime;
        public DateTime? TriggerEventFileLastAccessTime;

        public FileTarget TokenFileTarget { get; set; }
        /// <summary>
        /// A field so ReleaseTokenFileLock can null it through ref.
        /// </summary>
        public RepositoryFile TokenFileLock;

        public FileTriggerIntegrationState(FileTriggerIntegration properties)
        {
            this.Properties = properties;
            ScanFolder = properties.ScanFolder;
            LockedFileTimeStampDictionary = new Dictionary<string, DateTime>();
        }
    }
}
