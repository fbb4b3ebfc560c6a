using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Seagull.BtSystem.UI;

namespace Seagull.BtSystem.Support
{
    /// <summary>
    /// Starts the suite's companion programs, which are installed beside the running program.
    /// </summary>
    public static class SeagullAppManager
    {
        private const string DatabaseWizardProgram = "Seagull.BtSystem.Wizard.LogDb.exe";

        /// <summary>
        /// Starts the System Database wizard with the given switches; a wizard that is not installed or does not
        /// start is reported as a SeagullMessageException.
        /// </summary>
        public static Process LaunchDatabaseWizardProcess(string[] args)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DatabaseWizardProgram);
            if (!File.Exists(path))
                throw new SeagullMessageException(SeagullMessage.MsgNum.ErrorLaunchApplication, path);
            try
            {
                return Process.Start(path, string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)));
            }
            catch (System.ComponentModel.Win32Exception)
            {
                throw new SeagullMessageException(SeagullMessage.MsgNum.ErrorLaunchApplication, path);
            }
        }
    }
}
