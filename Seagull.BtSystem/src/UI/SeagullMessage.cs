using System.Resources;
using System.Windows.Forms;

namespace Seagull.BtSystem.UI
{
    /// <summary>
    /// Shows the product's numbered messages in a message box; the texts are the MsgNum names in
    /// Properties/Resources.resx, with {n} placeholders filled from the parameters.
    /// </summary>
    public static class SeagullMessage
    {
        public enum MsgNum
        {
            ErrorAccessSecurityXML = 1,
            ErrorSecuritySettingsNotFound = 2,
            ErrorLaunchApplication = 3,
            MaintenanceLock = 4,
            MaintenanceDataService = 5,
            IgnoreInvalidPath = 6,
            MaintenanceBackupCompletedUnified = 7,
            MaintenanceRestoreCompletedUnified = 8,
            MaintenancePurgeCompletedUnified = 9,
            MaintenancePurgeFailedUnified = 10,
            MaintenanceCompletedUnified = 11,
            MaintenanceCompleted1 = 12,
            MaintenanceCompleted2 = 13,
            MaintenanceBackupRestoreCommand = 14
        }

        private static readonly ResourceManager _resources =
            new ResourceManager("Seagull.BtSystem.Properties.Resources", typeof(SeagullMessage).Assembly);

        public static string GetText(MsgNum msgNum, params string[] parameters)
        {
            return string.Format(GetFormat(msgNum), parameters);
        }

        /// <summary>The message's text with its {n} placeholders.</summary>
        public static string GetFormat(MsgNum msgNum)
        {
            return _resources.GetString(msgNum.ToString());
        }

        public static DialogResult Show(MsgNum msgNum, params string[] parameters)
        {
            return Show(null, msgNum, parameters);
        }

        public static DialogResult Show(Form owner, MsgNum msgNum, string[] parameters)
        {
            return MessageBox.Show(owner, GetText(msgNum, parameters), Application.ProductName,
                                   MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    /// <summary>
    /// Publishes a numbered message to the user: its text, formatted from the arguments, goes to the
    /// trace listeners and to a message box.
    /// </summary>
    public static class LogPublisher
    {
        public static void Error(int id, string format, params object[] args)
        {
            Publish(id, format, args, MessageBoxIcon.Error);
        }

        public static void Information(int id, string format, params object[] args)
        {
            Publish(id, format, args, MessageBoxIcon.Information);
        }

        private static void Publish(int id, string format, object[] args, MessageBoxIcon icon)
        {
            string text = string.Format(format, args);
            System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}: {2}", icon, id, text));
            MessageBox.Show(text, UiHelper.AppName, MessageBoxButtons.OK, icon);
        }
    }
}
