using System.IO;
using System.Linq;
using Seagull.Security;
using Xunit;

namespace Security.Tests
{
    [Collection("LocalSettings")]
    public class SecuritySettingsTests
    {
        // Fake domain-less SIDs: local accounts are matched by name, the SID only keys the entry.
        private static UserRightElement Account(string name, string sid, AccountType type)
        {
            return new UserRightElement(name, "", name, sid, type);
        }

        [Fact]
        public void LocalSettingsAreSavedAndReadBack()
        {
            var doc = new SecurityXmlDoc();
            doc.Security.SecurityEnabled = true;
            doc.SecurityStorage.Method = SecurityStorageElement.MethodOption.Local;
            var user = Account("nobody", "S-1-5-21-1-2-3-1001", AccountType.User);
            user.Application[SecurityApplication.Librarian].Deny = SecurityManager.GetPermissionBit(SecurityPermission.Librarian_EditFiles);
            doc.UserRights.Add(user.SID, user);

            SecurityManager.WriteUpdatedSecurityXmlDocument(doc);

            Assert.True(File.Exists(SettingsFixture.LocalFile));
            Assert.True(SecurityManager.IsLocalSecurityFile(SettingsFixture.LocalFile));
            var read = SecurityManager.GetSecurityXmlDocument();
            Assert.True(read.LoadedXML);
            Assert.True(read.Security.SecurityEnabled);
            var back = read.UserRights["S-1-5-21-1-2-3-1001"];
            Assert.Equal("nobody", back.Name);
            Assert.Equal(AccountType.User, back.AccountType);
            Assert.Equal(SecurityManager.GetPermissionBit(SecurityPermission.Librarian_EditFiles),
                         back.Application[SecurityApplication.Librarian].Deny);
            Assert.Equal(SecurityManager.GetDefaultApplicationPermissions(SecurityApplication.BarTender),
                         back.Application[SecurityApplication.BarTender].Allow);
        }

        [Fact]
        public void PermissionsFollowUserGroupAndApplicationRights()
        {
            // The user "nobody" is in the group "nogroup" (Debian's accounts).
            var doc = new SecurityXmlDoc();
            doc.SecurityStorage.Method = SecurityStorageElement.MethodOption.Local;
            var group = Account("nogroup", "S-1-5-21-1-2-3-2001", AccountType.Group);
            group.Application[SecurityApplication.BarTender].Allow |= SecurityManager.GetPermissionBit(SecurityPermission.BarTender_Administer);
            var user = Account("nobody", "S-1-5-21-1-2-3-1001", AccountType.User);
            user.Application[SecurityApplication.BarTender].Deny = SecurityManager.GetPermissionBit(SecurityPermission.BarTender_SaveFormat);
            doc.UserRights.Add(group.SID, group);
            doc.UserRights.Add(user.SID, user);
            SecurityManager.WriteUpdatedSecurityXmlDocument(doc);

            var security = SecurityManager.Instance;
            // Granted through the group; the user's own deny wins over the group's allow.
            Assert.True(security.UserHasPermission("nobody", false, SecurityPermission.BarTender_Administer));
            Assert.False(security.UserHasPermission("nobody", false, SecurityPermission.BarTender_SaveFormat));
            // Rights are per application: the default grants running Print Station, not administering it.
            Assert.True(security.UserHasPermission("nobody", false, SecurityPermission.PrintStation_Run));
            Assert.False(security.UserHasPermission("nobody", false, SecurityPermission.PrintStation_Administer));
            // The current user is neither of them, and Everyone has no entry here.
            Assert.False(security.HasPermission(SecurityPermission.BarTender_Run));
            Assert.DoesNotContain(SecurityPermission.BarTender_Run, security.GetCurrentUserEffectivePermissions());
        }

        [Fact]
        public void WithoutSettingsEveryoneGetsTheDefaultRights()
        {
            File.Delete(SettingsFixture.LocalFile);

            var doc = SecurityManager.GetSecurityXmlDocument();

            var everyone = doc.UserRights.Values.Single();
            Assert.Equal("S-1-1-0", everyone.SID);
            Assert.Equal(SecurityManager.GetDefaultApplicationPermissions(SecurityApplication.AdminConsole),
                         everyone.Application[SecurityApplication.AdminConsole].Allow);
            Assert.Equal(0u, everyone.Application[SecurityApplication.AdminConsole].Deny);
        }

        [Fact]
        public void UnreachableSharedFileWithoutCacheDeniesAll()
        {
            File.Delete(SettingsFixture.Folder + "\\sharedFileSecuritySettingsCache.xml");
            File.WriteAllText(SettingsFixture.LocalFile,
                "<?xml version='1.0' encoding='utf-8'?><Security Enabled='True' Version='11.0'>" +
                "<SecurityStorage Method='File' File='/nonexistent/SecuritySettings.xml' ErrorHandling='Cache'/>" +
                "<SecurityOptions AllowLoginOverride='False'/></Security>");

            var doc = SecurityManager.GetSecurityXmlDocument();

            Assert.Equal(uint.MaxValue, doc.UserRights.Values.Single().Application[SecurityApplication.BarTender].Deny);
        }

        private const string EnabledSettings =
            "<?xml version='1.0' encoding='utf-8'?><Security Enabled='True' Version='11.0'>" +
            "<SecurityStorage Method='Local' ErrorHandling='Deny'/><SecurityOptions AllowLoginOverride='False'/></Security>";

        [Fact]
        public void LoadOfTextThatIsNotXmlReturnsFalseAndCleans()
        {
            var doc = new SecurityXmlDoc();
            Assert.True(doc.Load(EnabledSettings));

            Assert.False(doc.Load(""));
            Assert.False(doc.LoadedXML);
            Assert.False(doc.Security.SecurityEnabled);
        }

        [Fact]
        public void EditsToACloneLeaveTheOriginal()
        {
            var doc = new SecurityXmlDoc();
            Assert.True(doc.Load(EnabledSettings));

            var clone = doc.Clone();
            Assert.True(clone.Security.SecurityEnabled);
            clone.Security.SecurityEnabled = false;
            clone.UserRights.Add("S-1-5-21-1-2-3-1001", Account("nobody", "S-1-5-21-1-2-3-1001", AccountType.User));

            Assert.True(clone.LoadedXML);
            Assert.True(doc.Security.SecurityEnabled);
            Assert.Empty(doc.UserRights);
        }

        [Fact]
        public void SettingsOfVersion10_1AreUpgraded()
        {
            var doc = new SecurityXmlDoc();
            Assert.True(doc.Load(
                "<?xml version='1.0' encoding='utf-8'?><Security Enabled='True' Version='10.1'>" +
                "<SecurityStorage Method='Local' ErrorHandling='Deny'/><SecurityOptions AllowLoginOverride='False'/>" +
                "<UserRights><User Name='nobody' SID='S-1-5-21-1-2-3-1001'>" +
                "<ApplicationRights Application='BarTender' Allow='00000001' Deny='00000000'/></User></UserRights></Security>"));

            Assert.Equal("11.0", doc.Security.Version);
            Assert.True(doc.Security.AlwaysDeferToLocalSecurity);
            var user = doc.UserRights["S-1-5-21-1-2-3-1001"];
            Assert.Equal(1u, user.Application[SecurityApplication.BarTender].Allow);
            Assert.Equal(SecurityManager.GetDefaultApplicationPermissions(SecurityApplication.AdminConsole),
                         user.Application[SecurityApplication.AdminConsole].Allow);
        }
    }
}
