/*
 * Windows Installer custom actions, each run by the installer with its Session. Through Session
 * properties they read setup values, and some write values back. SaveSystemDatabaseConfig and
 * SaveBPPConfig copy a config file to a random temp file and store that path in SDS_CONFIG_PATH or
 * BPP_CONFIG_PATH. The matching Restore action then copies it back, so each Save must run first
 * and its property must still hold when the Restore runs. The other actions do the following:
 * patch a related product's cached package, write license server details into BTLM.ini and format
 * a key into PKC, start a service, delete Start Menu folders, set an app pool option, and write
 * license-based files into INSTALLDIR. Most actions log or swallow errors and still return
 * Success.
 */
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;
using System.Runtime.InteropServices;
using System.Linq;

namespace ManagedUserSettings
{
    public class CustomActions
    {
        /// <summary>
        /// Shell folder id passed to SHGetSpecialFolderPath in UninstallStartMenuDroppings to get
        /// the all-users Start Menu Programs folder.
        /// </summary>
        private const int CSIDL_COMMON_PROGRAMS = 0X0017;

        /// <summary>
        /// fCreate is passed as false by the caller, so the folder is only looked up, never
        /// created.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, [Out] StringBuilder lpszPath, int nFolder, bool fCreate);

        /// <summary>
        /// Reads the temp path stored by SaveSystemDatabaseConfig. If the property is empty or the
        /// file is gone, File.Exists is false, nothing is copied and the action still succeeds.
        /// </summary>
        [CustomAction]
        public static ActionResult RestoreSystemDatabaseConfig(Session session)
        {
            string sdsConfigPath = session["SDS_CONFIG_PATH"];

            session.Log("SDS Config path:" + session["SDS_CONFIG_PATH"]);

            // Must match the path SaveSystemDatabaseConfig copied from. Copy errors here, such as
            // a missing target directory, are not caught in this method.
            string configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Seagull\System\Service\Config.xml");

            if (File.Exists(sdsConfigPath))
                File.Copy(sdsConfigPath, configPath, true);

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SaveSystemDatabaseConfig(Session session)
        {
            string configPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Seagull\System\Service\Config.xml");
            // GetRandomFileName only makes up a name and creates no file, so the non-overwriting
            // File.Copy below creates it.
            string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // Set before the copy, and even when no config exists. In that case the restore finds
            // no file at this path and does nothing.
            session["SDS_CONFIG_PATH"] = tempPath;

            if (File.Exists(configPath))
            {
                try
                {
                    // A failed copy is swallowed, and the property then names a file that does not
                    // exist.
                    File.Copy(configPath, tempPath);
                }
                catch
                {
                    //Ignore
                }
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RestoreBPPConfig(Session session)
        {
            string configPath = session["BPP_CONFIG_PATH"];

            session.Log("BPP Config path:" + session["BPP_CONFIG_PATH"]);

            // The restore target is the IISROOTFOLDER-based path used by SaveBPPConfig.
            string localConfig = Path.Combine(session["IISROOTFOLDER"], @"BarTender\config.xml");
            try
            {
                // File.Exists returns false for a null or empty path, so a missing BPP_CONFIG_PATH
                // skips the copy; an existing file is overwritten.
                if (File.Exists(configPath))
                    File.Copy(configPath, localConfig, true);
            }
            catch (Exception ex)
            {
                // Just in case inetpub is somewhere else or the supplied path is empty.
                session.Log(ex.Message);
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult SaveBPPConfig(Session session)
        {
            string bppPath = string.Empty;
            // Random temp name; the file is only created if the source config exists and the copy
            // succeeds.
            string tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // Built inside the try so a missing IISROOTFOLDER is logged rather than failing
                // the action.
                bppPath = Path.Combine(session["IISROOTFOLDER"], @"BarTender\config.xml");
                if (File.Exists(bppPath))
                {
                    File.Copy(bppPath, tempPath);
                }
            }
            catch (Exception ex)
            {
                // Just in case inetpub is somewhere else or the supplied path is empty.
                session.Log(ex.Message);
            }
            finally
            {
                // Stored in finally so BPP_CONFIG_PATH is always set, even after an error;
                // RestoreBPPConfig then simply finds no file.
                session["BPP_CONFIG_PATH"] = tempPath;
            }
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult Update10Installers(Session session)
        {
            Guid productCode;
            string localMsiPath = string.Empty;

            // Chooses which upgrade-code property to use. new Guid throws on a malformed value,
            // and that happens outside any try.
            if (session["BT_ULTRALITE"] == "YES")
            { productCode = new Guid(session["UPGRADECODE_UL_CURRENT"]); }
            else
            { productCode = new Guid(session["UPGRADECODE_BT_CURRENT"]); }

            try
            {
                // GetRelatedProducts takes the upgrade code in braced "B" form. When several
                // products match, the loop leaves localMsiPath at the last one's cached package.
                foreach (ProductInstallation product in ProductInstallation.GetRelatedProducts(productCode.ToString("B")))
                {
                    localMsiPath = product.LocalPackage;
                    session.Log("Local cached MSI found");
                }
            }
            catch (Exception ex)
            {
                // Errors here and below go to the console, not the installer log.
                Console.WriteLine(ex.Message);
            }

            if (!string.IsNullOrEmpty(localMsiPath))
            {
                try
                {
                    // Direct mode writes changes straight into the cached package file.
                    Database db = new Database(localMsiPath, DatabaseOpenMode.Direct);
                    // A count of 0 means the Property table has no MSIRESTARTMANAGERCONTROL row,
                    // so the insert cannot collide with an existing key.
                    if (db.ExecuteQuery("SELECT `Value` FROM `Property` WHERE `Property`='MSIRESTARTMANAGERCONTROL'").Count == 0)
                    {
                        db.Execute("INSERT INTO `Property` (`Property`, `Value`) VALUES ('MSIRESTARTMANAGERCONTROL' , 'Disable')");
                    }
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult ProccessDetectedLicenseServer(Session session)
        {
            #region Primary / Alternate IP Info

            // Properties are expected as "host" or "host:port". For example, "srv01:6000" splits
            // into ["srv01","6000"].
            string[] primaryIP = session["SLS_PRIMARY"].Split(":".ToCharArray());
            string[] alternateIP = session["SLS_SECONDARY"].Split(":".ToCharArray());

            string primaryPort = "5160";
            string alternatePort = "5161";

            // An empty SLS_PRIMARY splits into [""], so the host is empty and the action fails
            // before touching BTLM.ini.
            if (String.IsNullOrEmpty(primaryIP[0]))
            {
                session.Log("Error: SLS_PRIMARY property is null.");
                return ActionResult.Failure;
            }

            // A standby server exists only when SLS_SECONDARY has a non-empty host part.
            bool standbyServer = !String.IsNullOrEmpty(alternateIP[0]);

            if (primaryIP.Length > 1)
            {
                try
                {
                    // The parse only validates the port. "srv01:abc" throws here and the default
                    // 5160 is kept.
                    Convert.ToInt32(primaryIP[1]);
                    primaryPort = primaryIP[1];
                }
                catch
                { /* Ignore */ }
            }

            if (alternateIP.Length > 1)
            {
                // An alternate port is only taken when there is a standby host; otherwise the
                // default 5161 stays unused.
                if (standbyServer)
                {
                    try
                    {
                        Convert.ToInt32(alternateIP[1]);
                        alternatePort = alternateIP[1];
                    }
                    catch
                    { /* Ignore */ }
                }
            }

            #endregion

            #region BTLM.ini manipulation

            // Stays null if the read fails, which the check below treats like a non-template file.
            List<string> btlmINI = null;
            try
            {
                btlmINI = new List<string>(
                File.ReadAllLines(
                    Path.Combine(
                        Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    @"Seagull\BarTender")
                                    , "BTLM.ini"),
                                    Encoding.ASCII));
            }
            catch (Exception ex) { session.Log("Error reading BTLM.ini: " + ex.Message); }

            // List.Contains compares whole lines, so lines such as "Address=srv01" or
            // "AutoDetect=No" do not count and the file is left untouched.
            if (btlmINI == null || !btlmINI.Contains("Address=") || !btlmINI.Contains("Port=") || !btlmINI.Contains("AutoDetect=Yes"))
            {
                session.Log("BTLM.ini not read or not in template form; leaving it unchanged.");
            }
            else
            {
                // Example: "Address=", "Port=", "AutoDetect=Yes" becomes "Address=srv01",
                // "AlternateAddress=srv02", "Port=6000", "AlternatePort=5161", "AutoDetect=No".
                if (standbyServer)
                {
                    // The standby lines are inserted straight after the exact "Address=" and "Port="
                    // lines. This has to happen before those lines get their values, because
                    // afterwards IndexOf no longer finds them.
                    btlmINI.Insert(btlmINI.IndexOf("Address=") + 1, "AlternateAddress=");
                    btlmINI.Insert(btlmINI.IndexOf("Port=") + 1, "AlternatePort=");
                }

                // Every lookup matches a whole line exactly, so it only works while the ini still
                // holds the empty template lines and "AutoDetect=Yes", which is checked above.
                btlmINI[btlmINI.IndexOf("Address=")] = string.Format("Address={0}", primaryIP[0]);
                btlmINI[btlmINI.IndexOf("Port=")] = string.Format("Port={0}", primaryPort);

                if (standbyServer)
                {
                    btlmINI[btlmINI.IndexOf("AlternateAddress=")] = string.Format("AlternateAddress={0}", alternateIP[0]);
                    btlmINI[btlmINI.IndexOf("AlternatePort=")] = string.Format("AlternatePort={0}", alternatePort);
                }

                btlmINI[btlmINI.IndexOf("AutoDetect=Yes")] = "AutoDetect=No";

                // Overwrites the same BTLM.ini with the edited lines, still in ASCII.
                File.WriteAllLines(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Seagull\BarTender"), "BTLM.ini"), btlmINI.ToArray(), Encoding.ASCII);
            }

            #endregion

            #region PKC Custom Action

            // Runs whether or not BTLM.ini was changed.
            string pkc = session["SLS_USER_PRIMARY_PKC"];
            // Each index counts the dashes already inserted, so "AAAABBBBCCCCDDDD" becomes
            // "AAAA-BBBB-CCCC-DDDD". A key shorter than 12 characters makes Insert(14) throw, and
            // that exception is not caught here.
            pkc = pkc.Insert(4, "-").Insert(9, "-").Insert(14, "-");
            session["PKC"] = pkc;

            #endregion

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult RemoveOldWPSStartMenu(Session session)
        {
            try
            {
                // SpecialFolder.StartMenu is the current user's Start Menu, not the all-users one.
                string wpsStartMenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), @"Programs\BarTender Web Print Station");

                session.Log(string.Format("Removing Shortcuts from: {0}", wpsStartMenu));

                if (Directory.Exists(wpsStartMenu))
                {
                    // Recursive delete; failures such as a locked shortcut are logged and the
                    // action still succeeds.
                    Directory.Delete(wpsStartMenu, true);
                }
            }
            catch (Exception ex)
            {
                session.Log(string.Format("Error deleting old WPS Start Menu dir: \n {0}", ex.Message));
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult StartLicenseServer(Session session)
        {
            bool serviceExists = false;
            ServiceController service = null;
            try
            {
                service = new ServiceController("Seagull License Server");
            }
            catch (Exception ex)
            {
                session.Log(string.Format("{0}", ex.Message));
            }
            finally
            {
                //Don't start if it doesn't exist
                if (service != null)
                    serviceExists = true;
            }

            if (serviceExists)
            {
                try
                {
                    // Reading Status throws InvalidOperationException when no service has this
                    // name. That is caught below and logged.
                    ServiceController serviceController = new ServiceController("Seagull License Server");

                    //If stopped, start and wait for it.
                    if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        // Only a Stopped service is started; pending or paused states are left as
                        // they are.
                        serviceController.Start();
                        // After 60 seconds WaitForStatus throws a timeout exception. That is
                        // logged, and the action still returns Success.
                        serviceController.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(60));
                    }
                }
                catch (Exception ex)
                {
                    session.Log(string.Format("{0}", ex.Message));
                }
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult CheckForUserCancel(Session session)
        {
            // Waits a fixed five seconds before reading IS_USER_EXIT.
            Thread.Sleep(5000);
            if (session["IS_USER_EXIT"] == "1")
            {
                session.Log("User Exit YES");
                // UserExit makes the installer treat the action as a user cancel.
                return ActionResult.UserExit;
            }
            else
            {
                session.Log("User Exit NO");
                return ActionResult.Success;
            }
        }

        [CustomAction]
        public static ActionResult UninstallStartMenuDroppings(Session session)
        {
            session.Log("Entering UninstallStartMenuDroppings Custom Action.");
            // The buffer holds 260 characters, the MAX_PATH size the shell call expects. The
            // call's return value is ignored, so on failure (or with no shell32 at all) the path is empty.
            StringBuilder pathBuilder = new StringBuilder(260);
            try
            {
                ManagedUserSettings.CustomActions.SHGetSpecialFolderPath(IntPtr.Zero, pathBuilder, ManagedUserSettings.CustomActions.CSIDL_COMMON_PROGRAMS, false);
            }
            catch (Exception) { }

            string commonProgramsPath = pathBuilder.ToString();
            // The folder removed is <common Programs>\<ProductName>.
            string productName = session["ProductName"];

            session.Log("Path to Start Menu Folder: " + commonProgramsPath + @"\" + productName);

            // Both branches test for and delete the same folder.
            if (session["BT_ULTRALITE"] == "YES")
            {
                if (Directory.Exists(commonProgramsPath + @"\" + productName))
                {
                    // Recursive delete; exceptions here are not caught in this method.
                    Directory.Delete(commonProgramsPath + @"\" + productName, true);
                    session.Log(commonProgramsPath + @"\" + productName + " folder is being removed from Start Menu.");
                }
            }
            else
            {
                if (Directory.Exists(commonProgramsPath + @"\" + productName))
                {
                    Directory.Delete(commonProgramsPath + @"\" + productName, true);
                    session.Log(commonProgramsPath + @"\" + productName + " folder is being removed from Start Menu.");
                }
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult BPPLoadUserProfileTrue(Session session)
        {
            try
            {
                // appcmd.exe lives under the system directory's inetsrv folder.
                string appcmdPath = Environment.SystemDirectory + @"\inetsrv\appcmd.exe";

                Process process = new Process();
                process.StartInfo.FileName = appcmdPath;
                process.StartInfo.Arguments = "set apppool \"BPP_AppPool\" -processModel.loadUserProfile:true";
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Starts the process without waiting for its exit or reading the exit code. Only a
                // failure to launch reaches the catch.
                process.Start();
            }
            catch (Exception)
            {
            }
            // (we assume the command worked, it's not critical in any case)

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DoUltraLite(Session session)
        {
            // Sets the License.xml, oem.ini, and bartend.exe.About.config files to indicate a BarTender UltraLite install
            string userLicense = string.Empty;

            // License.xml is taken from the folder of the setup executable.
            userLicense = Path.Combine(session["SETUPEXEDIR"], "License.xml");

            // First copy over the license.xml
            if (!File.Exists(userLicense))
            {
                session.Log("Could not find UltraLite.xml");
                session.Log(session["SETUPEXEDIR"]);
                return ActionResult.Failure;
            }

            try
            {
                // No overwrite flag, so an existing License.xml in INSTALLDIR makes this throw.
                // That is logged and the action continues with the source copy.
                File.Copy(userLicense, Path.Combine(session["INSTALLDIR"], "License.xml"));
            }
            catch (Exception ex)
            {
                session.Log(ex.Message);
            }

            // Now load the license values up for OEM info in the ini.
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by License.xml are not
            // fetched.
            xDoc.XmlResolver = null;
            xDoc.Load(Path.Combine(session["SETUPEXEDIR"], "License.xml"));

            // Expects a /Settings root with a Name attribute and an Application child. If either
            // is missing, a NullReferenceException escapes the action.
            XmlNode xApplicationNode = xDoc.SelectSingleNode("/Settings/Application");
            XmlNode xSettingsNode = xDoc.SelectSingleNode(@"/Settings");

            Dictionary<string, string> oemIniKeys = new Dictionary<string, string>();
            oemIniKeys.Add("UltraLiteName", xSettingsNode.Attributes["Name"].Value);
            // Only ApplicationTitle children are kept. A second ApplicationTitle would make
            // Dictionary.Add throw.
            foreach (XmlNode childNode in xApplicationNode.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "ApplicationTitle":
                        oemIniKeys.Add("ApplicationTitle", childNode.InnerText);
                        break;
                    default: break;
                }
            }

            // Write the OEM.INI
            StringBuilder oemIni = new StringBuilder();

            oemIni.AppendLine("[OEM Information]");
            // The Title line is written only for a non-empty ApplicationTitle; the four fixed
            // lines follow it.
            if (oemIniKeys.ContainsKey("ApplicationTitle") && !String.IsNullOrEmpty(oemIniKeys["ApplicationTitle"]))
            {
                oemIni.AppendLine(string.Format("Title={0}", oemIniKeys["ApplicationTitle"]));
            }
            oemIni.AppendLine("RemoveSeagullOnTheWeb=Yes");
            oemIni.AppendLine("RemoveTechSupport=Yes");
            oemIni.AppendLine("RemoveRegisterOnTheWeb=Yes");
            oemIni.AppendLine("UpdateDocument=Yes");

            // StreamWriter replaces any existing oem.ini.
            using (StreamWriter oemIniFile = new StreamWriter(Path.Combine(session["INSTALLDIR"], "oem.ini")))
            {
                // TrimEnd strips every trailing CR and LF, so the file ends without a final
                // newline.
                oemIniFile.Write(oemIni.ToString().TrimEnd(Environment.NewLine.ToCharArray()));
                oemIniFile.Flush();
                oemIniFile.Close();
            }

            // Builds a Settings document of Property elements, each with Name and Type attributes.
            XmlDocument xDocConfig = new XmlDocument();

            XmlDeclaration xmldecl;
            xmldecl = xDocConfig.CreateXmlDeclaration("1.0", "utf-8", null);
            xDocConfig.AppendChild(xmldecl);

            XmlElement xSettingsRootNode = xDocConfig.CreateElement("Settings");
            xDocConfig.AppendChild(xSettingsRootNode);

            XmlAttribute xSettingsRootNodeAttribute = xDocConfig.CreateAttribute("Name");
            xDocConfig.CreateAttribute("Type");
            xSettingsRootNodeAttribute.Value = "String";

            XmlElement xData;

            xData = xDocConfig.CreateElement("Property");
            // Title text comes from AboutTitle if present, otherwise from UltraLiteName plus the
            // fixed suffix. With neither, the element stays empty.
            if (oemIniKeys.ContainsKey("AboutTitle") && !String.IsNullOrEmpty(oemIniKeys["AboutTitle"]))
            {
                xData.InnerText = oemIniKeys["AboutTitle"];
            }
            else if (oemIniKeys.ContainsKey("UltraLiteName") && !String.IsNullOrEmpty(oemIniKeys["UltraLiteName"]))
            {
                xData.InnerText = string.Format("{0} Special Edition BarTender", oemIniKeys["UltraLiteName"]);
            }
            xData.Attributes.Append(xDocConfig.CreateAttribute("Name"));
            xData.Attributes.Append(xDocConfig.CreateAttribute("Type"));
            xData.Attributes["Name"].Value = "Title";
            xData.Attributes["Type"].Value = "String";
            xSettingsRootNode.AppendChild(xData);


            xData = xDocConfig.CreateElement("Property");
            // Stored as the literal text "About {0}"; nothing here fills the placeholder.
            xData.InnerText = "About {0}";
            xData.Attributes.Append(xDocConfig.CreateAttribute("Name"));
            xData.Attributes.Append(xDocConfig.CreateAttribute("Type"));
            xData.Attributes["Name"].Value = "DialogTitle";
            xData.Attributes["Type"].Value = "String";
            xSettingsRootNode.AppendChild(xData);

            // ActivationStatus has no text, so it is saved as an empty element, as is
            // LicenseRegion below.
            xData = xDocConfig.CreateElement("Property");
            xData.Attributes.Append(xDocConfig.CreateAttribute("Name"));
            xData.Attributes.Append(xDocConfig.CreateAttribute("Type"));
            xData.Attributes["Name"].Value = "ActivationStatus";
            xData.Attributes["Type"].Value = "String";
            xSettingsRootNode.AppendChild(xData);

            xData = xDocConfig.CreateElement("Property");
            xData.InnerText = "UltraLite";
            xData.Attributes.Append(xDocConfig.CreateAttribute("Name"));
            xData.Attributes.Append(xDocConfig.CreateAttribute("Type"));
            xData.Attributes["Name"].Value = "Edition";
            xData.Attributes["Type"].Value = "String";
            xSettingsRootNode.AppendChild(xData);

            xData = xDocConfig.CreateElement("Property");
            xData.Attributes.Append(xDocConfig.CreateAttribute("Name"));
            xData.Attributes.Append(xDocConfig.CreateAttribute("Type"));
            xData.Attributes["Name"].Value = "LicenseRegion";
            xData.Attributes["Type"].Value = "String";
            xSettingsRootNode.AppendChild(xData);

            // Save replaces any existing file of this name in INSTALLDIR.
            xDocConfig.Save(Path.Combine(session["INSTALLDIR"], "bartend.exe.About.config"));
            xDocConfig = null;

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DoUltraLiteUninstall(Session session)
        {
            string licenseFile = Path.Combine(session["INSTALLDIR"], "License.xml");

            if (File.Exists(licenseFile))
            {
                session.Log("License.xml exists and will be removed during uninstall.");
                // Resetting attributes clears read-only, so File.Delete can remove the file; an
                // exception from Delete is not caught.
                File.SetAttributes(licenseFile, System.IO.FileAttributes.Normal);
                File.Delete(licenseFile);
                session.Log("License.xml has been removed.");
                return ActionResult.Success;
            }
            else
            {
                // A missing file still counts as success, so uninstall goes on.
                session.Log("License.xml does not exist during uninstall.");
                return ActionResult.Success;
            }
        }
    }
}
