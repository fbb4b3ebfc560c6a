/*
 * Checks the current user's integration rights through the security manager and loads an
 * integration archive's content into deployment settings. HasPermissionToDeploy and
 * GetIntegrationFileXMLContent both resolve the path with RepositoryFile, allowing unpublished
 * library files, and throw RepositoryFileNotFoundException when the file is absent. A denied
 * permission is reported twice: as an error notification through the INotification service taken
 * from Caliburn's IoC, and as an error in the shared static log. Callers learn the result only
 * from the returned bool or the filled settings object.
 */
namespace Seagull.IntegrationUI.Management.Utilities
{
    using System;
    using System.Security.Principal;
    using System.Text;

    using Caliburn.Micro;

    using Seagull.Framework.Logging;
    using Seagull.IntegrationUI.Management.Properties;
    using Seagull.Repository;
    using Seagull.Repository.Exceptions;
    using Seagull.Repository.Interfaces;
    using Seagull.Services.Deployment;
    using Seagull.Wpf.Mvvm.Services;

    /// <summary>
    /// Utility class
    /// </summary>
    public class Utility
    {
        #region Fields

        /// <summary>
        /// Shared by every static method here; it records permission denials and, in
        /// HasPermissionToDeploy, a missing archive file.
        /// </summary>
        private static Log _log = new Log();

        #endregion

        #region Methods

        /// <summary>
        /// Determines whether user has permission to administer the integrations.
        /// </summary>
        /// <returns>A value indicating whether user has permission to administer integrations.</returns>
        public static bool HasPermissionToAdministerIntegrations()
        {
            // On denial the E1015 message is filled with the current Windows account name, the
            // permission's text and its application's text, so the user sees who lacked which
            // right.
            if (Security.SecurityManager.Instance.HasPermission(Security.SecurityPermission.AdministerIntegrationAccess) == false)
            {
                // Display and log the error message.
                var errorMessage = Security.SecurityMessage.GetDescription(Security.SecurityMessage.MsgNum.E1015, new string[] { WindowsIdentity.GetCurrent().Name, Security.SecurityManager.SecurityPermissionText(Security.SecurityPermission.AdministerIntegrationAccess), Security.SecurityManager.SecurityApplicationText(Security.SecurityPermission.AdministerIntegrationAccess) });
                // Resolved only on the denied path; when the permission is held, nothing is shown
                // or logged.
                var notificationService = IoC.Get<INotification>();

                notificationService.Notify(errorMessage, string.Empty, NotificationResultOption.OK, NotificationImage.Error, NotificationResult.OK);
                _log.Error(errorMessage);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether user has permission to perform deployment act.
        /// </summary>
        /// <param name="sourcePath">The integration archive file's source path.</param>
        /// <exception cref="Seagull.Repository.Exceptions.RepositoryFileNotFoundException">
        /// When integration archive file not found.
        /// </exception>
        /// <returns>A value indicating whether user has permission to perform deployment act.</returns>
        public static bool HasPermissionToDeploy(string sourcePath)
        {
            // errorMessage and state carry a denial out of the branches below to one shared
            // reporting block at the end.
            string errorMessage = string.Empty;
            bool state = false;
            INotification notificationService = IoC.Get<INotification>();

            // A blank path returns false with no notification or log entry, so the caller sees a
            // denial without any message.
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                return false;
            }

            // also allow unpublished files.
            var repoSettings = new RepositorySettings()
            {
                Librarian = new LibrarianSettings()
                {
                    AllowUnpublishedFiles = true
                }
            };
            
            // Existence is checked before any permission, so a missing file throws even for a user
            // who lacks the administer right.
            var sourceFile = RepositoryFile.FromPath(sourcePath, repoSettings);

            // FromPath may give null; a null result and a file that does not exist are both logged
            // and then thrown.
            if (sourceFile == null || sourceFile.Exists() == false)
            {
                var message = string.Format(Properties.Resources.IntegrationFile_NotFound, sourcePath);

                _log.Error(message);

                throw new RepositoryFileNotFoundException(message);
            }

            // check the permissions first.
            if (Security.SecurityManager.Instance.HasPermission(Security.SecurityPermission.AdministerIntegrationAccess) == false)
            {
                // Lacking the administer right returns at once, so the librarian and deployment
                // checks below are skipped.
                errorMessage = Security.SecurityMessage.GetDescription(Security.SecurityMessage.MsgNum.E1015, new string[] { WindowsIdentity.GetCurrent().Name, Security.SecurityManager.SecurityPermissionText(Security.SecurityPermission.AdministerIntegrationAccess), Security.SecurityManager.SecurityApplicationText(Security.SecurityPermission.AdministerIntegrationAccess) });

                notificationService.Notify(errorMessage, string.Empty, NotificationResultOption.OK, NotificationImage.Error, NotificationResult.OK);
                _log.Error(errorMessage);

                return false;
            }

            // check librarian permissions for lib files.
            if (Path.HasLibPrefix(sourceFile.FullName))
            {
                // The librarian data decides which deployment right applies: published files need
                // PublishedFilesDeploymentAccess, unpublished ones need
                // UnpublishedFilesDeploymentAccess.
                ILibrarian_FileInfo fileInfo = sourceFile.FileInfo.Librarian;

                // With no librarian data no deployment right is checked, so the administer right
                // alone lets the deployment go ahead.
                if (fileInfo != null)
                {
                    // when file is published.
                    if (fileInfo.IsPublished && 
                        Security.SecurityManager.Instance.HasPermission(Security.SecurityPermission.PublishedFilesDeploymentAccess) == false)
                    {
                        // state marks the denial; the message is built for the published-files
                        // right so it names the right that failed.
                        state = true;
                        errorMessage = Security.SecurityMessage.GetDescription(Security.SecurityMessage.MsgNum.E1015, new string[] { WindowsIdentity.GetCurrent().Name, Security.SecurityManager.SecurityPermissionText(Security.SecurityPermission.PublishedFilesDeploymentAccess), Security.SecurityManager.SecurityApplicationText(Security.SecurityPermission.PublishedFilesDeploymentAccess) });
                    }
                    // when file is unpublished.
                    else if (fileInfo.IsPublished == false && 
                        Security.SecurityManager.Instance.HasPermission(Security.SecurityPermission.UnpublishedFilesDeploymentAccess) == false)
                    {
                        state = true;
                        errorMessage = Security.SecurityMessage.GetDescription(Security.SecurityMessage.MsgNum.E1015, new string[] { WindowsIdentity.GetCurrent().Name, Security.SecurityManager.SecurityPermissionText(Security.SecurityPermission.UnpublishedFilesDeploymentAccess), Security.SecurityManager.SecurityApplicationText(Security.SecurityPermission.UnpublishedFilesDeploymentAccess) });
                    }
                }
            }
            else if (Security.SecurityManager.Instance.HasPermission(Security.SecurityPermission.UnpublishedFilesDeploymentAccess) == false)
            {
                // Paths without the library prefix are handled like unpublished files and need
                // UnpublishedFilesDeploymentAccess.
                state = true;
                errorMessage = Security.SecurityMessage.GetDescription(Security.SecurityMessage.MsgNum.E1015, new string[] { WindowsIdentity.GetCurrent().Name, Security.SecurityManager.SecurityPermissionText(Security.SecurityPermission.UnpublishedFilesDeploymentAccess), Security.SecurityManager.SecurityApplicationText(Security.SecurityPermission.UnpublishedFilesDeploymentAccess) });
            }

            // Single reporting point for the three deployment-right denials above, each shown and
            // logged once.
            if (state)
            {
                notificationService.Notify(errorMessage, string.Empty, NotificationResultOption.OK, NotificationImage.Error, NotificationResult.OK);
                _log.Error(errorMessage);

                return false;
            }
            
            // Reached only when the administer right and the deployment right that applies were
            // both found, or when a library file has no librarian data.
            return true;
        }

        /// <summary>
        /// Gets the integration XML content from archive file.
        /// </summary>
        /// <param name="sourcePath">The integration archive file's source path.</param>
        /// <param name="integrationDeploymentSettings">The integration deployment settings.</param>
        /// <exception cref="Seagull.Repository.Exceptions.RepositoryFileNotFoundException">
        /// When integration archive file not found.
        /// </exception>
        public static void GetIntegrationFileXMLContent(string sourcePath, IntegrationDeploymentSettings integrationDeploymentSettings)
        { 
            // A blank path returns with integrationDeploymentSettings left unchanged.
            if (string.IsNullOrWhiteSpace(sourcePath))
            {
                return;
            }

            // also allow unpublished files.
            var repoSettings = new RepositorySettings()
            {
                Librarian = new LibrarianSettings()
                {
                    AllowUnpublishedFiles = true
                }
            };

            var sourceFile = RepositoryFile.FromPath(sourcePath, repoSettings);

            // Unlike HasPermissionToDeploy, a missing file is thrown here without being logged
            // first.
            if (sourceFile == null || sourceFile.Exists() == false)
            {
                var message = string.Format(Properties.Resources.IntegrationFile_NotFound, sourcePath);

                throw new RepositoryFileNotFoundException(message);
            }

            // check if the source is TrueLogic file then read TrueLogic file contents directly.
            if (sourceFile.FullName.EndsWith(".tl"))
            {
                // EndsWith here is case-sensitive, so a name ending in ".TL" falls through to the
                // text read below. ContentBytes is set and ContentXML is not touched; the return
                // keeps the text read from running as well.
                integrationDeploymentSettings.ContentBytes = sourceFile.ReadAllBytes();

                return;
            }

            // Every other file is read as UTF-8 text into ContentXML.
            integrationDeploymentSettings.ContentXML = sourceFile.ReadAllText(Encoding.UTF8, null, true);
        }
        #endregion
    }
}
