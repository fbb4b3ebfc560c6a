using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The SAP IDoc page: the IDoc type and the IDoc file.
    /// </summary>
    public partial class SAPIDocConnectionPageView : UserControl
    {
        public SAPIDocConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
