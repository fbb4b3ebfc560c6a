using System.Windows.Controls;

namespace TorraTia.Views
{
    /// <summary>
    /// The text file's format: its delimitation, the separator of a user defined one, and whether the first record is
    /// the header.
    /// </summary>
    public partial class TextFileFormatPageView : UserControl
    {
        public TextFileFormatPageView()
        {
            InitializeComponent();
        }
    }
}
