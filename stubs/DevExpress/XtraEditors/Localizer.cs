// Stand-in for DevExpress.XtraEditors.Controls.Localizer (DevExpress WinForms editors, not served): the editors' active
// string provider, which an application replaces with its own subclass.
namespace DevExpress.XtraEditors.Controls
{
    public class Localizer
    {
        private static Localizer s_active = new Localizer();

        public static Localizer Active
        {
            get { return s_active; }
            set { s_active = value ?? new Localizer(); }
        }
    }
}
