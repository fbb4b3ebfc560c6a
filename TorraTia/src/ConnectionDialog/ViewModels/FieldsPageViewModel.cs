/*
 * Builds the column grid for a record set's selected tables and decides whether the page may be
 * left or closed. LoadPageValues copies the record set's edit flags onto the page, loads the
 * columns if needed, and appends view models for each table's columns to Fields. Leaving the page
 * first checks aliases. Leaving and closing both save the page values, and they keep the page open
 * while the record set still needs a filter update, publishing an UpdateFilter message in that
 * case. Saving sends column properties back only when widths or types are editable and the record
 * set has no error.
 */
using System;
using System.Collections.Generic;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Interfaces;
using TorraTia.Model;
using Seagull.Framework.Logging;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Framework;
using Seagull.Wpf.Mvvm.Services;
using TorraTia.ConnectionDialog.Model;

namespace TorraTia.ConnectionDialog.ViewModels
{
    /// <summary>
    /// Page listing the selected tables' columns with editable widths, types and aliases where the
    /// record set supports them.
    /// </summary>
    class FieldsPageViewModel : RecordSetPageViewModelBase<FieldsPageViewModel>
    {
        /// <summary>
        /// Set on each load from the same record set flag as width editability, but bindings can
        /// also change it on their own through the public setter.
        /// </summary>
        Boolean _areColumnWidthsVisible;
        Boolean _supportsEditableFieldWidths;
        Boolean _supportsEditableFieldTypes;


        public Boolean SupportsEditableFieldWidths
        {
            get
            {
                return _supportsEditableFieldWidths;
            }
            set
            {
                // AreFieldWidthsReadOnly has no backing field, so its change is raised here only
                // when SetProperty returns true.
                if (SetProperty(ref _supportsEditableFieldWidths, value, () => SupportsEditableFieldWidths))
                {
                    NotifyOfPropertyChange(() => AreFieldWidthsReadOnly);
                }
            }
        }

        public Boolean SupportsEditableFieldTypes
        {
            get
            {
                return _supportsEditableFieldTypes;
            }
            set
            {
                if (SetProperty(ref _supportsEditableFieldTypes, value, () => SupportsEditableFieldTypes))
                {
                    NotifyOfPropertyChange(() => AreFieldTypesReadOnly);
                }
            }
        }

        /// <summary>
        /// Computed inverse of SupportsEditableFieldWidths; its change notification comes from that
        /// setter.
        /// </summary>
        public Boolean AreFieldWidthsReadOnly
        {
            get
            {
                return !SupportsEditableFieldWidths;
            }
        }

        public Boolean AreFieldTypesReadOnly
        {
            get
            {
                return !SupportsEditableFieldTypes;
            }
        }
        public Boolean ColumnWidthsVisible
        {
            get
            {
                return _areColumnWidthsVisible;
            }
            set
            {
                SetProperty(ref _areColumnWidthsVisible, value, () => ColumnWidthsVisible);
            }
        }

        public FieldsPageViewModel()
        {
            PageType = RecordSetPageType.Fields;
            Fields = new RangeObservableCollection<DatabaseColumnViewModel>();
        }

        public RangeObservableCollection<DatabaseColumnViewModel> Fields { get; private set; }

        /// <summary>
        /// Closing uses the same save-and-filter check as leaving, so a close may also save values
        /// and publish a filter update request.
        /// </summary>
        public override Boolean CanClosePage()
        {
            return !FilterUpdateNeededOnClose();
        }

        public override void LoadPageValues()
        {
            // Cleared first so a failed load leaves an empty grid rather than stale columns.
            Fields.Clear();
            if (RecordSet == null || RecordSet.SelectedTables == null)
            {
                _logger.Assert("null RecordSet or SelectedTables");
                return;
            }

            ColumnWidthsVisible = RecordSet.SupportsEditableFieldWidths;
            SupportsEditableFieldWidths = RecordSet.SupportsEditableFieldWidths;
            SupportsEditableFieldTypes = RecordSet.SupportsEditableFieldTypes;

            // Columns load lazily, and only when the record set has no init error.
            if (RecordSet.CurrentError == RecordSetError.None && !RecordSet.SelectedColumnsLoaded)
            {
                RecordSet.LoadSelectedColumns(SchemaEngine);
            }

            // Parent table names are shown only when several tables are selected, to tell
            // same-named columns apart.
            var showParentName = RecordSet.SelectedTables.Count > 1;
            foreach (var table in RecordSet.SelectedTables)
            {
                var list = GetFields(table);
                // Null tables and tables with no columns give null from GetFields and add nothing
                // to the grid.
                if (list != null)
                {
                    if (showParentName)
                        list.ForEach(column => column.ShowParentName = true);
                    Fields.AddRange(list);
                }
            }
        }

        public override void SavePageValues()
        {
            if (RecordSet == null || RecordSet.CurrentError != RecordSetError.None)
            {
                return;
            }

            // Save column widths in record set, but only if they're supported by RecordSet
            if (RecordSet.SupportsEditableFieldWidths ||
                 RecordSet.SupportsEditableFieldTypes)
            {
                RecordSet.TransferColumnProperties();
            }
        }

        public override ValidationActionType CanLeavePage()
        {
            // Alias failures stop here before any filter check runs.
            var columnCheck = ValidateAliases();
            // Only Failed stops here; NoneRequired and Passed go on to the filter check, and the
            // alias result is returned if no filter update is needed.
            if (columnCheck == ValidationActionType.Failed)
                return columnCheck;

            // The filter check calls SavePageValues, so values are saved even when this returns
            // Failed.
            return FilterUpdateNeededOnClose() ? ValidationActionType.Failed : columnCheck;
        }

        List<DatabaseColumnViewModel> GetFields(TableDescriptor table)
        {
            if (table == null || table.Columns == null || table.Columns.Count == 0)
                return null;

            var list = new List<DatabaseColumnViewModel>();
            foreach (var column in table.Columns)
            {
                list.Add(new DatabaseColumnViewModel(RecordSet, column));
            }
            return list;
        }

        /// <summary>
        /// Stops at the first alias already in use, shows an error for it and fails.
        /// </summary>
        ValidationActionType ValidateAliases()
        {
            if (RecordSet == null || RecordSet.SelectedTables == null)
            {
                _logger.Assert("null RecordSet or SelectedTables");
                // A missing record set or table list fails validation here, while LoadPageValues
                // only returns.
                return ValidationActionType.Failed;
            }
            else if (!RecordSet.HasAnyAliases)
            {
                // With no aliases anywhere the per-column scan is skipped.
                return ValidationActionType.NoneRequired;
            }
            foreach (var table in RecordSet.SelectedTables)
            {
                if (table.Columns == null)
                {
                    _logger.Assert("null Column collection");
                    // A table with no column collection is logged and skipped, and the remaining
                    // tables are still checked.
                    continue;
                }
                foreach (var column in table.Columns)
                {
                    if (RecordSet.IsColumnAliasInUse(column.Alias, column))
                    {
                        var message = String.Format(Properties.Resources.AliasErrorMessage, column.Alias);
                        NotificationService.Notify(message,
                            Properties.Resources.ColumnAliasErrorCaption,
                            NotificationResultOption.Ok,
                            NotificationImage.Error);
                        return ValidationActionType.Failed;
                    }
                }
            }
            return ValidationActionType.Passed;
        }

        /// <summary>
        /// Saves page values first, then, if the filter needs updating, asks for it and reports
        /// that the page must stay open.
        /// </summary>
        Boolean FilterUpdateNeededOnClose()
        {
            // Without a record set nothing is saved and the page may close.
            if (RecordSet == null) return false;

            // Saving runs before the NeedsFilterUpdate check on every call from CanClosePage or
            // CanLeavePage.
            SavePageValues();
            if (RecordSet.NeedsFilterUpdate)
            {
                if (EventPublisher != null)
                {
                    // Publishing is skipped when there is no EventPublisher, but true is still
                    // returned, so the page stays open either way.
                    EventPublisher.Publish(new RecordSetMessage(this, RecordSet, RecordSetMessageType.UpdateFilter));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// One logger shared by every instance, used only for the null-state asserts.
        /// </summary>
        static Log _logger = new Log();
    }
}
