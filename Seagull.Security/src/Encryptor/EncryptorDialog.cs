// Plain stand-in: the dialog that re-keys encrypted label documents. Re-encrypting a document is the label designer's
// document engine's work, which this tree does not hold; the dialog opens, owned by the caller's window, and says so.
using System.Windows.Forms;

namespace Seagull.Security.Encryptor
{
    public class EncryptorDialog : Form
    {
        public EncryptorDialog()
        {
            Text = "Encryptor";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(360, 80);
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Text = "Documents are re-keyed by the label designer's document engine, which is not installed."
            });
        }
    }
}
