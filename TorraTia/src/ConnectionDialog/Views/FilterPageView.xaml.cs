using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Filtering;
using TorraTia.Controls;
using ShowingDockHintsEventArgs = DevExpress.Xpf.Docking.Base.ShowingDockHintsEventArgs;

namespace TorraTia.ConnectionDialog.Views
{
	/// <summary>
	/// Interaction logic for FilterPageView.xaml
	/// </summary>
	public partial class FilterPageView
	{
		/// <summary>
		/// Filter clause nodes whose value editor has been opened, so EndFilterEditMode can commit
		/// any editor still left open; each node is held once.
		/// </summary>
		private readonly List<ClauseNode> _clauses = new List<ClauseNode>();
		/// <summary>
		/// Wrapped copies of the filter control's columns; an empty list means they have not been
		/// built yet.
		/// </summary>
		private readonly List<DxFilterColumnWithOperatorFilter> _filterColumns = new List<DxFilterColumnWithOperatorFilter>();

		/// <summary>
		/// Gets the filter criteria.
		/// </summary>
		/// <value>The filter criteria.</value>
		public CriteriaOperator CurrentFilter
		{
			// Reads the criteria the filter control has actually applied, so edits that Apply has
			// not pushed yet are not included.
			get { return MainFilter.ActualFilterCriteria; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FilterPageView"/> class.
		/// </summary>
		public FilterPageView()
		{
			InitializeComponent();
			MainFilter.BeforeShowValueEditor += OnBeforeShowValueEditor;
		}

		/// <summary>
		/// Handles the ShowingDockHints event of the OnShowingDockHints control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="DevExpress.Xpf.Docking.Base.ShowingDockHintsEventArgs"/> instance containing the event data.</param>
		private void OnShowingDockHints(object sender, ShowingDockHintsEventArgs e)
		{
			// Only the bottom hint stays visible, so panels can be docked only below one another.
			e.Hide(DockGuide.Top);
			e.Hide(DockGuide.Center);
			e.Hide(DockGuide.Left);
			e.Hide(DockGuide.Right);
		}

		/// <summary>
		/// Handles the Click event of the ApplyFilterButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void OnApplyFilter(object sender, RoutedEventArgs e)
		{
			MainFilter.ApplyFilter();
		}

		/// <summary>
		/// Handles the BeforeShowValueEditor event of the MainFilter control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="ShowValueEditorEventArgs"/> instance containing the event data.</param>
		private void OnBeforeShowValueEditor(object sender, ShowValueEditorEventArgs e)
		{
			// The column list is re-wrapped here because the filter control can replace its
			// columns after the page has loaded.
			RemoveUnwantedOperators();
			if (!_clauses.Contains(e.CurrentNode))
				_clauses.Add(e.CurrentNode);
		}


		/// <summary>
		/// Clears the filter.
		/// </summary>
		public void ClearFilter()
		{
			// Clears the filter control and the grid filter together, so the grid is not left
			// filtered by a clause that is no longer shown.
			MainFilter.FilterCriteria = null;
			TableDataGrid.FilterString = null;
			_clauses.Clear();
		}

		/// <summary>
		/// Sets the grid filter.
		/// </summary>
		/// <param name="filter">The filter.</param>
		public void SetGridFilterString(string filter)
		{
			TableDataGrid.FilterString = filter;
		}

		/// <summary>
		/// Ends the filter edit mode.
		/// </summary>
		public void EndFilterEditMode()
		{
			// Commits any value editor still open on a known clause before applying, so a value
			// typed but not yet committed is included.
			_clauses.ForEach(node =>
			                 LayoutHelper.ForEachElement((FrameworkElement)node.VisualNode, EndEditNode));

			MainFilter.ApplyFilter();
		}

		/// <summary>
		/// Removes the unwanted operators.
		/// </summary>
		public void RemoveUnwantedOperators()
		{
			// Rebuilds when nothing has been wrapped yet, or when the control's columns are no
			// longer the wrapped type.
			bool rebuildColumnList = _filterColumns.Count == 0;

			// Any exception while inspecting the columns is ignored, and the decision made so far
			// is kept.
			try
			{
				if ((MainFilter == null) || (MainFilter.FilterColumns == null) || (!MainFilter.FilterColumns.Any()))
					return;

				if (!rebuildColumnList)
					rebuildColumnList = !(MainFilter.FilterColumns.FirstOrDefault() is DxFilterColumnWithOperatorFilter);
			}
			catch
			{
			}
			if (!rebuildColumnList)
				return;

			_filterColumns.Clear();
			// Wraps every current column, then hands the wrapped list back to the control;
			// afterwards the first column is of the wrapped type, so later calls return early.
			foreach (var column in MainFilter.FilterColumns)
				_filterColumns.Add(new DxFilterColumnWithOperatorFilter(column));

			MainFilter.FilterColumns = _filterColumns;
		}

		/// <summary>
		/// Ends the edit node.
		/// </summary>
		/// <param name="element">The element.</param>
		private void EndEditNode(FrameworkElement element)
		{
			// Walks up from the visual element to find the in-place editor that contains it;
			// elements that are not inside one are skipped.
			var editor = LayoutHelper.FindParentObject<InplaceFilterEditor>(element);
			if (editor != null)
			{
				if (editor.IsEditorVisible)
					editor.CommitEditor(true);
			}
		}
	}
}
