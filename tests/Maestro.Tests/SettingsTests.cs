using System.Linq;
using System.Windows.Forms;
using Maestro.Application;
using Maestro.Library;
using Maestro.Library.Sql;
using Maestro.Shared;
using Xunit;

namespace Maestro.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void DatabaseSetupReportsAServerItCannotReach()
        {
            string version;
            SqlDatabaseSetup setup = new SqlDatabaseSetup("server=localhost,1;uid=sa;pwd=none;Connect Timeout=3", "Maestro");
            Assert.Equal(SqlDatabaseSetupStatus.InvalidServerConnection, setup.TestDatabaseConnection(out version));
        }

        [Fact]
        public void LicenceTestingDialogShowsTheSavedStringAndGrantsNothing()
        {
            LicenseTesting.SaveLicenseString(LicenseTesting.CreateKeyValue(true, LicenseTesting.LicenseEdition.professional));
            using (LicenseTestingForm form = new LicenseTestingForm())
            {
                Assert.True(((CheckBox)form.Controls.Find("showAtStartCheckBox", true).Single()).Checked);
                Assert.True(((RadioButton)form.Controls.Find("professionalRadioButton", true).Single()).Checked);
            }
            Assert.False(BusinessLogic.Shared.Licensing.IsFeatureLicensed(BusinessLogic.Shared.Licensing.MaestroFeature.Inventory));
        }

        [Fact]
        public void UsageConvertsBetweenTrackingAndBaseUnits()
        {
            Assert.Equal(1.5, InventoryUtility.ConvertToTrackingUnits("Meters", 1500));
            Assert.Equal(10, InventoryUtility.ConvertToTrackingUnits("Feet", InventoryUtility.ConvertToBaseUnits("Feet", 10)), 6);
            Assert.Equal(2, InventoryUtility.ConvertToTrackingUnits("Weeks", InventoryUtility.DaysToSeconds(14)));
        }

        [Fact]
        public void AssociationFindersLeaveDeletedRowsOut()
        {
            NetworkDataSet data = new NetworkDataSet();
            data.ItemAssociation.AddItemAssociationRow("{a}", "{printer}", "{item}", "Pages", true, 100, 30, 10, 0, System.DateTime.UtcNow, false, 0);
            data.ItemAssociation.AddItemAssociationRow("{b}", "{printer}", "{item}", "Pages", true, 100, 30, 10, 0, System.DateTime.UtcNow, true, 0);

            Assert.Single(data.ItemAssociation.FindByOwnerGuidItemGuid("{printer}", "{item}"));
            Assert.Equal(2, data.ItemAssociation.FindByItemGuid("{item}", true).Length);
        }

        [Fact]
        public void JobStatusTextNamesTheSetFlags()
        {
            Assert.Equal("Printing, Paper Out", Formatting.GetJobStatusText(0x10 | 0x40));
            Assert.Equal("Queued", Formatting.GetJobStatusText(0));
        }
    }
}
