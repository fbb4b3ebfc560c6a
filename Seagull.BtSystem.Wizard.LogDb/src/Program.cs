/*
 * Runs the log database wizard interactively and maps its outcome to the process exit code: 0 for
 * an Abort or Cancel result, 1 for any other result. Message exceptions are shown to the user, and
 * all other exceptions are swallowed.
 */
using Seagull.BtSystem.DatabaseWizard;
using System;
using System.Runtime;

namespace Seagull.BtSystem.Wizard.LogDb
{
    class Program
    {
        /// <summary>
        /// Startet den Assistenten für die Log-Datenbank im nicht passiven Modus.
        /// </summary>
        /// <param name="args">Die übergebene Parameter.</param>
        [STAThread]
        static void Main(string[] args)
        {
            // Preset to -1 so that rejected parameters or any exception leave this failure code,
            // because the other codes are set only after Run returns.
            Environment.ExitCode = -1;
            try
            {
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                var prog = new LogDBWizardProgram();

                prog.SetPassive(false);
                // Run is reached only when the base parameters are accepted; otherwise the exit
                // code stays -1.
                if (prog.EvaluateBaseParameters(args))
                {
                    prog.Run();

                    // Bei Abort oder Cancel erfolgt ein Ende mit ExitCode 0
                    if ((prog.Result == System.Windows.Forms.DialogResult.Abort) || (prog.Result == System.Windows.Forms.DialogResult.Cancel))
                    {
                        Environment.ExitCode = 0;
                    }
                    else
                    {
                        Environment.ExitCode = 1;
                    }
                }
            }
            catch (Seagull.BtSystem.UI.SeagullMessageException seagullMassage)
            {
                // A failure while showing the message is swallowed, so the process still ends with
                // exit code -1.
                try
                {
                    // The overload with parameters is used only when the exception carries at
                    // least one parameter.
                    if (seagullMassage.Parameters.Length > 0)
                        Seagull.BtSystem.UI.SeagullMessage.Show(seagullMassage.MsgNum, seagullMassage.Parameters);
                    else
                        Seagull.BtSystem.UI.SeagullMessage.Show(seagullMassage.MsgNum);
                }
                catch { }
            }
            catch { }
        }

        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
        }
    }
}
