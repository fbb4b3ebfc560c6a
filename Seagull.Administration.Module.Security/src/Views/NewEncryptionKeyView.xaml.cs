/*
 * WPF user control that only loads its XAML-defined layout, adding no code-behind logic.
 */
namespace Seagull.Administration.Module.Security.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using Seagull.Security.Encryptor;

    /// <summary>
    /// Interaction logic for NewEncryptionKeyView.xaml
    /// </summary>
    public partial class NewEncryptionKeyView : UserControl
    {
        public NewEncryptionKeyView()
        {
            // Builds the elements declared in XAML; before this runs, named elements are still
            // null.
            InitializeComponent();
        }
    }
}
