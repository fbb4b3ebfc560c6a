namespace Seagull.Administration.Module.Security.Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// UserSearchView
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class UserSearchView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.ListBox SearchResults;
        
        internal System.Windows.Controls.TextBox SearchText;
        
        internal System.Windows.Controls.RadioButton UseDomainSearch;
        
        internal System.Windows.Controls.RadioButton UseLocalSearch;
        
        internal System.Windows.Controls.Button Accept;
        
        internal System.Windows.Controls.Button Cancel;
        
        internal System.Windows.Controls.Button Help;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// The named fields are filled by Connect while InitializeComponent loads the XAML.
        /// </summary>
        public UserSearchView() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// The flag makes repeat calls return early, so the XAML is loaded into this control only
        /// once.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Seagull.Administration.Module.Security;component/views/usersearchview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Views\UserSearchView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Connect is called once per named element while the XAML loads. Ids 1 to 7 follow the
            // order in which the elements are numbered in the markup, so reordering or renaming
            // elements there changes this mapping.
            switch (connectionId)
            {
            case 1:
            this.SearchResults = ((System.Windows.Controls.ListBox)(target));
            return;
            case 2:
            this.SearchText = ((System.Windows.Controls.TextBox)(target));
            return;
            case 3:
            this.UseDomainSearch = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 4:
            this.UseLocalSearch = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 5:
            this.Accept = ((System.Windows.Controls.Button)(target));
            return;
            case 6:
            this.Cancel = ((System.Windows.Controls.Button)(target));
            return;
            case 7:
            this.Help = ((System.Windows.Controls.Button)(target));
            return;
            }
            // This is reached only for an id outside 1 to 7. It marks the content as loaded
            // instead of assigning a field.
            this._contentLoaded = true;
        }
    }
}
