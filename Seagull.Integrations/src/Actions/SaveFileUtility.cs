/*
 * Checks whether a file or folder target can be written before saving, and throws
 * InvalidIntegrationActionException when it cannot. An existing file is judged by its write
 * permission. A missing file is judged by its parent folder. The folder is created if absent, then
 * an empty, randomly named probe file is written there and deleted.
 */
using System;
using Seagull.Integrations.Properties;
using Seagull.Repository;
using Seagull.Repository.FileTargets;

namespace Seagull.Integrations.Actions
{
	public static class SaveFileUtility
	{
		public static void ValidateWritable(FileTarget fileTarget)
		{
			if (fileTarget.File.Exists())
			{
				if (!fileTarget.File.GetPermissions().HasFlag(RepositoryItemPermissions.Write))
					throw new InvalidIntegrationActionException(Resources.Msg_SaveFileUtitlity_UnwritableFileTarget, fileTarget.Path);
			}
			else
			{
				// Declared outside the try so the catch can put its path in the message.
				FolderTarget fileFolder = new FolderTarget();
				try
				{
					fileFolder.Path = Seagull.Repository.Path.GetDirectory(fileTarget.Path);
					fileFolder.FileSystem = fileTarget.FileSystem;
					ValidateWritable(fileFolder);
				}
				catch(Exception)
				{
					// Any failure in the folder check, including its own exception, surfaces as
					// the cannot-create-path message.
					throw new InvalidIntegrationActionException(Resources.Msg_SaveFileUtitlity_CannotCreateFilePath, fileFolder.Path);
				}
			}
		}

		public static void ValidateWritable(FolderTarget folderTarget)
		{
			FileTarget testFile = null;
			try
			{
				if(!folderTarget.Folder.Exists())
					folderTarget.Folder.Create();

				testFile = new FileTarget();
				testFile.Path = Seagull.Repository.Path.Combine(folderTarget.Path, System.IO.Path.GetRandomFileName());
				testFile.FileSystem = folderTarget.FileSystem;
				// Writing zero bytes is enough to prove that the folder accepts new files.
				testFile.Write(new byte[]{});
			}
			catch(Exception)
			{
				throw new InvalidIntegrationActionException(Resources.Msg_SaveFileUtitlity_UnwritableFolderTarget, folderTarget.Path);
			}

			// Failures in deleting the probe are ignored, since the folder has already proved
			// writable.
			try
			{
				if (testFile != null)
					testFile.Delete();
			}
			catch(Exception)
			{}
		}

		public static bool IsLocalFileSystem(FileTarget fileTarget)
		{
			if (fileTarget.FileSystem is LocalFileSystem)
				return true;
			return false;
		}
	}
}
