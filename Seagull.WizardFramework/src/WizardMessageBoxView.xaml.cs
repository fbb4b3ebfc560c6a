using System.Windows.Controls;

namespace Seagull.WizardFramework
{
    /// <summary>
    /// The wizard's message and its OK button.
    /// </summary>
    public partial class WizardMessageBoxView : UserControl
    {
        public WizardMessageBoxView()
        {
            InitializeComponent();
        }
    }
}
