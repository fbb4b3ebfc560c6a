using System.Xml;
using Seagull.BtSystem.Support;
using Seagull.Security;
using Xunit;

namespace Security.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void ThisMachineIsUnlicensed()
        {
            Licensing.Refresh();

            Assert.Equal(BtEdition.None, Licensing.Edition);
            Assert.False(Licensing.IsTrial);
            Assert.False(Licensing.IsFeatureLicensed(Licensing.SecurityFeature.ConfigAndEnforcement));
            Assert.False(Licensing.IsFeatureLicensed(Licensing.SecurityFeature.Encryption));
            Assert.False(Licensing.IsFeatureLicensed(Licensing.SecurityFeature.Logging));
            Assert.False(Licensing.IsFeatureLicensed(Licensing.SecurityFeature.FundamentalPrintFunctions));
        }

        [Fact]
        public void UnlicensedEncryptionKeysAreNotSaved()
        {
            var doc = new SecurityXmlDoc();
            doc.EncryptionKeys.Add(new EncryptionKeyElement("Key", "") { IsActiveKey = true });
            doc.EncryptWhenSaving = true;

            var xml = new XmlDocument();
            xml.LoadXml(doc.Serialize(true));

            Assert.Null(xml.SelectSingleNode("/Security/Encryption"));
        }

        [Fact]
        public void EditionsOfEachFeature()
        {
            Assert.Equal(Licensing.BarTenderEditions.AutomationEdition | Licensing.BarTenderEditions.EnterpriseAutomationEdition | Licensing.BarTenderEditions.Trial,
                         Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.ConfigAndEnforcement));
            Assert.Equal(Licensing.BarTenderEditions.AutomationEdition | Licensing.BarTenderEditions.EnterpriseAutomationEdition,
                         Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.Encryption));
            Assert.Equal(Licensing.BarTenderEditions.EnterpriseAutomationEdition | Licensing.BarTenderEditions.Trial,
                         Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.DigitalSignatures));
            // Printing: every edition and a valid trial, not an expired trial.
            Assert.Equal(Licensing.BarTenderEditions.Any & ~Licensing.BarTenderEditions.ExpiredTrial,
                         Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.FundamentalPrintFunctions));
        }
    }
}
