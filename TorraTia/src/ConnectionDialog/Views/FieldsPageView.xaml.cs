using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace TorraTia.ConnectionDialog.Views
{
    [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
    public partial class FieldsPageView : UserControl
    {
        public FieldsPageView()
        {
            this.InitializeComponent();
        }
    }
}
