/*
 * Hosts a message selection control inside the dialog's layout table so the user can pick which
 * message IDs the Events Pane filter matches. The constructor wraps the incoming filter string in
 * an equals condition on the Message.ID field, gives it to the selection control, refreshes the
 * control and restores its saved view settings from ViewSectionName. On OK, the selected leaf rows
 * are joined into a comma-separated list that replaces the filter value, which callers read back
 * through FilterString. SaveView writes the control's view state back to the same section and is
 * left for the caller to invoke.
 */
using System;
using System.Windows.Forms;
using Seagull.Framework.Controls;
using Seagull.Framework.Filters;
using EventSystem;
using Seagull.Framework;
using Maestro;
using EventSystem.Configuration;

namespace Maestro.Application.Events {
    /// <summary>
    /// Dialog box to enter filtering information for the Events Pane Message filter.
    /// </summary>
    public partial class EventsFilterForm : FrameworkForm {
        private System.Resources.ResourceManager _messagesResx;
        private System.Collections.ArrayList _messageIDs = new System.Collections.ArrayList();
        private EventSystem.Configuration.MessageSelectionControl _messageSelection;
        private FilterItem _filterItem;
        /// <summary>
        /// Section name used both when restoring view settings in the constructor and when saving
        /// them in SaveView, so the two reads and writes must use the same value.
        /// </summary>
        public static readonly string ViewSectionName = "EventsPaneMessages";

        public EventsFilterForm(System.Resources.ResourceManager messageResx, string filterString) {
            InitializeComponent();
            _messagesResx = messageResx;

            // Create the Message Selection Control
            this._messageSelection = new EventSystem.Configuration.MessageSelectionControl();
            _messageSelection.MessagesResource = _messagesResx;

            _filterItem = new FilterItem();
            _filterItem.Field = "Message.ID";
            _filterItem.Condition = FilterItem.FilterCondition.Equals;
            _filterItem.Value = filterString;
            // The same FilterItem instance is shared with the selection control and later
            // overwritten by buttonOK_Click, so FilterString reflects the user's choice after OK.
            _messageSelection.Filter = _filterItem;

            this._messageSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this._messageSelection.AutoSize = false;
            this._messageSelection.Margin = new System.Windows.Forms.Padding(6, 6, 6, 6);
            this._messageSelection.AutoSizeMode = AutoSizeMode.GrowOnly;

            // Cell (0,0) of the layout table; the designer places the button row in row 1 beneath
            // it.
            this.layoutPanel.Controls.Add(this._messageSelection, 0, 0);

            UpdateView();

            // Restore the view settings
            XtremeReportControl.ReportControlGlobalSettings settings = new XtremeReportControl.ReportControlGlobalSettingsClass();
            XtremeReportControl.PropExchange propExchange = settings.CreatePropExchange();
            propExchange.CreateAsXML(true, ViewSectionName);
            // Saved properties are applied only when loading succeeds; otherwise the control keeps
            // its defaults.
            if (ViewSettings.LoadViewProperties("{current}", ViewSectionName, propExchange)) {
                this._messageSelection.DoPropExchange(propExchange);
            }

        }

        /// <summary>
        /// Handle OK button.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e) {

            string itemString = "";
            foreach (XtremeReportControl.ReportRow row in this._messageSelection.SelectedRows) {
                // Group header rows are skipped so only record rows contribute IDs; for rows
                // tagged "A" and "B" the value becomes "A, B".
                if (!row.GroupRow) {
                    XtremeReportControl.ReportRecord record = row.Record;
                    if (itemString.Length > 0)
                        itemString += ", ";
                    itemString += record.Tag as string;
                }
            }
            // With nothing selected the filter value becomes an empty string.
            _filterItem.Value = itemString;
        }

        /// <summary>
        /// Property to return the filter string.
        /// </summary>
        public string FilterString {
            get {
                return _filterItem.Value;
            }
        }

        #region View Settings
        public void SaveView() {

            XtremeReportControl.ReportControlGlobalSettings settings = new XtremeReportControl.ReportControlGlobalSettingsClass();
            XtremeReportControl.PropExchange propExchange = settings.CreatePropExchange();
            propExchange.CreateAsXML(false, ViewSectionName);
            this._messageSelection.DoPropExchange(propExchange);
            ViewSettings.SaveViewProperties("{current}", ViewSectionName, propExchange);
        }
        #endregion

        /// <summary>
        /// Update the view.
        /// </summary>
        private void UpdateView() {
            _messageSelection.UpdateView();
        }

        #region Form Help
        /// <summary>
        /// Handle help clicks.
        /// </summary>
        private void buttonHelp_Click(object sender, EventArgs e) {
            // Routes the Help button through the same HelpRequested path as the F1 key, so both
            // show the same topic.
            OnHelpRequested(new System.Windows.Forms.HelpEventArgs(MousePosition));
        }

        /// <summary>
        /// Handle help requests.
        /// </summary>
        private void EventsFilterForm_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent) {
            HelpUtility.ShowTopic("EventsPaneMessages.html");
            // Marking the request handled keeps it from being passed on to parent controls.
            hlpevent.Handled = true;
        }
        #endregion
    }
}
