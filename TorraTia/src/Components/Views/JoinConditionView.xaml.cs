using System.Windows;
using System.Windows.Controls;
using Seagull.Wpf;
using TorraTia.Components.ViewModels;

namespace TorraTia.Components.Views
{
    /// <summary>
    /// One join condition of the joins list: join type, left operand, operator, right operand; its + and - buttons
    /// add a condition after it and remove it, in the list's model.
    /// </summary>
    public partial class JoinConditionView : UserControl
    {
        public JoinConditionView()
        {
            InitializeComponent();
        }

        private void OnAddCondition(object sender, RoutedEventArgs e)
        {
            Joins().AddJoin((JoinConditionViewModel)DataContext);
        }

        private void OnRemoveCondition(object sender, RoutedEventArgs e)
        {
            Joins().RemoveJoin((JoinConditionViewModel)DataContext);
        }

        private JoinsComponentViewModel Joins()
        {
            return (JoinsComponentViewModel)WPFHelper.FindVisualParent<ListBox>(this).DataContext;
        }
    }
}
