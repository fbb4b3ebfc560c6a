using System.Windows;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpf.Grid;
using Seagull.Wpf.Interactivity.Behaviors;
using System;
using System.ComponentModel;

namespace TorraTia.Behaviors
{
    /// <summary>
    /// The DevExpress GridControl has a bug where the case sensitivity is not honored in the grid filter.  This behavior corrects that bug by handling the
    /// CustomRowFilter event and evaluating the filter so that case sensitivity is honored.
    /// </summary>
    internal class DxGridCaseSensitiveFilterBehavior : BehaviorBase<GridControl>
    {  
        public static readonly DependencyProperty IgnoreCaseInQueryProperty =
            DependencyProperty.Register("IgnoreCaseInQuery", typeof(bool), typeof(DxGridCaseSensitiveFilterBehavior), new PropertyMetadata(false));       

        public bool IgnoreCaseInQuery
        {
            get { return (bool) GetValue(IgnoreCaseInQueryProperty); }
            set { SetValue(IgnoreCaseInQueryProperty, value); }
        }

        public override void OnConnectHandlers()
        {
            base.OnConnectHandlers();
            AssociatedObject.CustomRowFilter += OnFilterGridRow;
        }

        public override void OnDisconnectHandlers()
        {
            base.OnDisconnectHandlers();
            AssociatedObject.CustomRowFilter -= OnFilterGridRow;
        }

        private void OnFilterGridRow(object sender, RowFilterEventArgs e)
        {
            // The property asks whether case is ignored, so it is inverted here before being
            // passed as the evaluator's case flag.
            bool ignoreCase = !IgnoreCaseInQuery;
            object currentItem = AssociatedObject.GetRowByListIndex(e.ListSourceRowIndex);
            var evaluator = new ExpressionEvaluator(TypeDescriptor.GetProperties(currentItem),
                                                    AssociatedObject.FilterCriteria, ignoreCase);
            object data = evaluator.Evaluate(currentItem);
            // When the criteria evaluate to null the row keeps the visibility the grid already
            // gave it.
            if (data != null)
            {
                e.Visible = Convert.ToBoolean(data);
            }
            // The event is marked handled even when the result is null, so the grid's own
            // evaluation is never used for this row.
            e.Handled = true;
        }
    }
}
