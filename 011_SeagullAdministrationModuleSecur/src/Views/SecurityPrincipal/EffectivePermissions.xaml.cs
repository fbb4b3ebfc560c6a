namespace Seagull.Administration.Module.Security.Views.SecurityPrincipal {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// EffectivePermissions
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class EffectivePermissions : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        private bool _contentLoaded;

        public EffectivePermissions() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Repeat calls return early once the flag is set, so the markup loads only once per
        /// instance.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Seagull.Administration.Module.Security;component/views/securityprincipal/effectiv" +
                    "epermissions.xaml", System.UriKind.Relative);

            #line 1 "..\..\..\..\Views\SecurityPrincipal\EffectivePermissions.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // The markup has no named elements, so no connection ids are mapped and every call
            // only sets the loaded flag.
            this._contentLoaded = true;
        }
    }
}
