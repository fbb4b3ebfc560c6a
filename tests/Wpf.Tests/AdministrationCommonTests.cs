using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Common.Models;
using Seagull.Security;
using Xunit;

namespace Wpf.Tests
{
    /// <summary>The System Service as the status models see it, in a fixed state.</summary>
    public class FixedServiceStatus : ISystemServiceStatusModel
    {
        public FixedServiceStatus(SystemServiceStatus status)
        {
            Status = status;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public SystemServiceStatus Status { get; private set; }
        public bool IsInstalled { get { return Status != SystemServiceStatus.NotInstalled; } }
        public bool IsRunning { get { return Status == SystemServiceStatus.Running; } }
        public bool IsStopped { get { return Status == SystemServiceStatus.Stopped; } }
        public bool IsStarting { get { return Status == SystemServiceStatus.StartPending; } }
        public bool IsStopping { get { return Status == SystemServiceStatus.StopPending; } }
        public Task Start() { return null; }
        public void Cancel() { }
        public void StartSystemService() { }
        public void StopSystemService() { }
    }

    public class PermissionsListener : IHandle<CurrentUserPermissionsChangedMessage>
    {
        public readonly List<CurrentUserPermissionsChangedMessage> Received = new List<CurrentUserPermissionsChangedMessage>();

        public void Handle(CurrentUserPermissionsChangedMessage message)
        {
            Received.Add(message);
        }
    }

    public class AdministrationCommonTests
    {
        private static void WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void DatabaseStatusFollowsAServiceThatIsNotRunning()
        {
            var model = new SystemDbStatusModel(new FixedServiceStatus(SystemServiceStatus.Stopped));
            WaitFor(() => model.ConnectionErrorMessage != null);
            model.Cancel();

            Assert.Equal(SystemDatabaseStatus.SystemServiceError, model.Status);
            Assert.True(model.IsServiceInErrorState);
            Assert.False(model.IsConfigured);
            Assert.False(model.IsConnected);
            Assert.Contains("not running", model.ConnectionErrorMessage);

            model = new SystemDbStatusModel(new FixedServiceStatus(SystemServiceStatus.NotInstalled));
            WaitFor(() => model.ConnectionErrorMessage != null);
            model.Cancel();
            Assert.Contains("not installed", model.ConnectionErrorMessage);
        }

        [Fact]
        public void SavedSecuritySettingsAreWrittenAndAnnounced()
        {
            var file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Seagull Security\\SecuritySettings.xml";
            var saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                var doc = new SecurityXmlDoc();
                doc.SecurityStorage.Method = SecurityStorageElement.MethodOption.Local;
                var everyone = new UserRightElement("Everyone", "", "Everyone", "S-1-1-0", AccountType.Group);
                doc.UserRights.Add(everyone.SID, everyone);
                SecurityManager.WriteUpdatedSecurityXmlDocument(doc);

                var events = new EventAggregator();
                var listener = new PermissionsListener();
                events.Subscribe(listener);
                var model = new SecurityModel(events);
                Assert.False(model.IsSecurityEnabled);

                // Everyone holds the default rights.
                model.IsSecurityEnabled = true;
                model.Save();
                Assert.Single(listener.Received);
                Assert.NotEmpty(listener.Received[0].CurrentUserPermissions);
                Assert.True(SecurityManager.GetSecurityXmlDocument().Security.SecurityEnabled);

                // Once Everyone is removed, the user holds none.
                model.UserRights.Remove(everyone.SID);
                model.Save();
                Assert.Equal(2, listener.Received.Count);
                Assert.Empty(listener.Received[1].CurrentUserPermissions);
                Assert.Empty(SecurityManager.GetSecurityXmlDocument().UserRights);

                // Saving again with the same permissions announces nothing.
                model.Save();
                Assert.Equal(2, listener.Received.Count);
            }
            finally
            {
                if (saved != null)
                    File.WriteAllBytes(file, saved);
                else
                    File.Delete(file);
            }
        }
    }
}
