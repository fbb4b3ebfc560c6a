/*
 * Code-behind for a UserControl whose constructor only builds its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace TorraTia.Components.Views
{
    /// <summary>
    /// Interaction logic for TextPreviewView.xaml
    /// </summary>
    public partial class TextPreviewView : UserControl
    {
        public TextPreviewView()
        {
            InitializeComponent();
        }
    }
}
