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
            ErrorSecuritySettingsNotFound = 2
        }

        private static readonly ResourceManager _resources =
            new ResourceManager("Seagull.BtSystem.Properties.Resources", typeof(SeagullMessage).Assembly);

        public static string GetText(MsgNum msgNum, params string[] parameters)
        {
            return string.Format(_resources.GetString(msgNum.ToString()), parameters);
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
}
