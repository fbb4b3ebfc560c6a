/*
 * Windows Installer custom actions that a Session drives during install, upgrade and uninstall.
 * Most actions build a folder from an installer property and pass it to runRegistrationProcess,
 * which runs the system's regsvr32 on a bare DLL name with that folder as its working directory.
 * The 64-bit path comes from GetSystemDirectoryx64 through a shell P/Invoke. The other actions
 * choose language features, collect related product codes into properties, check an account
 * password with LogonUser, stop services, and restore or clean up a documents backup folder. Each
 * action's only return value is Success, and errors are logged. RestoreDocuments copies from the
 * backup folder that RestoreFormatsCleanup deletes, so it has to run first to have anything to
 * copy.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.ServiceProcess;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.VisualBasic.FileIO;

namespace ManagedRegistration
{
    /// <summary>
    /// All members are static, so the class holds no state between actions; each action reads what
    /// it needs from the Session it is given.
    /// </summary>
    public class CustomActions
    {
        #region ImageCapture

        /// <summary>
        /// Registers four COM DLLs in turn: two from the install root and two from the Win32 and
        /// x64 component folders. The DLLs flagged as 64-bit are run through the 64-bit regsvr32
        /// whether or not the OS is 64-bit.
        /// </summary>
        [CustomAction]
        public static ActionResult RegisterImageCapture(Session session)
        {
            // INSTALLDIR has to be resolved before this action runs, because every path below is
            // built from it.
            string targetPath = session["INSTALLDIR"];
            // The trailing separator does not matter here, because the folder is used only as the
            // regsvr32 working directory.
            string targetPath32 = Path.Combine(targetPath, @"Components\Win32\");
            string targetPath64 = Path.Combine(targetPath, @"Components\x64\");

            // Only a file name is passed, so regsvr32 resolves it against the working directory
            // that runRegistrationProcess sets from targetPath.
            runRegistrationProcess(targetPath, "ltmm175.dll", session, false, false);
            runRegistrationProcess(targetPath, "ltmm175x.dll", session, true, false);
            runRegistrationProcess(targetPath32, "DSKernel2.dll", session, false, false);
            runRegistrationProcess(targetPath64, "DSKernel2x.dll", session, true, false);
            return ActionResult.Success;
        }
        
        /// <summary>
        /// Mirrors RegisterImageCapture with the same four DLLs and folders, but passes unregister
        /// = true so that regsvr32 gets the /u switch.
        /// </summary>
        [CustomAction]
        public static ActionResult UnRegisterImageCapture(Session session)
        {
            string targetPath = session["INSTALLDIR"];
            string targetPath32 = Path.Combine(targetPath, @"Components\Win32\");
            string targetPath64 = Path.Combine(targetPath, @"Components\x64\");

            runRegistrationProcess(targetPath, "ltmm175.dll", session, false, true);
            runRegistrationProcess(targetPath, "ltmm175x.dll", session, true, true);
            runRegistrationProcess(targetPath32, "DSKernel2.dll", session, false, true);
            runRegistrationProcess(targetPath64, "DSKernel2x.dll", session, true, true);
            return ActionResult.Success;
        }

        #endregion

        #region ShellExtension

        /// <summary>
        /// Registers the 32-bit shell extension every time. The 64-bit copy, which has the same
        /// file name, is registered only when the installer reports a 64-bit OS.
        /// </summary>
        [CustomAction]
        public static ActionResult RegisterShellExtension(Session session)
        {
            string targetPath = session["INSTALLDIR"];
            string targetPath32 = Path.Combine(targetPath, @"Components\Win32");
            runRegistrationProcess(targetPath32, "ShellExtension.dll", session, false, false);
            // VersionNT64 is set by Windows Installer only on 64-bit Windows, so a non-empty value
            // after trimming selects the x64 branch.
            if (session["VersionNT64"].Trim() != string.Empty)
            {
                session.Log("64bit system detected, registering 64bit shell extension");
                targetPath32 = Path.Combine(targetPath, @"Components\x64");
                // The variable is reused for the x64 folder, and is64bit = true sends the call to
                // the 64-bit regsvr32.
                runRegistrationProcess(targetPath32, "ShellExtension.dll", session, true, false);
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Unregisters in the same order and under the same 64-bit condition as
        /// RegisterShellExtension.
        /// </summary>
        [CustomAction]
        public static ActionResult UnRegisterShellExtension(Session session)
        {
            string targetPath = session["INSTALLDIR"];
            string targetPath32 = Path.Combine(targetPath, @"Components\Win32");
            runRegistrationProcess(targetPath32, "ShellExtension.dll", session, false, true);
            // Same 64-bit test as in registration, so a 64-bit copy is unregistered only where one
            // would have been registered.
            if (session["VersionNT64"].Trim() != string.Empty)
            {
                session.Log("64bit system detected, registering 64bit shell extension");
                targetPath32 = Path.Combine(targetPath, @"Components\x64");
                runRegistrationProcess(targetPath32, "ShellExtension.dll", session, true, true);
            }
            return ActionResult.Success;
        }

        #endregion

        #region BarTenderPrintClient

        /// <summary>
        /// Registers the client DLL from the SDK assemblies folder under INSTALLDIR, using the
        /// 32-bit regsvr32 only.
        /// </summary>
        [CustomAction]
        public static ActionResult RegisterBarTenderPrintClient(Session session)
        {
            string targetPath = session["INSTALLDIR"];
            // Path.Combine joins the relative subfolder to INSTALLDIR; for example, "C:\App"
            // becomes "C:\App\SDK\Assemblies".
            string currentTargetPath = Path.Combine(targetPath, @"SDK\Assemblies");
            runRegistrationProcess(currentTargetPath, "BarTenderPrintClient.dll", session, false, false);
            return ActionResult.Success;
        }

        /// <summary>
        /// Unregisters the same DLL, from the same folder, with the 32-bit regsvr32.
        /// </summary>
        [CustomAction]
        public static ActionResult UnRegisterBarTenderPrintClient(Session session)
        {
            string targetPath = session["INSTALLDIR"];
            string currentTargetPath = Path.Combine(targetPath, @"SDK\Assemblies");
            runRegistrationProcess(currentTargetPath, "BarTenderPrintClient.dll", session, false, true);
            return ActionResult.Success;
        }

        #endregion

        #region BarTenderPrintClientWPS
        /// <summary>
        /// Registers the web-side client DLL. Its folder comes from IISROOTFOLDER rather than
        /// INSTALLDIR, so that property has to be set for the path to resolve.
        /// </summary>
        [CustomAction]
        public static ActionResult RegisterBarTenderPrintClientWPS(Session session)
        {
            // If IISROOTFOLDER is empty, Path.Combine returns only the relative subfolder, and the
            // working directory then depends on the process's current directory.
            string targetPath = session["IISROOTFOLDER"];
            string currentTargetPath = Path.Combine(targetPath, @"BarTender\ClientComponents");
            runRegistrationProcess(currentTargetPath, "BarTenderPrintClientWPS.dll", session, false, false);
            return ActionResult.Success;
        }

        /// <summary>
        /// Unregisters the web-side DLL from the same IISROOTFOLDER-based folder.
        /// </summary>
        [CustomAction]
        public static ActionResult UnRegisterBarTenderPrintClientWPS(Session session)
        {
            string targetPath = session["IISROOTFOLDER"];
            string currentTargetPath = Path.Combine(targetPath, @"BarTender\ClientComponents");
            runRegistrationProcess(currentTargetPath, "BarTenderPrintClientWPS.dll", session, false, true);
            return ActionResult.Success;
        }
        #endregion

        #region Multiple Languages Support

        //INSTALL LOCAL ONLY
        [CustomAction]
        public static ActionResult AddPreferredLanguage(Session session)
        {
            // Logs the detected language before any decision, so the install log shows the value
            // even when no feature is chosen.
            session.Log("Prop DETECTED_BT_LANGUAGE: " + session["DETECTED_BT_LANGUAGE"].Trim());
            string localeCode = string.Empty;
            // An empty or whitespace-only value leaves every feature request unchanged.
            if (session["DETECTED_BT_LANGUAGE"].Trim() != string.Empty)
            {
                session.Log("PREFERRED LANG DETECTED");
                // The parent Languages feature is requested locally first, because a child feature
                // cannot be installed locally under a parent that is absent.
                session.Features["Languages"].RequestState = InstallState.Local;
                // The culture name is compared in lower case. Each known culture selects one
                // language feature and a short prefix that is used later to find that language's
                // other features.
                switch (session["DETECTED_BT_LANGUAGE"].ToLowerInvariant())
                {
                    case "zh-cn":
                        session.Features["ChineseSimplified"].RequestState = InstallState.Local;
                        localeCode = "CHS_";
                        break;
                    case "zh-tw":
                        session.Features["ChineseTraditional"].RequestState = InstallState.Local;
                        localeCode = "CHT_";
                        break;
                    case "cs-cz":
                        session.Features["Czech"].RequestState = InstallState.Local;
                        localeCode = "CSY_";
                        break;
                    case "da-dk":
                        session.Features["Danish"].RequestState = InstallState.Local;
                        localeCode = "DAN_";
                        break;
                    case "de-de":
                        session.Features["German"].RequestState = InstallState.Local;
                        localeCode = "GER_";
                        break;
                    case "el-gr":
                        session.Features["Greek"].RequestState = InstallState.Local;
                        localeCode = "ELL_";
                        break;
                    case "fi-fi":
                        session.Features["Finnish"].RequestState = InstallState.Local;
                        localeCode = "FIN_";
                        break;
                    case "fr-fr":
                        session.Features["French"].RequestState = InstallState.Local;
                        localeCode = "FRE_";
                        break;
                    case "hu-hu":
                        session.Features["Hungarian"].RequestState = InstallState.Local;
                        localeCode = "HUN_";
                        break;
                    case "it-it":
                        session.Features["Italian"].RequestState = InstallState.Local;
                        localeCode = "ITA_";
                        break;
                    case "ja-jp":
                        session.Features["Japanese"].RequestState = InstallState.Local;
                        localeCode = "JPN_";
                        break;
                    case "ko-kr":
                        session.Features["Korean"].RequestState = InstallState.Local;
                        localeCode = "KOR_";
                        break;
                    case "nl-nl":
                        session.Features["Dutch"].RequestState = InstallState.Local;
                        localeCode = "NLD_";
                        break;
                    case "nb-no":
                        session.Features["Norwegian"].RequestState = InstallState.Local;
                        localeCode = "NOR_";
                        break;
                    case "pl-pl":
                        session.Features["Polish"].RequestState = InstallState.Local;
                        localeCode = "POL_";
                        break;
                    case "pt-br":
                        session.Features["PortugueseBrazil"].RequestState = InstallState.Local;
                        localeCode = "PTB_";
                        break;
                    case "pt-pt":
                        session.Features["Portuguese"].RequestState = InstallState.Local;
                        localeCode = "PTG_";
                        break;
                    case "ru-ru":
                        session.Features["Russian"].RequestState = InstallState.Local;
                        localeCode = "RUS_";
                        break;
                    case "es-es":
                        session.Features["Spanish"].RequestState = InstallState.Local;
                        localeCode = "SPA_";
                        break;
                    case "sv-se":
                        session.Features["Swedish"].RequestState = InstallState.Local;
                        localeCode = "SVE_";
                        break;
                    case "th-th":
                        session.Features["Thai"].RequestState = InstallState.Local;
                        localeCode = "TAI_";
                        break;
                    case "tr-tr":
                        session.Features["Turkish"].RequestState = InstallState.Local;
                        localeCode = "TRK_";
                        break;
                }

                // An unrecognised culture leaves localeCode empty, so only the Languages feature
                // is requested and no name scan takes place.
                if (!string.IsNullOrEmpty(localeCode))
                {
                    foreach (FeatureInfo fi in session.Features)
                    {
                        // Matching is a plain substring test on the feature name. For example,
                        // "de-de" gives "GER_", and every feature whose name contains "GER_" is
                        // set to install locally.
                        if (fi.Name.Contains(localeCode))
                        {

                            fi.RequestState = InstallState.Local;
                            session.Log(@"Feature Installed Local:" + fi.Name);
                        }
                    }
                }
            }
            return ActionResult.Success;
        }

        #endregion

        /// <summary>
        /// Properties like UPGRADECODE_BT_CURRENT, UPGRADECODE_SLS_90_CURRENT etc need to be
        /// calculated again using the proper check for previous installed product.
        /// BundlePropertyRef is not supported inside INSTALL DB and only setup.exe or res dlls
        /// can support Variable Resolution and Condition Sensitivity. This action always return
        /// success to continue with the installation process even if something fails.
        /// This is a script rewrite.
        /// </summary>
        [CustomAction]
        public static ActionResult ForceUpgradeProperty(Session session)
        {
            // Collects the upgrade codes that apply to this edition. The installed products found
            // for them are joined into one semicolon-terminated string.
            List<string> upgradeList = new List<string>();
            bool clearLogic = false;
            string actionsProps = string.Empty;
            
            // The two BT_ULTRALITE checks are exact and case-sensitive, so any value other than
            // "NO" or "YES" adds none of the edition codes.
            if (session["BT_ULTRALITE"] == "NO")
            { 
                upgradeList.Add(session["UPGRADECODE_BT_CURRENT"]);
                upgradeList.Add(session["UPGRADECODE_SLS_90_CURRENT"]);
                upgradeList.Add(session["UPGRADECODE_801_2179_UL"]);
                upgradeList.Add(session["UPGRADECODE_801_2179"]);
                upgradeList.Add(session["UPGRADECODE_SLS_801_2179"]);
                upgradeList.Add(session["UPGRADECODE_801_2275"]);
                upgradeList.Add(session["UPGRADECODE_Dalrivia_801"]);
                upgradeList.Add(session["UPGRADECODE_Hybrid_80"]);
            }

            if (session["BT_ULTRALITE"] == "YES")
            {
                upgradeList.Add(session["UPGRADECODE_UL_CURRENT"]);
            }

            // A specific CompanyName value adds one extra upgrade code on top of the edition's
            // list.
            if (session["CompanyName"] == "Dalrivia")
            {
                upgradeList.Add(session["UPGRADECODE_DALRIVIA_CURRENT"]);
            }

            try
            {
                foreach (string codeGUID in upgradeList)
                {
                    if (!string.IsNullOrEmpty(codeGUID))
                    {
                        // A non-empty code that is not a valid GUID throws here. That skips the
                        // remaining codes, but the finally block still writes whatever was
                        // collected so far.
                        Guid guCode = new Guid(codeGUID);
                        // GetRelatedProducts looks up installed products by upgrade code, passed
                        // in the braced "B" format that Windows Installer uses.
                        foreach (ProductInstallation installed in ProductInstallation.GetRelatedProducts(guCode.ToString("B")))
                        {
                            // Each match appends its product code and a semicolon; two matches A
                            // and B give "A;B;".
                            actionsProps = actionsProps + installed.ProductCode + ";";
                            clearLogic = true;
                        }
                    }
                }
            }
            catch (Exception error)
            {
                session.Log(error.Message);
            }
            finally
            {
                // ISACTIONPROP3 is overwritten only when at least one related product was found,
                // so it keeps its earlier value otherwise.
                if (clearLogic)
                {
                    session["ISACTIONPROP3"] = actionsProps;
                }
                // ISACTIONPROP4 through ISACTIONPROP10 are written every time, and they receive an
                // empty string when nothing matched.
                session["ISACTIONPROP4"] = actionsProps;
                session["ISACTIONPROP5"] = actionsProps;
                session["ISACTIONPROP6"] = actionsProps;
                session["ISACTIONPROP7"] = actionsProps;
                session["ISACTIONPROP8"] = actionsProps;
                session["ISACTIONPROP9"] = actionsProps;
                session["ISACTIONPROP10"] = actionsProps;
            }

            return ActionResult.Success;
        }

        #region Printer Portal

        /// <summary>
        /// Checks the supplied password only when the BPP feature is requested locally and a
        /// password was entered. A failed check drops the feature instead of failing the install.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckBPPAccountPassword(Session session)
        {
            if (session.Features["BPP"].RequestState == InstallState.Local &&
                session["PRINTPORTAL_ACCOUNT_PASSWORD"].Trim() != string.Empty)
            {
                IntPtr hToken;
                bool match = false;
                try
                {
                    // The password is tested by a real interactive logon of the fixed local
                    // account. Success means the account exists and the password is accepted by
                    // local policy.
                    if (LogonUser("IIS_WebPrint", Environment.MachineName, session["PRINTPORTAL_ACCOUNT_PASSWORD"].Trim(),
                        LOGON_TYPE_INTERACTIVE, LOGON_PROVIDER_DEFAULT, out hToken))
                    {
                        match = true;                        
                    }
                    else
                    {
                        match = false;                        
                    }
                }
                catch
                {
                    match = false;
                }

                // A false return and a thrown exception are handled alike, by treating the
                // password as wrong.
                if (!match)
                {
                    session.Log("PRINTPORTAL_ACCOUNT_PASSWORD is incorrect for existing user IIS_WebPrint. Also make sure the password supplied meets the Windows security policy criteria.");
                    // Setting the feature to Absent removes it from this install, and the action
                    // still returns Success so the rest of setup continues.
                    session.Features["BPP"].RequestState = InstallState.Absent;
                    return ActionResult.Success;
                }
            }
            return ActionResult.Success;            
        }

        #endregion
       
        #region Fast Logon Fix

        /// <summary>
        /// Deletes the desktop shortcut that matches the edition in BT_ULTRALITE. Any file error is
        /// ignored.
        /// </summary>
        [CustomAction]
        public static ActionResult RemoveDesktopShortcut(Session session)
        {
            // This is the desktop of the user running the custom action, not the all-users
            // desktop.
            string desktopFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            try
            {
                // ToLower makes the edition test case-insensitive here, unlike
                // ForceUpgradeProperty; a value that is neither "no" nor "yes" deletes nothing.
                if (session["BT_ULTRALITE"].ToLower() == "no" && File.Exists(Path.Combine(desktopFolderPath, "BarTender.lnk")))
                {
                    File.Delete(Path.Combine(desktopFolderPath, "BarTender.lnk"));
                }

                if (session["BT_ULTRALITE"].ToLower() == "yes" && File.Exists(Path.Combine(desktopFolderPath, "BarTender UltraLite.lnk")))
                {
                    File.Delete(Path.Combine(desktopFolderPath, "BarTender UltraLite.lnk"));
                }
            }
            catch { }

            return ActionResult.Success;
        }

        #endregion

        #region StopAllServices

        /// <summary>
        /// Stopping BarTender Services prior to uninstalling
        /// </summary>
        [CustomAction]
        public static ActionResult StopAllServices(Session session)
        {
            // Flags record which of the four services exist, so that only existing services are
            // opened below.
            bool btSystemServiceInstalled = false;
            bool integrationServiceInstalled = false;
            bool maestrioServiceInstalled = false;
            bool seagullLicServerInstalled = false;

            session.Log("Stopping all BarTender Services");
            try
            {
                // Enumerating first avoids opening a service by name that is not installed.
                // Reading Status on such a controller would throw.
                ServiceController[] controllers = ServiceController.GetServices();
                foreach (ServiceController controller in controllers)
                {
                    // Names are compared in lower case. The constructors below use different
                    // casing, which still works because service names are not case-sensitive.
                    switch (controller.ServiceName.ToLower())
                    {
                        case "bartender system service":
                            btSystemServiceInstalled = true;
                            break;
                        case "integration service":
                            integrationServiceInstalled = true;
                            break;
                        case "maestro":
                            maestrioServiceInstalled = true;
                            break;
                        case "seagull license server":
                            seagullLicServerInstalled = true;
                            break;
                    }
                }

                // Each service is stopped only if it is running and accepts a stop, and each stop
                // waits up to 60 seconds before the next one starts.
                if (btSystemServiceInstalled)
                {
                    ServiceController controller = new ServiceController("Bartender System Service");

                    if (controller.Status == ServiceControllerStatus.Running && controller.CanStop)
                    {
                        controller.Stop();
                        // If the stop does not finish within 60 seconds, WaitForStatus throws. The
                        // single outer try then skips any services not yet handled, and the
                        // exception is logged.
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                    }
                }

                if (integrationServiceInstalled)
                {
                    ServiceController controller = new ServiceController("Integration Service");
                    if (controller.Status == ServiceControllerStatus.Running && controller.CanStop)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                    }
                }

                if (maestrioServiceInstalled)
                {
                    ServiceController controller = new ServiceController("Maestro");
                    if (controller.Status == ServiceControllerStatus.Running && controller.CanStop)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                    }
                }

                if (seagullLicServerInstalled)
                {
                    ServiceController controller = new ServiceController("Seagull License Server");
                    if (controller.Status == ServiceControllerStatus.Running && controller.CanStop)
                    {
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(60));
                    }
                }
            }
            catch (Exception error)
            {
                // Only the message is logged, and the action still returns Success so the
                // uninstall goes on.
                session.Log(error.Message);
            }

            return ActionResult.Success;
        }

        #endregion
        
        #region Remove Formatting Surface

        /// <summary>
        /// Removes blank.txt placeholder files and the backup folder under the user's Documents.
        /// When BACKUP_FORMATS is "0", it also removes the live documents folder.
        /// </summary>
        [CustomAction]
        public static ActionResult RestoreFormatsCleanup(Session session)
        {
            string[] blankFiles = { string.Empty };
            // The placeholder files are searched in every subfolder of the backup folder.
            if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender_OLD")))
            {
                blankFiles =
                    Directory.GetFiles(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender_OLD"), "blank.txt",
                                                    System.IO.SearchOption.AllDirectories);
            }
            foreach (string blank in blankFiles)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(blank);
                    // Attributes are reset to Normal first, because File.Delete refuses read-only
                    // files.
                    fileInfo.Attributes = System.IO.FileAttributes.Normal;
                    File.Delete(blank);
                }
                catch (Exception error)
                {

                    session.Log(error.Message);
                }

            }

            //Removing the backup folder
            try
            {
                if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender_OLD")))
                {
                    // The recursive delete removes the backup folder together with everything
                    // still in it.
                    Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender_OLD"), true);
                }
            }
            catch (Exception error)
            {
                session.Log(error.Message);
            }

            string[] blankFiles2 = { string.Empty };

            // The exact string "0" is needed; any other value, including empty, keeps the live
            // documents folder.
            if (session["BACKUP_FORMATS"] == "0")
            {
                if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender")))
                {
                    blankFiles2 =
                    Directory.GetFiles(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender"), "blank.txt",
                    System.IO.SearchOption.AllDirectories);
                }

                foreach (string blank in blankFiles2)
                {
                    try
                    {
                        FileInfo fileInfo = new FileInfo(blank);
                        fileInfo.Attributes = System.IO.FileAttributes.Normal;
                        File.Delete(blank);
                    }
                    catch (Exception error)
                    {

                        session.Log(error.Message);
                    }

                }
                //Removing the documents folder
                try
                {
                    if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender")))
                    {
                        // This recursive delete removes the user's whole documents subfolder,
                        // including files other than the placeholders.
                        Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BarTender"), true);
                    }
                }
                catch (Exception error)
                {
                    session.Log(error.Message);
                }
            }

            return ActionResult.Success;
        }

        #endregion

        #region Restore Formats

        /// <summary>
        /// This custom action will always return success even if something fails.
        /// Failing at this point during upgrades is unacceptable.
        /// </summary>
        [CustomAction]
        public static ActionResult RestoreDocuments(Session session)
        {
            // The whole copy runs inside one try block, so any failure is only logged.
            try
            {
                string parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                session.Log(Path.Combine(parentFolder, "BarTender_OLD"));

                if(Directory.Exists(Path.Combine(parentFolder, "BarTender_OLD")))
                {
                     session.Log("Copying files");
                    Microsoft.VisualBasic.Devices.Computer myComputer = new Microsoft.VisualBasic.Devices.Computer();
                    // CopyDirectory copies the backup tree recursively into the live folder. The
                    // true argument overwrites files that already exist there.
                    myComputer.FileSystem.CopyDirectory(Path.Combine(parentFolder, "BarTender_OLD"), Path.Combine(parentFolder, "BarTender"), true);
                }
            }
            catch (Exception error)
            {
                session.Log(error.Message);
            }
            return ActionResult.Success;
        }
        #endregion
        
        #region Advapi 

        #region LogonUser API

        // consts for method logonUser
        private const Int32 LOGON_TYPE_INTERACTIVE = 2;
        /// <summary>
        /// These values are passed as the logon type and provider arguments of LogonUser in
        /// CheckBPPAccountPassword.
        /// </summary>
        private const Int32 LOGON_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// SetLastError lets the Win32 error code be read after a failed logon, through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool LogonUser(
          string lpszUsername,
          string lpszDomain,
          string lpszPassword,
          int dwLogonType,
          int dwLogonProvider,
          out IntPtr phToken
        );

        #endregion
        #endregion

        #region ShellAPI Methods

        /// <summary>
        /// Returns an HRESULT, where 0 means success. On success pszPath receives a string
        /// allocated with CoTaskMemAlloc, which the caller must free.
        /// </summary>
        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath(
          [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
          uint dwFlags,
          IntPtr hToken,
          out IntPtr pszPath);

        // Helper method to invoke SHGetKnownFolderPath for C#
        public static string GetSystemDirectoryx64()
        {
            IntPtr outPath;
            string systemPathx64 = string.Empty;

            try
            {
                // The GUID names the known folder to look up, and the zero flags request its
                // default path.
                if (SHGetKnownFolderPath(new Guid("1AC14E77-02E7-4E5D-B744-2EB1AE5198B7"), 0, IntPtr.Zero, out outPath) == 0)
                {
                    systemPathx64 = Marshal.PtrToStringUni(outPath);
                    // The string is copied into managed memory before the native buffer is freed,
                    // so the buffer is released only after it has been read.
                    Marshal.FreeCoTaskMem(outPath);
                }
            }
            catch { }

            // On failure the result is an empty string. The caller then combines it into a bare
            // "regsvr32.exe" with no folder.
            return systemPathx64;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Helper method to register BarTender ActiveX, Image Capture and Shell Extension DLLs
        /// </summary>
        private static bool runRegistrationProcess(string targetPath, string target, Session session, bool is64bit, bool unregister)
        {
            // Runs regsvr32 silently on one DLL, and uses the /u switch when unregistering. It
            // returns true on every path, and failures are only logged.
            bool elevatedPrivileges = false;
            try
            {
                // Under UAC this role check is true only for an elevated token. If the check
                // throws, the flag stays false and the runas path is taken.
                elevatedPrivileges = new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch { }

            string systemDir = string.Empty;
            // The flag chooses between the regsvr32 in the 64-bit folder from
            // GetSystemDirectoryx64 and the one in Environment.SystemDirectory.
            if (is64bit)
            {
                //We need to invoke regsvr32.exe from the amd64 folder to register 64 bit DLL's
                systemDir = Path.Combine(GetSystemDirectoryx64(), "regsvr32.exe");
            }
            else
            { systemDir = Path.Combine(Environment.SystemDirectory, "regsvr32.exe"); }


            string command = string.Empty;

            if (unregister)
            {
                // For example, unregistering "ltmm175.dll" gives the arguments /s /u
                // "ltmm175.dll". The quotes keep file names that contain spaces in one piece.
                command = string.Format("/s /u \"{0}\"", target);
            }
            else
            {
                command = string.Format("/s \"{0}\"", target);
            }

            try
            {
                // An elevated process can start regsvr32 directly, which allows its output to be
                // redirected and logged.
                if (elevatedPrivileges)
                {
                    Process process = new Process();
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.FileName = systemDir;
                    // The working directory is how the bare DLL name in the arguments gets
                    // resolved to the target folder.
                    process.StartInfo.WorkingDirectory = targetPath;
                    process.StartInfo.Arguments = command;

                    process.Start();
                    // Standard output is read to the end, then standard error, and only then does
                    // the code wait for the process to exit.
                    string output = process.StandardOutput.ReadToEnd();
                    string errors = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    session.Log("Standard Out: " + output + errors);
                }
                else
                {
                    Process process = new Process();
                    process.StartInfo.UseShellExecute = true;
                    // The runas verb needs UseShellExecute, which rules out redirection, so
                    // nothing from regsvr32 is logged on this path.
                    process.StartInfo.Verb = "runas";
                    process.StartInfo.RedirectStandardOutput = false;
                    process.StartInfo.RedirectStandardError = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.FileName = systemDir;
                    process.StartInfo.WorkingDirectory = targetPath;
                    process.StartInfo.Arguments = command;

                    process.Start();
                    // The wait blocks until regsvr32 exits, which includes any time spent on an
                    // elevation prompt.
                    process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                // The folder and file name are written back to back, so the log shows the full
                // target only when targetPath ends with a separator.
                session.Log(string.Format("Exception while registering the following: {0}{1}", targetPath, target));
                session.Log(ex.Message);
            }
            
            return true;
        }

        #endregion

    }
}
