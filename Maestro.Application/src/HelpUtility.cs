/*
 * Opens a help topic page within the application's help file, parented to the main form.
 */
using System.Windows.Forms;

namespace Maestro.Application
{
    public static class HelpUtility
    {
        public static void ShowTopic(string url)
        {
            Help.ShowHelp(MainForm.Instance, Maestro.Identity.Component.HelpPath, url);
        }
    }
}
