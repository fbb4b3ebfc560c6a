// Stand-in for DevExpress.XtraGrid.Localization.GridLocalizer (DevExpress WinForms grid, not served): the grid's active
// string provider, which an application replaces with its own subclass.
namespace DevExpress.XtraGrid.Localization
{
    public class GridLocalizer
    {
        private static GridLocalizer s_active = new GridLocalizer();

        public static GridLocalizer Active
        {
            get { return s_active; }
            set { s_active = value ?? new GridLocalizer(); }
        }
    }
}
