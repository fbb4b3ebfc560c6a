using System.Windows;
using System.Windows.Controls;

namespace PrintStation.Controls.LabelBrowser
{
    /// <summary>
    /// The command files of the open folder, by name.
    /// </summary>
    public class LabelBrowser : ListBox
    {
        public LabelBrowser()
        {
            DisplayMemberPath = "Name";
        }

        /// <summary>
        /// Hidden while a wizard takes the browser's place.
        /// </summary>
        public bool ShowBrowserItems
        {
            get { return Visibility == Visibility.Visible; }
            set { Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }
    }
}

namespace PrintStation.Controls.FolderNavigator
{
    /// <summary>
    /// The folders of the open folder, by name.
    /// </summary>
    public class FolderNavigator : ListBox
    {
        public FolderNavigator()
        {
            DisplayMemberPath = "Name";
        }
    }
}

namespace PrintStation.Controls.BreadCrumbControl
{
    /// <summary>
    /// The path of the open folder.
    /// </summary>
    public class BreadCrumbControl : TextBlock
    {
    }
}
