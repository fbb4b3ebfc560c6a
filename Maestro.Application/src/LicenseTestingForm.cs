/*
 * Lets a tester choose whether this dialog appears at start-up and which license edition to use.
 * It loads the saved choice when constructed and saves the new one through LicenseTesting on OK.
 */
using System;
using System.Windows.Forms;

using Seagull.Framework.Controls;

namespace Maestro.Application
	{
	public partial class LicenseTestingForm : FrameworkForm
		{
		public LicenseTestingForm()
			{
			InitializeComponent();

			string[] licenseValues = new string[2];

			// The out array holds the show-at-start flag as bool text and the edition as an enum
			// name; both Parse calls throw on other text.
			if (LicenseTesting.LoadLicenseString(out licenseValues))
				{
				showAtStartCheckBox.Checked = bool.Parse(licenseValues[0]);

				LicenseTesting.LicenseEdition edition = (LicenseTesting.LicenseEdition)Enum.Parse(typeof(LicenseTesting.LicenseEdition), licenseValues[1]);

				switch (edition)
					{
					case LicenseTesting.LicenseEdition.basic:
						basicRadioButton.Checked = true;
						break;
					case LicenseTesting.LicenseEdition.automationEdition:
						automationEditionRadioButton.Checked = true;
						break;
					case LicenseTesting.LicenseEdition.enterpriseAutomationEdition:
						enterpriseAutomationEditionRadioButton.Checked = true;
						break;
					case LicenseTesting.LicenseEdition.professional:
						professionalRadioButton.Checked = true;
						break;
					// Covers defaultLicense and any other edition.
					default:
						defaultRadioButton.Checked = true;
						break;
					}
				return;
				}

			// With nothing saved, the dialog starts unchecked on the default edition.
			showAtStartCheckBox.Checked = false;
			defaultRadioButton.Checked = true;
			}

		private void cancelButton_Click(object sender, EventArgs e)
			{
			this.Close();
			}

		private void okButton_Click(object sender, EventArgs e)
			{
			bool showAtStart = showAtStartCheckBox.Checked;
			// Stays defaultLicense when the default radio button is checked.
			LicenseTesting.LicenseEdition edition = LicenseTesting.LicenseEdition.defaultLicense;

			if (basicRadioButton.Checked)
				edition = LicenseTesting.LicenseEdition.basic;
			else if (automationEditionRadioButton.Checked)
				edition = LicenseTesting.LicenseEdition.automationEdition;
			else if (professionalRadioButton.Checked)
				edition = LicenseTesting.LicenseEdition.professional;
			else if (enterpriseAutomationEditionRadioButton.Checked)
				edition = LicenseTesting.LicenseEdition.enterpriseAutomationEdition;

			string keyValue = LicenseTesting.CreateKeyValue(showAtStart, edition);
			LicenseTesting.SaveLicenseString(keyValue);

			MessageBox.Show("The application will need to be restarted for any changes to take effect", "License Testing",
				MessageBoxButtons.OK, MessageBoxIcon.Information);

			// The saved choice takes effect only after a restart, as the message says.
			this.DialogResult = DialogResult.OK;
			this.Close();
			}
		}
	}
