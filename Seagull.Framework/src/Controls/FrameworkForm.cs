namespace Seagull.Framework.Controls
{
    using System.Windows.Forms;

    /// <summary>
    /// Common base of the suite's dialogs.
    /// </summary>
    public class FrameworkForm : Form
    {
    }
}
