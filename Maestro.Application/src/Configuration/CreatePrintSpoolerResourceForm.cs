using System;
using System.Windows.Forms;
using Seagull.Framework.Controls;
using Maestro.Application.Inventory;
using Maestro.Clustering;

namespace Maestro.Application.Configuration
{
    /// <summary>
    /// Creates the print spooler resource, with its spool folder, in the cluster group the service
    /// resource goes into (the service resource depends on it).
    /// </summary>
    public class CreatePrintSpoolerResourceForm : FrameworkForm
    {
        private readonly TextBox textBoxSpoolDirectory;

        public CreatePrintSpoolerResourceForm()
        {
            DialogLayout layout = new DialogLayout(this, "Create Print Spooler Resource");
            textBoxSpoolDirectory = layout.Add("Spool folder:", new TextBox());
            layout.AddButtons();
            layout.OK.Click += buttonOK_Click;
        }

        public ClusterResourceGroup CurrentGroup { get; set; }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                CurrentGroup.CreatePrintSpoolerResource(textBoxSpoolDirectory.Text);
            }
            catch (Exception exception)
            {
                MessageUtility.Error(exception.Message);
                DialogResult = DialogResult.Cancel;
            }
        }
    }
}
