using Seagull.Security;
using Xunit;

namespace Security.Tests
{
    public class CatalogueTests
    {
        [Fact]
        public void PermissionAndApplicationTexts()
        {
            Assert.Equal("Save Format As", SecurityManager.SecurityPermissionText(SecurityPermission.BarTender_SaveFormatAs));
            Assert.Equal("Run", SecurityManager.SecurityPermissionText(SecurityPermission.ApplicationStart));
            Assert.Equal("Printer Maestro", SecurityManager.SecurityApplicationText(SecurityApplication.Maestro));
            Assert.Equal("Librarian: File States", SecurityManager.SecurityApplicationText(SecurityApplication.Librarian_FileStates));
            // Aliases of one right combined with | name that right.
            var combined = SecurityPermission.Create | SecurityPermission.Read | SecurityPermission.Update;
            Assert.Equal("Administer Security", SecurityManager.SecurityPermissionText(combined));
            Assert.Equal("Administration Console", SecurityManager.SecurityApplicationText(combined));
            Assert.Equal("The user 'ann' does not have the permission 'Run' of Printer Maestro.",
                         SecurityMessage.GetDescription(SecurityMessage.MsgNum.E1015, "ann",
                             SecurityManager.SecurityPermissionText(SecurityPermission.ApplicationStart),
                             SecurityManager.SecurityApplicationText(SecurityApplication.Maestro)));
        }

        [Fact]
        public void PermissionsPackApplicationAndBit()
        {
            Assert.Equal(917505, (int)SecurityPermission.SECURITY_SIGNATURES_CONFIGURE_917505);
            Assert.Equal(SecurityApplication.AdminConsole, SecurityManager.GetSecurityApplication(SecurityPermission.SECURITY_SIGNATURES_CONFIGURE_917505));
            Assert.Equal(2u, SecurityManager.GetPermissionBit(SecurityPermission.AdminConsole_AdministerSecurity));
            Assert.Equal(SecurityPermission.PrintPortalPrint,
                         SecurityPermission.AdministerPrinting | SecurityPermission.CanPreview | SecurityPermission.CanHostedBrowseMailMerge);
        }

        [Fact]
        public void ApplicationPermissionsListHiddenOnlyWhenAsked()
        {
            var all = SecurityManager.GetAllPermissionsForApplication(SecurityApplication.IntegrationBuilder, true, true);
            var shown = SecurityManager.GetAllPermissionsForApplication(SecurityApplication.IntegrationBuilder, false, true);

            Assert.Contains(SecurityPermission.IntegrationBuilder_ModifyTaskLists, all);
            Assert.DoesNotContain(SecurityPermission.IntegrationBuilder_ModifyTaskLists, shown);
            Assert.Equal(new[] { SecurityPermission.BarTender_Administer },
                         SecurityManager.ImpliedPermissions(SecurityPermission.BarTender_SaveFormat));
        }
    }
}
