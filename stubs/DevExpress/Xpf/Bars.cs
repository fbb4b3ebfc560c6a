// Stand-in for DevExpress.Xpf.Bars (DevExpress WPF bars/menus, not served): the menu customization actions a grid
// menu applies before it opens.
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Bars
{
    public interface IControllerAction
    {
        void Execute(DependencyObject context);
    }

    /// <summary>Removes the menu items named ItemName from the menu it runs on.</summary>
    public class RemoveBarItemAndLinkAction : IControllerAction
    {
        public string ItemName { get; set; }

        public void Execute(DependencyObject context)
        {
            var menu = context as ItemsControl;
            if (menu == null)
                return;
            foreach (var item in menu.Items.OfType<FrameworkElement>().Where(i => i.Name == ItemName).ToList())
                menu.Items.Remove(item);
        }
    }

    public class BarManagerActionCollection : ObservableCollection<IControllerAction>
    {
    }
}
