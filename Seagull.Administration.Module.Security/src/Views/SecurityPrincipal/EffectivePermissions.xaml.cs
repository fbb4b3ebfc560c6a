namespace Seagull.Administration.Module.Security.Views.SecurityPrincipal {
    using System.Windows.Controls;

    /// <summary>
    /// EffectivePermissions: a principal's permissions as the security settings decide them.
    /// </summary>
    public partial class EffectivePermissions : UserControl {

        public EffectivePermissions() {
            this.InitializeComponent();
        }
    }
}
