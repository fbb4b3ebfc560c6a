using System;
using System.Collections.Generic;
using System.IO;
using Seagull.Integrations;

namespace Seagull.Services.Integration.Server.Core.Data
{
    /// <summary>
    /// IIntegrationFileStorage that keeps nothing (Integration.Server.UseMemoryStorage): deployed
    /// files live only in the server's memory and none is loaded at start.
    /// </summary>
    class NullIntegrationFileStorage : IIntegrationFileStorage
    {
        public bool AddIntegrationFile(IntegrationFile file)
        {
            return true;
        }

        public bool RemoveIntegrationFile(IntegrationFile file)
        {
            return true;
        }

        public bool RemoveIntegrationFile(Guid fileId)
        {
            return true;
        }

        public List<IntegrationFile> GetAllIntegrationFiles()
        {
            return new List<IntegrationFile>();
        }

        public void DeleteAllIntegrationFiles()
        {
        }

        public void WatchIntegrationFiles(FileSystemEventHandler handler)
        {
        }

        public DateTime? GetIntegrationFileLastWriteTime(string fileNameWithFullPath)
        {
            return null;
        }

        public void SetIntegrationFileLastWriteTime(string fileNameWithFullPath)
        {
        }

        public Guid GetIntegrationFileGUID(string fileNameWithFullPath)
        {
            return Guid.Empty;
        }
    }
}
