using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The text file page: the path of the file.
    /// </summary>
    public partial class TextConnectionPageView : UserControl
    {
        public TextConnectionPageView()
        {
            InitializeComponent();
        }
    }
}
