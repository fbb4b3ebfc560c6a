/*
 * Stores, reads and deletes integration file rows through short-lived IntegrationDbContext
 * instances, one per call. Every method first calls CreateIfNotExists, so any of them can be the
 * first call against a fresh server without separate setup. File text goes in through
 * AddIntegrationFile as a byte array and comes back out through GetIntegrationFile as a string.
 * AddIntegrationFile returns a FileID that GetIntegrationFile and DeleteIntegrationFile take.
 * RemoveIntegrationFile finds the file by its GUID instead.
 */
using System.Collections.Generic;
using System.Linq;
using Seagull.Framework.Extensions;
using System;

namespace Seagull.Services.Integration.Server.Data
{
    public class IntegrationFileTable
    {
        #region Public properties

        #endregion Public properties

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public IntegrationFileTable()
        {

        }

        #endregion Constructors

        #region Public methods
        /// <summary>
        /// Returns the new row's FileID, which is only filled in after SaveChanges writes the row
        /// and reads back the key the database generated.
        /// </summary>
        public long AddIntegrationFile(Guid integrationFileGuid, string name, string xml, string sourcePath)
        {
            using (IntegrationDbContext context = new IntegrationDbContext())
            {
                context.Database.CreateIfNotExists();
                IntegrationFileEntity integrationFile = new IntegrationFileEntity();

                integrationFile.Contents = xml.ToByteArray();
                integrationFile.Name = name;
                integrationFile.GUID = integrationFileGuid;
                integrationFile.SourcePath = sourcePath;
                context.IntegrationFiles.Add(integrationFile);
                context.SaveChanges();
                // FileID is read here, after the save, because before SaveChanges it still holds
                // the default 0.
                return integrationFile.FileID;
            }
        }

        public void RemoveIntegrationFile(Guid integrationFileGuid)
        {
            using (IntegrationDbContext context = new IntegrationDbContext())
            {
                context.Database.CreateIfNotExists();
                IntegrationFileEntity integrationFile = new IntegrationFileEntity();

                integrationFile.GUID = integrationFileGuid;
                // SingleOrDefault throws if two rows share the GUID, so this lookup relies on
                // GUIDs being unique in the table.
                IntegrationFileEntity deleteFile = context.IntegrationFiles.Where(x => x.GUID == (integrationFileGuid)).SingleOrDefault();
                // An unknown GUID is a silent no-op rather than an error.
                if (deleteFile != null)
                {
                    context.IntegrationFiles.Remove(deleteFile);
                    context.SaveChanges();

                }
            }
        }

        public void RemoveAllIntegrationFiles()
        {
            using (IntegrationDbContext context = new IntegrationDbContext())
            {
                context.Database.CreateIfNotExists();
                // Runs raw SQL straight against the table name given on IntegrationFileEntity, so
                // renaming that table means changing this string too; no entities are loaded or
                // tracked.
                context.Database.ExecuteSqlCommand("Delete Integration_Files");
            }
        }

        /// <summary>
        /// A missing recordID returns string.Empty, so callers cannot tell a missing row from a
        /// stored file whose contents are empty.
        /// </summary>
        public string GetIntegrationFile(long recordID)
        {
            using (IntegrationDbContext context = new IntegrationDbContext())
            {
                context.Database.CreateIfNotExists();
                IntegrationFileEntity file = context.IntegrationFiles.Where(x => x.FileID == recordID).FirstOrDefault();
                if (file != null)
                {
                    return file.Contents.FromByteArray();
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public void DeleteIntegrationFile(long recordID)
        {
            using (IntegrationDbContext context = new IntegrationDbContext())
            {
                context.Database.CreateIfNotExists();
                // Deleting needs the tracked entity, so the row is loaded first; an unknown
                // recordID leaves the table unchanged.
                IntegrationFileEntity file = context.IntegrationFiles.Where(x => x.FileID == recordID).FirstOrDefault();
                if (file != null)
                {
                    context.IntegrationFiles.Remove(file);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Calls openAction once per stored file while the query is still streaming from the open
        /// context; any changes the action makes to the entity are not saved here.
        /// </summary>
        public void OpenAllIntegrationFiles(Action<IntegrationFileEntity> openAction)
        {
            // A null action returns before any database work, including the CreateIfNotExists
            // call.
            if (openAction == null) { return; }

            using (IntegrationDbContext context = new IntegrationDbContext())
            {
                context.Database.CreateIfNotExists();
                foreach (IntegrationFileEntity file in context.IntegrationFiles)
                {
                    openAction(file);
                }
            }
        }
        #endregion Public methods
    }
}
