/*
 * Declares the storage contract for integration files. Files can be added, removed by object or by
 * GUID, listed or all deleted, and watched for changes through a file system event handler. Last
 * write times and GUIDs are looked up by full path.
 */
using System;
using System.IO;
using Seagull.Integrations;

namespace Seagull.Services.Integration.Server.Core.Data
{

	public interface IIntegrationFileStorage
	{
		bool AddIntegrationFile(IntegrationFile file);

		bool RemoveIntegrationFile(IntegrationFile file);

		bool RemoveIntegrationFile(Guid fileId);

    System.Collections.Generic.List<IntegrationFile> GetAllIntegrationFiles();

    void DeleteAllIntegrationFiles();

    void WatchIntegrationFiles(FileSystemEventHandler handler);
    System.DateTime? GetIntegrationFileLastWriteTime(string fileNameWithFullPath);
    void SetIntegrationFileLastWriteTime(string fileNameWithFullPath);
    Guid GetIntegrationFileGUID(string fileNameWithFullPath);
  }
}
