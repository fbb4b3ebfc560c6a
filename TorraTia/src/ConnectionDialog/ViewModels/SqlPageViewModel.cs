/*
 * Backs the page of the connection dialog that shows and edits the SQL for a record set. The
 * statement comes from two sources: _generatedSql, produced by SchemaEngine.GenerateSelect, and
 * RecordSet.CustomSql, which the user edits once RecordSet.UseCustomSql is on. LoadPageValues must
 * run after RecordSet and SchemaEngine are set; it regenerates the select and raises change
 * notices so the bindings re-read the state. Toggling UsesCustomSql goes through
 * HandleCustomSqlChange. Switching custom SQL off asks the user to confirm, tries to transform the
 * custom select, and may refresh the record set preview through SetupDialogParent.
 */
using System;
using System.Windows;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Interfaces;
using Seagull.Wpf.Mvvm.Services;
using TorraTia.ConnectionDialog.Model;
using TorraTia.Logging;

namespace TorraTia.ConnectionDialog.ViewModels
{
    class SqlPageViewModel : RecordSetPageViewModelBase<SqlPageViewModel>
    {
        String _generatedSql;
        Boolean _canShowQueryPrompts;

        /// <summary>
        /// The getter picks the source in order. In custom mode it returns CustomSql. Otherwise it
        /// returns _generatedSql, unless that is blank while CustomSql is not. For example, with
        /// UseCustomSql false, _generatedSql empty and CustomSql "SELECT a FROM t", the getter
        /// returns "SELECT a FROM t".
        /// </summary>
        public String SqlStatement
        {
            get
            {
                return RecordSet.UseCustomSql ? RecordSet.CustomSql :
                    string.IsNullOrWhiteSpace(_generatedSql) && !string.IsNullOrWhiteSpace(RecordSet.CustomSql) ?
                    RecordSet.CustomSql : _generatedSql;
            }
            set
            {
                // A value equal to CustomSql is dropped with no change notice, in both modes.
                if (value == RecordSet.CustomSql)
                {
                    return;
                }
                if (RecordSet.UseCustomSql)
                {
                    RecordSet.CustomSql = value;
                }
                else
                {
                    _generatedSql = value;
                }
                NotifyOfPropertyChange(() => SqlStatement);
            }
        }

        public Boolean UsesCustomSql
        {
            get
            {
                return RecordSet.UseCustomSql;
            }
            set
            {
                if (RecordSet.UseCustomSql == value)
                {
                    return;
                }

                // This runs before the notices because HandleCustomSqlChange can set UseCustomSql
                // back to true when the user declines. The notices that follow then report the
                // state actually stored.
                HandleCustomSqlChange(value);

                NotifyOfPropertyChange(() => UsesCustomSql);
                NotifyOfPropertyChange(() => IsSqlReadOnly);
                NotifyOfPropertyChange(() => SqlStatement);
                UpdateEnables();
                // EventPublisher is optional. Without it, other pages get no message about the
                // mode change.
                if (EventPublisher != null)
                {
                    EventPublisher.Publish(new RecordSetMessage(this, RecordSet, RecordSetMessageType.CustomSql));
                }
            }
        }

        public Boolean IsSqlReadOnly
        {
            get
            {
                // SQL is editable only in custom mode, because the generated statement is rebuilt
                // from the schema.
                return RecordSet.UseCustomSql ? false : true;
            }
        }

        public Boolean CanShowQueryPrompts
        {
            get
            {
                return _canShowQueryPrompts;
            }
            set
            {
                SetProperty(ref _canShowQueryPrompts, value, () => CanShowQueryPrompts);
            }
        }
        /// <summary>
        /// Only tags the page type; all data comes later through LoadPageValues.
        /// </summary>
        public SqlPageViewModel()
        {
            PageType = RecordSetPageType.Sql;
        }

        public override void LoadPageValues()
        {

            if (RecordSet == null || SchemaEngine == null) return;

            NotifyOfPropertyChange(() => UsesCustomSql);
            NotifyOfPropertyChange(() => IsSqlReadOnly);
            // The generated select is rebuilt on every load, so edits made in generated mode are
            // replaced here.
            _generatedSql = SchemaEngine.GenerateSelect(RecordSet, 0);
            NotifyOfPropertyChange(() => SqlStatement);
            UpdateEnables();
        }

        /// <summary>
        /// Opens the query prompt editor on the setup dialog with a null prompt name and no cancel
        /// option. It does nothing when there is no parent dialog.
        /// </summary>
        public void ShowPromptEditor(string makeNewPrompt)
        {
            if (SetupDialogParent == null) return;

            var isCancelable = false;
            string newPromptName = null;

            QueryPromptEventArgs eventArgs;

            SetupDialogParent.OnEditQueryPrompts(newPromptName, isCancelable, out eventArgs);
        }

        void HandleCustomSqlChange(Boolean useCustom)
        {
            RecordSet.UseCustomSql = useCustom;

            // Turning custom SQL on with no custom text yet seeds it from the generated select, so
            // the editor starts with the current statement.
            if (useCustom && String.IsNullOrWhiteSpace(RecordSet.CustomSql))
            {
                RecordSet.CustomSql = _generatedSql;
            }
            else if (!useCustom)
            {
                var refreshPreview = true;

                if (SetupDialogParent != null)
                {
                    // The busy indicator is shown before the confirmation dialog.
                    SetupDialogParent.ShowBusyIndicator();

                }
                var result = NotificationService.Notify(Properties.Resources.CustomSqlWarningMessage,
                                                        Properties.Resources.CustomSqlWarningCaption,
                                                        NotificationResultOption.YesNo,
                                                        NotificationImage.Warning);
                // Any answer other than Yes restores custom mode and returns early, so no
                // transform or refresh happens.
                if (result != NotificationResult.Yes)
                {
                    RecordSet.UseCustomSql = true;
                    return;
                }
                else if (!SchemaEngine.TransformCustomSelect(RecordSet))
                {
                    if (string.IsNullOrWhiteSpace(_generatedSql))
                    {
                        _generatedSql = SchemaEngine.GenerateSelect(RecordSet, 0);
                    }
                    refreshPreview = !string.IsNullOrWhiteSpace(_generatedSql);
                }
                if (refreshPreview && SetupDialogParent != null)
                {
                    SetupDialogParent.RefreshRecordSet(RecordSet);
                }
            }
        }

        void UpdateEnables()
        {
            // Query prompts need Options with QueryPromptMode on and custom SQL active. Null
            // Options gives false.
            CanShowQueryPrompts = Options != null ? Options.QueryPromptMode : false;
            CanShowQueryPrompts = CanShowQueryPrompts && UsesCustomSql;
        }
    }


}
