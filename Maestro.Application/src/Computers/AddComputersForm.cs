using System;
using System.Collections.Specialized;
using System.Data;
using System.Windows.Forms;
using Seagull.Framework.Controls;
using Maestro.Application.Inventory;
using Maestro.Library.Networking;

namespace Maestro.Application.Computers
{
    /// <summary>
    /// Adds computers, by name or address, to the peers the local service watches. The service must
    /// be running: the form reads the computers it already knows when it opens.
    /// </summary>
    public class AddComputersForm : FrameworkForm
    {
        private readonly TextBox textBoxComputers;
        private readonly ListBox listBoxKnown;

        public AddComputersForm()
        {
            DialogLayout layout = new DialogLayout(this, "Add Computers");
            listBoxKnown = layout.Add("Known computers:", new ListBox { Height = 90 });
            textBoxComputers = layout.Add("Add (one per line):", new TextBox { Multiline = true, Height = 90 });
            layout.AddButtons();
            layout.OK.Click += buttonOK_Click;
            layout.Cancel.Click += (sender, e) => Close();

            DataSet known = new PrintManagerProxy("localhost").GetNetworkDataSet();
            foreach (DataRow row in known.Tables["Computers"].Rows)
                listBoxKnown.Items.Add(row["ComputerName"]);
        }

        /// <summary>
        /// The names typed, one per line (commas and spaces also separate them).
        /// </summary>
        public StringCollection ComputerNames
        {
            get
            {
                StringCollection names = new StringCollection();
                foreach (string name in textBoxComputers.Text.Split(new[] { '\r', '\n', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    names.Add(name.Trim().ToUpperInvariant());
                return names;
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            try
            {
                StringCollection names = ComputerNames;
                if (names.Count > 0)
                    new PrintManagerProxy("localhost").AddPeers(names);
                Close();
            }
            catch (Exception exception)
            {
                MessageUtility.Error(exception.Message);
            }
        }
    }
}
