/*
 * Drives the order-by page by gathering the columns of the selected tables in the current record
 * set, passing them with the existing sort order to a sort field selection component, and writing
 * the component's chosen fields back to RecordSet.OrderBy. LoadPageValues fills the component and
 * SavePageValues copies its result out. CanClosePage saves and then always allows the page to
 * close.
 */
using Caliburn.Micro;
using TorraTia.Components.ViewModels;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Model;

namespace TorraTia.ConnectionDialog.ViewModels
{
    internal class SortOrderPageViewModel : RecordSetPageViewModelBase<SortOrderPageViewModel>
    {
        #region Properties

        #region SortFieldComponent
        public SortFieldSelectionComponentViewModel SortFieldComponent { get; private set; }
        #endregion

        #endregion

        #region Constructor
        public SortOrderPageViewModel()
        {
            PageType = RecordSetPageType.OrderBy;
            // At construction the page may not yet have a parent or record set, so the component
            // can start with null services; LoadPageValues later supplies the record set's
            // connection.
            SortFieldComponent = new SortFieldSelectionComponentViewModel(SchemaEngine, RecordSet == null ? null : RecordSet.Connection);
        }
        #endregion

        #region Methods

        #region CanClosePage
        public override bool CanClosePage()
        {
            SavePageValues();

            // You must be able to close this page to switch to the next type of page, otherwise they will be able to just change back and forth.
            return true;
        }
        #endregion

        #region OnInitialize
        protected override void OnInitialize()
        {
            // This will activate and deactivate these items.
            base.OnInitialize();
            SortFieldComponent.ConductWith(this);
        }
        #endregion

        #region LoadPageValues
        public override void LoadPageValues()
        {
            // Without tables or a connection there is nothing to list, so the component keeps
            // whatever it already holds.
            if((RecordSet == null) || (RecordSet.SelectedTables == null) || (RecordSet.Connection == null))
            {
                return;
            }

            if(SortFieldComponent == null)
            {
                SortFieldComponent = new SortFieldSelectionComponentViewModel(SchemaEngine, RecordSet.Connection);
            }
            else
            {
                SortFieldComponent.Connection = RecordSet.Connection;
            }

            var fields = new System.Collections.Generic.List<ColumnDescriptor>();
            // Columns from every selected table go into one flat list, and tables whose Columns is
            // null are skipped.
            foreach (TableDescriptor table in RecordSet.SelectedTables)
            {
                if (table.Columns != null)
                {
                    fields.AddRange(table.Columns);
                }
            }

            // Creating an empty OrderBy list first means the component always receives a list to
            // work with.
            if(RecordSet.OrderBy == null)
            {
                RecordSet.OrderBy = new System.Collections.Generic.List<ColumnDescriptor>();
            }

            // The last argument is true when more than one table is selected, so two tables give
            // true and one table gives false.
            SortFieldComponent.InitializeFields(fields, RecordSet.OrderBy, RecordSet.SelectedTables.Count > 1);
        }
        #endregion

        #region SavePageValues
        public override void SavePageValues()
        {
            if(RecordSet == null)
            {
                return;
            }
            // The component's list replaces the record set's order-by list outright rather than
            // being merged into it.
            RecordSet.OrderBy = SortFieldComponent.SortFields;
        }
        #endregion

        #endregion
    }
}
