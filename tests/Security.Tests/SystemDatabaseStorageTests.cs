using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using Seagull.BtSystem;
using Seagull.BtSystem.Client;
using Seagull.Security;
using Xunit;

namespace Security.Tests
{
    [Collection("LocalSettings")]
    public class SystemDatabaseStorageTests
    {
        /// <summary>
        /// The System Database service's named data, kept in memory, published where the library
        /// looks for the local service.
        /// </summary>
        private class LoopbackSystemData : MarshalByRefObject, ISystemData
        {
            public readonly Dictionary<string, byte[]> Data = new Dictionary<string, byte[]>();

            public byte[] GetData(string name, object data = null)
            {
                byte[] value;
                return Data.TryGetValue(name, out value) ? value : null;
            }

            public bool SaveData(string name, byte[] value, object data = null)
            {
                Data[name] = value;
                return true;
            }

            public bool CanConnect(ref string errMsg, object data = null)
            {
                return true;
            }

            public DateTime GetLastWriteTime(string name)
            {
                return DateTime.Now;
            }
        }

        [Fact]
        public void SettingsStoredInTheSystemDatabaseAreReadFromIt()
        {
            var service = new LoopbackSystemData();
            var channel = new IpcServerChannel("loopback", ServerStatelessConnection.LocalChannelName);
            ChannelServices.RegisterChannel(channel, false);
            var published = RemotingServices.Marshal(service, typeof(ISystemData).Name);
            try
            {
                SystemDatabase.Refresh();
                Assert.True(SystemDatabase.Configured);

                var doc = new SecurityXmlDoc();
                doc.SecurityStorage.Method = SecurityStorageElement.MethodOption.Database;
                var user = new UserRightElement("nobody", "", "nobody", "S-1-5-21-1-2-3-1001", AccountType.User);
                doc.UserRights.Add(user.SID, user);
                SecurityManager.WriteUpdatedSecurityXmlDocument(doc);

                Assert.Contains("S-1-5-21-1-2-3-1001", Encoding.Unicode.GetString(service.Data["Security"]));
                var read = SecurityManager.GetSecurityXmlDocument();
                Assert.Equal(SecurityStorageElement.MethodOption.Database, read.SecurityStorage.Method);
                Assert.True(read.UserRights.ContainsKey("S-1-5-21-1-2-3-1001"));

                // Saved locally while the database is set up: the database keeps a stub that
                // sends readers to the local file.
                doc.SecurityStorage.Method = SecurityStorageElement.MethodOption.Local;
                SecurityManager.WriteUpdatedSecurityXmlDocument(doc);
                Assert.Contains("Method='Local'", Encoding.Unicode.GetString(service.Data["Security"]));
                read = SecurityManager.GetSecurityXmlDocument();
                Assert.Equal(SecurityStorageElement.MethodOption.Local, read.SecurityStorage.Method);
                Assert.True(read.UserRights.ContainsKey("S-1-5-21-1-2-3-1001"));
            }
            finally
            {
                RemotingServices.Disconnect(service);
                ChannelServices.UnregisterChannel(channel);
                SystemDatabase.Refresh();
                System.IO.File.Delete(SettingsFixture.Folder + "\\databaseSecuritySettingsCache.xml");
            }
        }

        [Fact]
        public void UnreadableDatabaseWithACorruptCacheDeniesAll()
        {
            // The service answers but holds no settings, and the cache of its last settings is damaged.
            var service = new LoopbackSystemData();
            var channel = new IpcServerChannel("loopback", ServerStatelessConnection.LocalChannelName);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(service, typeof(ISystemData).Name);
            string cache = SettingsFixture.Folder + "\\databaseSecuritySettingsCache.xml";
            System.IO.Directory.CreateDirectory(SettingsFixture.Folder);
            System.IO.File.WriteAllText(cache, "damaged");
            try
            {
                SystemDatabase.Refresh();
                var doc = SecurityManager.GetSecurityXmlDocument();
                Assert.Equal(uint.MaxValue, doc.UserRights.Values.Single().Application[SecurityApplication.BarTender].Deny);
            }
            finally
            {
                RemotingServices.Disconnect(service);
                ChannelServices.UnregisterChannel(channel);
                SystemDatabase.Refresh();
                System.IO.File.Delete(cache);
            }
        }
    }
}
