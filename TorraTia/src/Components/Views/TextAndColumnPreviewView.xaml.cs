using System.Windows.Controls;

namespace TorraTia.Components.Views
{
    /// <summary>
    /// The text file's first rows as fields, or why there are none.
    /// </summary>
    public partial class TextAndColumnPreviewView : UserControl
    {
        public TextAndColumnPreviewView()
        {
            InitializeComponent();
        }
    }
}
