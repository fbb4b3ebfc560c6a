using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Console;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.Security.ViewModels;
using Seagull.Administration.Module.WindowsServices.Models;
using Seagull.Administration.ViewModels;
using Seagull.BtSystem.Support;
using Seagull.IO;
using Seagull.Security;
using Seagull.Wpf.Mvvm.Services;
using Xunit;

namespace Administration.Tests
{
    /// <summary>
    /// The machine's local security settings file is written by the pages; it is put back afterwards.
    /// </summary>
    public sealed class SettingsFixture : IDisposable
    {
        public static readonly string LocalFile =
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Seagull Security\\SecuritySettings.xml";

        private readonly byte[] _saved = File.Exists(LocalFile) ? File.ReadAllBytes(LocalFile) : null;

        public void Dispose()
        {
            if (_saved != null)
                File.WriteAllBytes(LocalFile, _saved);
            else
                File.Delete(LocalFile);
        }
    }

    [CollectionDefinition("LocalSettings")]
    public class LocalSettingsCollection : ICollectionFixture<SettingsFixture>
    {
    }

    /// <summary>The System Service as running.</summary>
    public class RunningService : ISystemServiceStatusModel
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public SystemServiceStatus Status { get { return SystemServiceStatus.Running; } }
        public bool IsInstalled { get { return true; } }
        public bool IsRunning { get { return true; } }
        public bool IsStopped { get { return false; } }
        public bool IsStarting { get { return false; } }
        public bool IsStopping { get { return false; } }
        public System.Threading.Tasks.Task Start() { return null; }
        public void Cancel() { }
        public void StartSystemService() { }
        public void StopSystemService() { }
    }

    [Collection("LocalSettings")]
    public class ConsoleTests
    {
        private const string Sid = "S-1-5-21-1-2-3-1001";

        /// <summary>The kernel as the console's start builds it (modules loaded by the plug-in locator).</summary>
        private static IKernel Start(params string[] commandLine)
        {
            var bootstrapper = new AppBootstrapper();
            bootstrapper.Configure(commandLine);
            return bootstrapper.Kernel;
        }

        /// <summary>
        /// A page from the start's host services and models. The System Service status model holds a WPF converter,
        /// which Mono cannot load, so the service is given as running.
        /// </summary>
        private static T Page<T>(Func<IKernel, ISystemServiceStatusModel, ISystemDbStatusModel, T> create)
            where T : AdministrationModuleScreen<T>
        {
            var kernel = Start();
            var service = new RunningService();
            var page = create(kernel, service, new SystemDbStatusModel(service));
            page.Context = kernel.Get<AdministrationModuleContext>();
            return page;
        }

        private static SecurityStorageViewModel StoragePage()
        {
            return Page((k, s, d) => new SecurityStorageViewModel(k.Get<SecurityModel>(), k.Get<IFileNameService>(), s, d,
                new FileAndPathValidator(), k.Get<SystemDatabaseWizardHelper>(), k.Get<INotification>(), k.Get<IEventAggregator>()));
        }

        private static SecurityLoggingViewModel LoggingPage()
        {
            return Page((k, s, d) => new SecurityLoggingViewModel(k.Get<SecurityModel>(), s, d, k.Get<SystemDatabaseWizardHelper>(),
                k.Get<INotification>(), k.Get<IEventAggregator>()));
        }

        /// <summary>Local settings with security on and one local user, "nobody".</summary>
        private static void WriteSettings()
        {
            var doc = new SecurityXmlDoc();
            doc.Security.SecurityEnabled = true;
            doc.SecurityStorage.Method = SecurityStorageElement.MethodOption.Local;
            var user = new UserRightElement("nobody", "", "nobody", Sid, AccountType.User);
            doc.UserRights.Add(user.SID, user);
            SecurityManager.WriteUpdatedSecurityXmlDocument(doc);
        }

        [Fact]
        public void ModulesLoadFromTheStartWithTheirLicenceStatus()
        {
            var kernel = Start("/StartPage=Security/Logging", "-unlocksecurity");
            var context = kernel.Get<AdministrationModuleContext>();
            Assert.Equal(new[] { "Security/Logging" }, context.Args[GlobalCommandLineOptions.StartPage]);
            Assert.True(context.Args.ContainsKey(GlobalCommandLineOptions.UnlockSecurity));
            Assert.Equal(Licensing.Edition, context.BarTenderEdition);
            var names = kernel.Get<PluginLocator>().Plugins.Select(a => a.GetName().Name).ToList();
            Assert.Contains("Seagull.Administration.Module.Security", names);
            Assert.Contains("Seagull.Administration.Module.SystemDb", names);

            var storage = StoragePage();
            var logging = LoggingPage();
            var signatures = Page((k, s, d) => new SecuritySignaturesViewModel(k.Get<SecurityModel>(), s, d, k.Get<INotification>(),
                k.Get<IEventAggregator>(), k.Get<SystemDatabaseWizardHelper>()));
            var modules = new List<IAdministrationModule> { storage, logging, signatures };
            var status = kernel.Get<ModuleLicenseStatus>();
            status.Load(modules);
            // This machine has no licence (edition None): no page is licensed.
            Assert.Equal(UnlicensedFeaturesFound.All, status.UnlicensedFeaturesFound);
            Assert.Empty(status.LicensedModules);

            // For an edition the test passes in: the Security features are in Enterprise Automation, not in Professional.
            var enterprise = new AdministrationModuleContext(context.Args, context.ApplicationName, BtEdition.Enterprise, false, true);
            storage.Context = enterprise;
            logging.Context = enterprise;
            signatures.Context = enterprise;
            status.Load(modules);
            Assert.Equal(UnlicensedFeaturesFound.None, status.UnlicensedFeaturesFound);
            Assert.Equal(3, status.LicensedModules.Count);
            storage.Context = new AdministrationModuleContext(context.Args, context.ApplicationName, BtEdition.Professional, false, true);
            status.Load(modules);
            Assert.Equal(UnlicensedFeaturesFound.Some, status.UnlicensedFeaturesFound);
        }

        [Fact]
        public void TheStartPageIsSelectedByItsPathAndReplacesTheActivePage()
        {
            // The console lists the pages that pass its licence check (none on this machine). Its initialisation names WPF's
            // Application, which Mono cannot load, so two pages are added to its list here as it adds them.
            var console = Start().Get<AdministrationViewModel>();
            var storage = StoragePage();
            var logging = LoggingPage();
            console.Items.Add(storage);
            console.Items.Add(logging);

            console.SelectItem("security / LOGGING");
            Assert.Same(logging, console.ActiveItem);
            console.SelectItem("Security");
            Assert.Same(storage, console.ActiveItem);
            console.SelectItem("Security/Unknown");
            Assert.Same(storage, console.ActiveItem);
        }

        [Fact]
        public void StorageChoiceIsSavedAndReadBack()
        {
            WriteSettings();
            var page = StoragePage();
            Assert.True(page.UseLocalFileStorage);

            page.UseSharedFileStorage = true;
            page.SharedStorageFileName = "settings.txt";
            Assert.False(page.CanSave);

            var shared = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            page.SharedStorageFileName = shared;
            page.ErrorHandlingUseCached = true;
            Assert.True(page.CanSave);
            page.Save();
            Assert.False(page.HasDataChanged);

            var read = SecurityManager.GetSecurityXmlDocument();
            Assert.Equal(SecurityStorageElement.MethodOption.File, read.SecurityStorage.Method);
            Assert.Equal(shared, read.SecurityStorage.FileName);
            Assert.Equal(SecurityStorageElement.ErrorHandlingOption.Cache, read.SecurityStorage.ErrorHandling);
            Assert.True(File.Exists(shared));
            Assert.True(StoragePage().UseSharedFileStorage);
            WriteSettings();
            File.Delete(shared);
        }

        [Fact]
        public void PermissionsOfAUserAreEditedSavedAndShownAsEffective()
        {
            WriteSettings();
            var page = Page((k, s, d) => new SecurityPermissionsViewModel(k.Get<SecurityModel>(), k.Get<UserSearchViewModel>(),
                k.Get<EffectivePermissionsViewModel>(), s, d, k.Get<SystemDatabaseWizardHelper>(), k.Get<INotification>(), k.Get<IEventAggregator>()));
            ((IActivate)page).Activate();
            var principal = page.SecurityPrincipals.Single(p => p.SID == Sid);
            var saveFormat = principal.Applications[SecurityApplication.BarTender].Permissions[SecurityPermission.BarTender_SaveFormat];
            Assert.True(saveFormat.EffectiveAllowed);

            saveFormat.Denied = true;
            Assert.True(page.CanSave);
            page.Save();

            var back = SecurityManager.GetSecurityXmlDocument().UserRights[Sid];
            var bit = SecurityManager.GetPermissionBit(SecurityPermission.BarTender_SaveFormat);
            Assert.Equal(bit, back.Application[SecurityApplication.BarTender].Deny & bit);
            Assert.False(saveFormat.EffectiveAllowed);
        }

        [Fact]
        public void LoggingSettingsAreSaved()
        {
            WriteSettings();
            var page = LoggingPage();
            Assert.False(page.HasDataChanged);
            page.SelectAllForApplication(SecurityApplication.BarTender);
            Assert.True(page.HasDataChanged);
            var selected = page.Applications[SecurityApplication.BarTender].Actions;
            Assert.NotEqual(0u, selected);

            page.Save();
            Assert.Equal(selected, SecurityManager.GetSecurityXmlDocument().Logging[SecurityApplication.BarTender].Actions);
        }

        [Fact]
        public void NewEncryptionKeyNeedsAName()
        {
            var dialog = Start().Get<NewEncryptionKeyViewModel>();
            Assert.NotNull(((IDataErrorInfo)dialog)["Key"]);
            Assert.False(dialog.CanAccept);

            dialog.Key = "Labels 2026";
            Assert.Null(((IDataErrorInfo)dialog)["Key"]);
            Assert.True(dialog.CanAccept);
        }

        [Fact]
        public void WindowsServicesReportWhatTheControllerReports()
        {
            // Mono has no service control manager: the lookup fails, and the row is marked with the error.
            var service = new WindowsServiceController("Spooler");
            Assert.True(service.HasServiceError);

            service.StartService();
            for (var i = 0; i < 100 && string.IsNullOrEmpty(service.ServiceMessage); i++)
                Thread.Sleep(50);
            Assert.True(service.HasServiceError);
            Assert.Equal(WindowsServiceControllerStatus.Unknown, service.ServiceStatus);
            Assert.NotEmpty(service.ServiceMessage);
        }
    }
}
