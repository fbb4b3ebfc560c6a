using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Runs each custom action of 026 and 027 through the example installer host, in a scratch home folder.
    /// </summary>
    public class CustomActionTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "Installer.Tests." + Guid.NewGuid().ToString("N"));

        public CustomActionTests() { Directory.CreateDirectory(_home); }

        public void Dispose() { Directory.Delete(_home, true); }

        private string Run(params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomActionHost.exe") + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["HOME"] = _home;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void AddPreferredLanguageRequestsTheDetectedLanguageAndItsFeatures()
        {
            string output = Run("AddPreferredLanguage", "DETECTED_BT_LANGUAGE=de-DE", "Feature:Languages", "Feature:German", "Feature:GER_Help", "Feature:FRE_Help");
            Assert.Contains("Feature Languages=Local\nFeature German=Local\nFeature GER_Help=Local\nResult: 0", output);
            Assert.DoesNotContain("FRE_Help=", output);
        }

        [Fact]
        public void ForceUpgradePropertyWritesTheActionPropertiesWhenNoRelatedProductIsFound()
        {
            string output = Run("ForceUpgradeProperty", "BT_ULTRALITE=NO", "UPGRADECODE_BT_CURRENT=6A1E2E52-2A6F-4E6B-8F4E-6B1D2F3C4A5B");
            Assert.Contains("Property ISACTIONPROP4=\n", output);
            Assert.Contains("Property ISACTIONPROP10=\nResult: 0", output);
            Assert.DoesNotContain("ISACTIONPROP3", output);
        }

        [Fact]
        public void CheckBPPAccountPasswordDropsThePortalWhenTheLogonFails()
        {
            string output = Run("CheckBPPAccountPassword", "PRINTPORTAL_ACCOUNT_PASSWORD=secret", "Feature:BPP=Local");
            Assert.Contains("PRINTPORTAL_ACCOUNT_PASSWORD is incorrect", output);
            Assert.Contains("Feature BPP=Absent\nResult: 0", output);
        }

        [Fact]
        public void DocumentsAreRestoredFromTheBackupAndTheBackupCleanedUp()
        {
            Directory.CreateDirectory(Path.Combine(_home, "BarTender_OLD", "Formats"));
            File.WriteAllText(Path.Combine(_home, "BarTender_OLD", "Formats", "Label.btw"), "label");
            File.WriteAllText(Path.Combine(_home, "BarTender_OLD", "blank.txt"), "");
            Assert.Contains("Result: 0", Run("RestoreDocuments"));
            Assert.Equal("label", File.ReadAllText(Path.Combine(_home, "BarTender", "Formats", "Label.btw")));

            Assert.Contains("Result: 0", Run("RestoreFormatsCleanup", "BACKUP_FORMATS=1"));
            Assert.False(Directory.Exists(Path.Combine(_home, "BarTender_OLD")));
            Assert.True(Directory.Exists(Path.Combine(_home, "BarTender")));
            Assert.Contains("Result: 0", Run("RestoreFormatsCleanup", "BACKUP_FORMATS=0"));
            Assert.False(Directory.Exists(Path.Combine(_home, "BarTender")));
        }

        [Fact]
        public void RemoveDesktopShortcutRemovesTheEditionsShortcut()
        {
            Directory.CreateDirectory(Path.Combine(_home, "Desktop"));
            File.WriteAllText(Path.Combine(_home, "Desktop", "BarTender.lnk"), "");
            File.WriteAllText(Path.Combine(_home, "Desktop", "BarTender UltraLite.lnk"), "");
            Assert.Contains("Result: 0", Run("RemoveDesktopShortcut", "BT_ULTRALITE=No"));
            Assert.False(File.Exists(Path.Combine(_home, "Desktop", "BarTender.lnk")));
            Assert.True(File.Exists(Path.Combine(_home, "Desktop", "BarTender UltraLite.lnk")));
        }

        [Fact]
        public void SaveBPPConfigCopiesThePortalConfigAside()
        {
            Directory.CreateDirectory(Path.Combine(_home, "BarTender"));
            File.WriteAllText(Path.Combine(_home, "BarTender", "config.xml"), "<config />");
            string output = Run("SaveBPPConfig", "IISROOTFOLDER=" + _home);
            string saved = output.Substring(output.IndexOf("Property BPP_CONFIG_PATH=") + 25).Split('\n')[0];
            Assert.Equal("<config />", File.ReadAllText(saved));
            File.Delete(saved);
        }

        [Fact]
        public void RestoreBPPConfigPutsThePortalConfigBackUnderTheIisRoot()
        {
            Directory.CreateDirectory(Path.Combine(_home, "BarTender"));
            string saved = Path.Combine(_home, "saved.xml");
            File.WriteAllText(saved, "<config />");
            Assert.Contains("Result: 0", Run("RestoreBPPConfig", "BPP_CONFIG_PATH=" + saved, "IISROOTFOLDER=" + _home));
            Assert.Equal("<config />", File.ReadAllText(Path.Combine(_home, "BarTender", "config.xml")));
        }

        [Fact]
        public void ActionsReportTheirFailuresAndTheUsersCancel()
        {
            string output = Run("ProccessDetectedLicenseServer", "SLS_PRIMARY=");
            Assert.Contains("Error: SLS_PRIMARY property is null.\nResult: 1603", output);
            Assert.Contains("Could not find UltraLite.xml", Run("DoUltraLite", "SETUPEXEDIR=" + _home, "INSTALLDIR=" + _home));
            Assert.Contains("User Exit YES\nResult: 1602", Run("CheckForUserCancel", "IS_USER_EXIT=1"));
        }

        [Fact]
        public void DoUltraLiteUninstallRemovesTheLicenseFile()
        {
            File.WriteAllText(Path.Combine(_home, "License.xml"), "");
            Assert.Contains("License.xml has been removed.\nResult: 0", Run("DoUltraLiteUninstall", "INSTALLDIR=" + _home));
            Assert.False(File.Exists(Path.Combine(_home, "License.xml")));
        }

        // Actions whose work is a Windows host (regsvr32, services, IIS, the shell, msi.dll, fixed Windows
        // paths): each logs what failed and lets the installation go on.
        [Theory]
        [InlineData("RegisterImageCapture")]
        [InlineData("UnRegisterImageCapture")]
        [InlineData("RegisterShellExtension")]
        [InlineData("UnRegisterShellExtension")]
        [InlineData("RegisterBarTenderPrintClient")]
        [InlineData("UnRegisterBarTenderPrintClient")]
        [InlineData("RegisterBarTenderPrintClientWPS")]
        [InlineData("UnRegisterBarTenderPrintClientWPS")]
        [InlineData("StopAllServices")]
        [InlineData("SaveSystemDatabaseConfig")]
        [InlineData("RestoreSystemDatabaseConfig")]
        [InlineData("RestoreBPPConfig")]
        [InlineData("Update10Installers")]
        [InlineData("RemoveOldWPSStartMenu")]
        [InlineData("StartLicenseServer")]
        [InlineData("UninstallStartMenuDroppings")]
        [InlineData("BPPLoadUserProfileTrue")]
        public void WindowsHostActionsGoOnWhereTheHostIsAbsent(string action)
        {
            string output = Run(action, "INSTALLDIR=" + _home, "IISROOTFOLDER=" + _home, "ProductName=BarTender",
                "UPGRADECODE_BT_CURRENT=6A1E2E52-2A6F-4E6B-8F4E-6B1D2F3C4A5B", "BPP_CONFIG_PATH=" + _home, "SDS_CONFIG_PATH=" + _home);
            Assert.Contains("Log: Calling custom action ", output);
            Assert.EndsWith("Result: 0\n", output);
        }
    }
}
