/*
 * Carries out the commands a user can apply to computers. Each command is paired with an
 * ...Allowed check that decides, from the selected computer GUIDs, whether the command applies.
 * Both kinds of method look up each GUID's row through DataManager.Instance and read its
 * ComputerName or Status, where Status holds the text name of a PeerStatus value. Most commands
 * run a Windows tool or a PrinterUtility call against the computer name. Removal asks for
 * confirmation and then passes the GUIDs to a PrintManagerProxy on localhost. The only static
 * state that changes between calls is the add-computers window.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using static System.Environment;
using System.IO;
using System.Diagnostics;

using System.Collections.Specialized;

using Maestro.Library.Networking;
using Maestro.Library;
using Seagull.Framework.Utility;

namespace Maestro.Application.Computers;

/// <summary>
/// Methods applied to computers are either registered to Communicator or are called
/// directly by DisplayLayout.  
/// 
/// This class is written to be statically instantiated in Communicator.
/// </summary>
public static class Actions
{
    // Static fields
    private static AddComputersForm _addComputersForm;

    /// <summary>
    /// Shows the feature name as the text of a warning box with a single OK button.
    /// </summary>
    private static void NotImplemented(string featureName)
    {
        MessageBox.Show(featureName, "Feature Not Implemented", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    /// <summary>
    /// Ignores the selection, so adding computers stays available even when nothing is selected.
    /// </summary>
    public static bool AddComputersAllowed(List<string> computerGuids)
    {
        return true;
    }

    /// <summary>
    /// Keeps at most one add-computers window in use: a visible one is brought forward instead of
    /// being opened again.
    /// </summary>
    public static void AddComputers()
    {
        // Reactivate the form if it already exists
        if (_addComputersForm != null && !_addComputersForm.IsDisposed)
        {
            // A form that exists but is hidden is not reused; execution falls through and a new
            // form replaces the reference.
            if (_addComputersForm.Visible)
            {
                _addComputersForm.Activate();

                return;
            }
        }

        try
        {
            _addComputersForm = new AddComputersForm();

            _addComputersForm.Show();
        }
        catch (Exception)
        {
            // Any failure while constructing or showing the form is reported as the required
            // service not running, with the product name inserted into the message.
            MessageUtility.Notify(string.Format(Properties.Resources.requiredServiceNotRunning, Identity.Product.Name), MessageID.ServiceNotRunning);
        }
    }

    #region Remove Computer methods

    /// <summary>
    /// Returns false for an empty list, for a list that contains the local computer, or for any
    /// computer whose status is Offline or Error. For example, for ["A","B"] with B offline, the
    /// loop checks A, then sets false at B and stops. Any exception, such as a GUID with no row or
    /// unknown status text, also yields false.
    /// </summary>
    public static bool RemoveComputerAllowed(List<string> computerGuids)
    {
        bool state = true;
        string localComputerGuid = PrinterUtility.GetLocalComputerGuid();
        DataManager dataManager = DataManager.Instance;

        try
        {
            // The loop below runs zero times on an empty list, so this false is what gets
            // returned.
            if (computerGuids.Count <= 0)
            {
                state = false;
            }

            foreach (string computerGuid in computerGuids)
            {
                // This method is responsible for determining if the computer can be removed.
                if (computerGuid == localComputerGuid)
                {
                    state = false;
                    break;
                }

                // Check the status of the peer.
                NetworkDataSet.ComputersRow computer = dataManager.FindComputer(computerGuid);

                // Status is stored as text. Enum.Parse throws when the text matches no PeerStatus
                // name, and that exception lands in the catch below.
                PeerStatus status = (PeerStatus)Enum.Parse(typeof(PeerStatus), computer.Status);
                switch (status)
                {
                    case PeerStatus.Offline:
                    case PeerStatus.Error:
                        {
                            state = false;
                            break;
                        }
                    case PeerStatus.Online:
                    case PeerStatus.Unknown:
                    case PeerStatus.Scanning:
                    case PeerStatus.DataLoading:
                    default: break;
                }
                if (!state)
                {
                    break;
                }
            }
        }
        catch (Exception e)
        {
            state = false;
            // The error is traced only when the trace switch enables the error level; the result
            // stays false either way.
            if (TraceControl.TraceLevelSwitch.TraceError)
            {
                Trace.TraceError("Actions.RemoveComputerAllowed   Exception Message: {0}", e.Message);
            }
        }
        return state;
    }

    /// <summary>
    /// Returns the user's choice so the caller can tell whether removal was attempted. A removal
    /// that fails is traced and swallowed, and the method still returns Yes.
    /// </summary>
    public static DialogResult RemoveComputer(List<string> computerGuids)
    {
        DialogResult result = MessageBox.Show(Properties.Resources.confirmComputerRemoval, Properties.Resources.computerRemovalCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
        switch (result)
        {
            case DialogResult.Yes:
                {
                    try
                    {
                        // ForgetPeers takes a StringCollection, so the list is copied into one.
                        StringCollection guids = new StringCollection();

                        foreach (string guid in computerGuids)
                        {
                            guids.Add(guid);
                        }

                        PrintManagerProxy proxy = new PrintManagerProxy("localhost");
                        proxy.ForgetPeers(guids);
                    }
                    catch (Exception exception)
                    {
                        if (TraceControl.ApplicationDiagnosticsSwitch.Enabled)
                        {
                            Trace.TraceError("Action.RemoveComputer    Exception message: {0}\n", exception.Message);
                        }
                    }
                    break;
                }
            case DialogResult.Cancel:
            case DialogResult.No:
            default: break;
        }
        return result;
    }

    #endregion

    #region Machine Properties

    /// <summary>
    /// Allowed only for exactly one selected computer that is not recorded as Offline. A GUID with
    /// no row does not count as offline.
    /// </summary>
    public static bool ServerPropertiesAllowed(List<string> computerGuids)
    {
        if (computerGuids.Count == 1 && !IsComputerOffline(computerGuids[0]))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Loops over every GUID, but the matching Allowed check restricts the list to a single
    /// computer.
    /// </summary>
    public static void ServerProperties(List<string> computerGuids)
    {
        DataManager dataManager = DataManager.Instance;

        foreach (string computerGuid in computerGuids)
        {
            NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuid);

            PrinterUtility.ServerProperties(r.ComputerName);
        }
    }

    public static bool OpenPrintersFolderAllowed(List<string> computerGuids)
    {
        if (computerGuids.Count == 1 && !IsComputerOffline(computerGuids[0]))
        {
            return true;
        }
        return false;
    }
    public static void OpenPrintersFolder(List<string> computerGuids)
    {
        DataManager dataManager = DataManager.Instance;

        foreach (string computerGuid in computerGuids)
        {
            NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuid);
            PrinterUtility.PrintersFolder(r.ComputerName);
        }
    }

    public static bool AddPrinterWizardAllowed(List<string> computerGuids)
    {
        if (computerGuids.Count == 1  && !IsComputerOffline(computerGuids[0]))
        {
            return true;
        }
        return false;
    }
    public static void AddPrinterWizard(List<string> computerGuids)
    {
        DataManager dataManager = DataManager.Instance;

        foreach (string computerGuid in computerGuids)
        {
            NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuid);

            PrinterUtility.AddPrinterWizard(r.ComputerName);
        }
    }

    public static bool AddDriverWizardAllowed(List<string> computerGuids)
    {
        if (computerGuids.Count == 1  && !IsComputerOffline(computerGuids[0]))
        {
            return true;
        }
        return false;
    }
    public static void AddDriverWizard(List<string> computerGuids)
    {
        DataManager dataManager = DataManager.Instance;

        foreach (string computerGuid in computerGuids)
        {
            NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuid);

            PrinterUtility.AddDriverWizard(r.ComputerName);
        }
    }

    /// <summary>
    /// Full path to the console host in the system directory; the path is computed once, when the
    /// class is first used.
    /// </summary>
    static string _mmcPath = Path.Combine(SystemDirectory, "mmc.exe");

    public static bool ManageComputerAllowed(List<string> computerGuids)
    {
        if (computerGuids.Count == 1 && 
            !IsComputerOffline(computerGuids[0]))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Starts the console with the compmgmt.msc snap-in once per computer. For example, a row named
    /// PRINTSRV gives the arguments "&lt;system dir&gt;\compmgmt.msc /computer=PRINTSRV". Launch
    /// failures are ignored for each computer.
    /// </summary>
    public static void ManageComputer(List<string> computerGuids)
    {
        // Open an instance of ComputerManagement.MMC with the compmgmt.msc file against the desired computer.
        DataManager dataManager = DataManager.Instance;

        string managementRuntimePath = Path.Combine(SystemDirectory, "compmgmt.msc");

        foreach (string computerGuid in computerGuids)
        {
            NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuid);
            try
            {
                Process.Start(_mmcPath, string.Format("{0} /computer={1}", managementRuntimePath, r.ComputerName));
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Path to the Remote Desktop client in the system directory; RemoteDesktopAllowed checks that
    /// the file exists.
    /// </summary>
    static string _mstscPath = Path.Combine(SystemDirectory, "mstsc.exe");

    /// <summary>
    /// Requires exactly one computer, with an existing row, not recorded as Offline and not the
    /// local machine, plus the client executable on disk.
    /// </summary>
    public static bool RemoteDesktopAllowed(List<string> computerGuids)
    {
        DataManager dataManager = DataManager.Instance;

        if (computerGuids.Count == 1)
        {
            NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuids[0]);
            if (r != null &&
                !IsComputerOffline(computerGuids[0]) && 
                !PrinterUtility.IsComputerLocal(r.ComputerName) && 
                File.Exists(_mstscPath))
            {
                return true;
            }
        }
        return false;
    }
    public static void RemoteDesktop(List<string> computerGuids)
    {
        DataManager dataManager = DataManager.Instance;

        foreach (string computerGuid in computerGuids)
        {
            NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuid);
            try
            {
                // Passes the computer name as the /v: target, for example "/v:PRINTSRV".
                Process.Start(_mstscPath, string.Format("/v:{0}", r.ComputerName));
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Compares the stored status text with "Offline". A missing row, or any other status including
    /// Error, counts as not offline.
    /// </summary>
    private static bool IsComputerOffline(string computerGuid)
    {
        // Uses the database for probe results
        DataManager dataManager = DataManager.Instance;
        NetworkDataSet.ComputersRow r = dataManager.FindComputer(computerGuid);
        if (r != null && r.Status == PeerStatus.Offline.ToString())
        {
            return true;
        }
        return false;
    }

    #endregion
}
