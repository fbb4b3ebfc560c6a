/*
 * Keeps integration files and deployment plans as one file each in two folders under a repository
 * root, which is taken from the "Deployment.Service.RepositoryFolder" app setting or else
 * CommonApplicationData. Integration files are named from the escaped name plus the GUID, while
 * plan files are named from the plan name alone. Lookups by GUID load every document in the folder
 * in turn until one matches. Read methods treat a missing folder as empty and return false, null
 * or an empty list instead of throwing.
 */
#region Using Directives
using System;
using System.IO;
using System.Collections.Generic;
using System.Configuration;

using Seagull.Framework.Logging;
using Seagull.Integrations;
using Seagull.Integrations.Utilities;
using Seagull.Framework.Serialization;
using Seagull.Framework.Extensions;
#endregion

namespace Seagull.Services.Deployment.Server.Data
{
	internal class LocalIntegrationFileStorage
	{
		static Log _log = new Log( );

		String _storagePath = String.Empty;
		String _deploymentPlanFilePath = String.Empty;
		String _integrationFileExtension = ".btin";
		String _deploymentPlanFileExtension = ".btplan";

		public LocalIntegrationFileStorage()
		{
			// Both paths are computed again below from the resolved repository folder, so these
			// values do not survive the constructor.
			_storagePath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Seagull", "Services", "Integrations", "ScheduledDeployments" );
			_deploymentPlanFilePath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Seagull", "Services", "Integrations", "DeploymentPlans" );

			var defaultCommonAppDataPath = Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData );
			var repositoryFolder = string.Empty;

			// The setting is read inside a try, so a configuration error falls back to
			// CommonApplicationData just as a blank or whitespace value does.
			try
			{
				repositoryFolder = System.Configuration.ConfigurationManager.AppSettings["Deployment.Service.RepositoryFolder"];

				if (string.IsNullOrWhiteSpace(repositoryFolder))
				{
					repositoryFolder = defaultCommonAppDataPath;
				}
			} catch
			{
				repositoryFolder = defaultCommonAppDataPath;
			}

			// For example, a repository folder of C:\Data gives
			// C:\Data\Seagull\Services\Integrations\ScheduledDeployments.
			_storagePath = Path.Combine( new List<string> { repositoryFolder, "Seagull", "Services", "Integrations", "ScheduledDeployments" }.ToArray() );

			try
			{
				// A failure here is only logged, so the instance is still built; the read methods
				// then see a missing folder and return empty results.
				Directory.CreateDirectory(_storagePath);
			} catch (Exception ex)
			{
				_log.Error("Unable to create folder {0}. Details: {1}", _storagePath, ex.FlattenMessage());
			}

			_deploymentPlanFilePath = Path.Combine( new List<string> { repositoryFolder, "Seagull", "Services", "Integrations", "DeploymentPlans" }.ToArray() );

			try
			{
				Directory.CreateDirectory(_deploymentPlanFilePath);
			} catch (Exception ex)
			{
				_log.Error("Unable to create folder {0}. Details: {1}", _deploymentPlanFilePath, ex.FlattenMessage());
			}
		}

		public bool AddIntegrationFile( IntegrationFile file )
		{
			if ( !Directory.Exists( _storagePath ) )
			{
				Directory.CreateDirectory( _storagePath );
			}

			String cleanName = file.Name.EscapeFilenameChars();

			// The target name joins the escaped name, a dot, the GUID and the extension, so the
			// same name and GUID always map to the same file.
			String tempIndetifierFile = Path.Combine( _storagePath, cleanName + "." + file.GUID + _integrationFileExtension );
			String statagingFileName = Path.Combine( _storagePath, cleanName + ".T_" + Guid.NewGuid().ToString() + _integrationFileExtension );

			// When that file already exists, the new document goes to a staging file with a fresh
			// GUID first, and the old file is deleted only after the save finishes, so a failing
			// save leaves the old file in place.
			Boolean replacingFile = File.Exists( tempIndetifierFile );

			file.SaveDocument( replacingFile ? statagingFileName : tempIndetifierFile );

			if ( replacingFile )
			{
				File.Delete( tempIndetifierFile );
				File.Move( statagingFileName, tempIndetifierFile );
			}

			// Every return path gives true; failures reach the caller as exceptions, since this
			// method catches nothing.
			return true;
		}

		/// <summary>
		/// Removes integration file based on name and GUID
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		public bool RemoveIntegrationFile( IntegrationFile file )
		{
			try
			{
				// Any exception, including a failed delete, is turned into false.
				String cleanName = file.Name.EscapeFilenameChars();
				// The file is found only by its current name and GUID; if the name has changed
				// since it was saved, this returns false, and the GUID overload must be used
				// instead.
				String tempIndetifierFile = Path.Combine( _storagePath, cleanName + "." + file.GUID + _integrationFileExtension );

				if ( !File.Exists( tempIndetifierFile ) )
					return false;

				_log.Trace( "Removing integration file {0} at '{1}'", file.Name, tempIndetifierFile );
				File.Delete( tempIndetifierFile );

				return true;
			} catch
			{
				return false;
			}
		}
		// Removes an Integration File from the local Deployment Service storage based only on its GUID
		public bool RemoveIntegrationFile ( Guid fileId )
		{
			try
			{
				// Every integration file is loaded until the first GUID match, and only that first
				// match is deleted; exceptions other than DirectoryNotFoundException reach the
				// caller.
				var files = Directory.GetFiles( _storagePath, "*" + _integrationFileExtension );
				foreach ( var filepath in files )
				{
					// A null result from LoadDocument is skipped, as in GetAllIntegrationFiles.
					var file = IntegrationFile.LoadDocument( filepath );
					if ( file != null && file.GUID == fileId )
					{
						_log.Trace( "Removing integration file {0} at '{1}'", file.Name, filepath );
						File.Delete( filepath );
						return true;
					}
				}
			} catch ( DirectoryNotFoundException )
			{
			}

			return false;
		}

		public List<IntegrationFile> GetAllIntegrationFiles()
		{
			List<IntegrationFile> outList = new List<IntegrationFile>( );

			try
			{
				String[] files = Directory.GetFiles( _storagePath, "*" + _integrationFileExtension );

				foreach ( String file in files )
				{
					// Documents that load as null are skipped, so unreadable files do not appear
					// in the list.
					IntegrationFile fileLoaded = IntegrationFile.LoadDocument( file );
					if ( fileLoaded != null )
						outList.Add( fileLoaded );
				}
			} catch ( DirectoryNotFoundException ) { }

			return outList;
		}

		/// <summary>
		/// Only the Changed event is wired to the handler; Created, Deleted and Renamed are not
		/// subscribed.
		/// </summary>
		public void WatchIntegrationFiles( FileSystemEventHandler handler )
		{
			FileSystemWatcher watcher = new FileSystemWatcher( );
			watcher.Path = _storagePath;
			watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
			watcher.Changed += handler;
			watcher.EnableRaisingEvents = true;
		}

		/// <summary>
		/// Adds the deployment plan file.
		/// </summary>
		/// <param name="plan">The plan.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">Filename is null or empty.</exception>
		public bool AddDeploymentPlanFile(DeploymentPlan plan)
		{
			// A null plan gives false rather than an exception.
			if (plan == null)
			{
				return false;
			}

			try
			{
				// The file name is the plan name plus the extension.
				var fileInfo= System.IO.Path.Combine(_deploymentPlanFilePath, plan.Name + _deploymentPlanFileExtension);

				// This rejects names such as "..\x" whose full path falls outside the plan folder.
				if (!IsInDeploymentPlanFolder(fileInfo))
				{
					throw new ArgumentException("The deployment plan name does not form a valid file name.");
				}

				// Plan names must be unique across plan files; an existing file is never
				// overwritten here, and an IOException is raised instead.
				if (File.Exists(fileInfo))
				{
					throw new IOException("Deployment Plan Name already exists. Please use different plan name.");
				}

				if (string.IsNullOrEmpty(fileInfo))
				{
					throw new ArgumentException("The argument filename must not be null or empty.");
				} else
					using (var sw = new StreamWriter(fileInfo, false))
					{
						// The whole plan is serialized to text and written as the complete file
						// content.
						var planAsContractDoc = Serializer.ToString(plan);
						sw.Write(planAsContractDoc);
					}
			} catch (Exception ex)
			{
				throw ex;
			}

			return true;
		}

        /// <summary>
		/// Removes the deployment plan file with the given GUID.
        /// </summary>
        /// <param name="fileId">The guid of the deployment plan to be removed.</param>
        /// <returns></returns>
        public bool RemoveDeploymentPlanFile(Guid fileId)
		{
			try
			{
				// Every plan file is loaded until the first GUID match, and only that one file is
				// deleted.
				var files = Directory.GetFiles(_deploymentPlanFilePath, "*" + _deploymentPlanFileExtension);
				foreach (var filepath in files)
				{
					var file = DeploymentPlan.LoadDocument(filepath);
					if (file != null && file.GUID == fileId)
					{
						_log.Trace("Removing deployment plan file {0} at '{1}'", file.Name, filepath);
						File.Delete(filepath);
						return true;
					}
				}
			} catch (DirectoryNotFoundException)
			{
			}

			return false;
		}

		/// <summary>
		/// Gets the deployment plan file.
		/// </summary>
		/// <param name="planGUID">The plan GUID.</param>
		/// <returns></returns>
		public DeploymentPlan GetDeploymentPlanFile(Guid planGUID)
		{
			try
			{
				// Returns the first plan whose GUID matches, or null when none matches or the
				// folder is missing.
				var files = Directory.GetFiles(_deploymentPlanFilePath, "*" + _deploymentPlanFileExtension);
				foreach (var filepath in files)
				{
					var planLoaded = DeploymentPlan.LoadDocument(filepath);
					if ( planLoaded != null && planLoaded.GUID == planGUID )
					{
						return planLoaded;
					}
				}
			} catch (DirectoryNotFoundException)
			{
			}

			return null;
		}

		/// <summary>
		/// Gets all deployment plan files.
		/// </summary>
		/// <returns></returns>
		public List<DeploymentPlan> GetAllDeploymentPlanFiles()
		{
			var outList = new List<DeploymentPlan>();

			try
			{
				var files = Directory.GetFiles(_deploymentPlanFilePath, "*" + _deploymentPlanFileExtension);

				foreach (var file in files)
				{
					// Plans that load as null are left out of the list.
					var planLoaded = DeploymentPlan.LoadDocument(file);
					if (planLoaded != null)
						outList.Add(planLoaded);
				}
			} catch (DirectoryNotFoundException) { }

			return outList;
		}

		/// <summary>
		/// Updates the deployment plan file.
		/// </summary>
		/// <param name="planToUpdate">The plan to update.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentException">Filename is null or empty.</exception>
		public bool UpdateDeploymentPlanFile(DeploymentPlan planToUpdate)
		{
			if (planToUpdate == null)
			{
				return false;
			}

			try
			{
				var fileInfo = System.IO.Path.Combine(_deploymentPlanFilePath, planToUpdate.Name + _deploymentPlanFileExtension);

				if (!IsInDeploymentPlanFolder(fileInfo))
				{
					throw new ArgumentException("The deployment plan name does not form a valid file name.");
				}

				//Remove an (outdated) deploybment plan file with the same GUID but different name (if any)
				if(File.Exists(fileInfo))
				{
					var existingPlan = DeploymentPlan.LoadDocument(fileInfo);
					if (existingPlan != null && existingPlan.GUID != planToUpdate.GUID)
					{
						throw new IOException("Deployment Plan Name already exists. Please use different plan name.");
					}
				}
				else
				{
					// No file has the new name, so the plan may have been renamed. For example, a
					// plan with GUID g stored as Alpha and renamed to Beta: Alpha is found by g
					// and deleted, then Beta is written, leaving one file for g.
					var outdatedDeploymentPlan = GetDeploymentPlanFile(planToUpdate.GUID);
					if(outdatedDeploymentPlan != null)
					{
						RemoveDeploymentPlanFile(outdatedDeploymentPlan.GUID);
					}
				}

				//Add a new deployment plan file with the name of the updated deployment plan
				if (string.IsNullOrEmpty(fileInfo))
				{
					throw new ArgumentException("The argument filename must not be null or empty.");
				} else
					using (var sw = new StreamWriter(fileInfo, false))
					{
						var planAsContractDoc = Serializer.ToString(planToUpdate);
						sw.Write(planAsContractDoc);
					}
			} catch (Exception ex)
			{
				throw ex;
			}
			return true;
		}

		private bool IsInDeploymentPlanFolder(string filePath)
		{
			// The base path ends in exactly one separator, so a sibling folder such as
			// DeploymentPlans2 fails the prefix test; case is ignored in the comparison.
			var basePath = Path.GetFullPath(_deploymentPlanFilePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

	}
}
