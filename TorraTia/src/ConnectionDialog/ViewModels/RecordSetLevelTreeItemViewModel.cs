using System.ComponentModel;
using Caliburn.Micro;
using TorraTia.Components.ViewModels;
using TorraTia.Model;

namespace TorraTia.ConnectionDialog.ViewModels
{
	/// <summary>
	/// Describes a tree item of type RecordSetLevelTreeItem
	/// </summary>
	internal class RecordSetLevelTreeItemViewModel : TreeViewItemViewModel
	{
		private RecordSetLevelNodeType _nodeType;
		private RecordSetDescriptor _recordSet;

		/// <summary>
		/// Gets the type of the node.
		/// </summary>
		/// <value>The type of the node.</value>
		public RecordSetLevelNodeType NodeType
		{
			get { return _nodeType; }
			private set { SetProperty(ref _nodeType, value, () => NodeType); }
		}

		/// <summary>
		/// Gets or sets the record set.
		/// </summary>
		/// <value>The record set.</value>
		public RecordSetDescriptor RecordSet
		{
			get { return _recordSet; }
			set
			{
				// The node type is recalculated only when the reference changes; use UpdateState
				// when the error state changes on the same record set.
				if (SetProperty(ref _recordSet, value, () => RecordSet))
				{
					// A null record set marks the node that shows the joined results of several
					// record sets.
					if (value == null)
						NodeType = RecordSetLevelNodeType.MultiRecordSetJoinResults;
					else
					{
						if (IsConnectionBroken)
							NodeType = RecordSetLevelNodeType.BrokenRecordSet;
						else
							NodeType = RecordSetLevelNodeType.RecordSet;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the plain name.
		/// </summary>
		/// <value>The plain name.</value>
		public string PlainName { get; set; }

		private bool IsConnectionBroken
		{
			get
			{
				// Any error other than Ok counts as broken; a null record set is never broken.
				if (RecordSet == null || RecordSet.CurrentError == RecordSetError.Ok)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RecordSetLevelTreeItemViewModel"/> class.
		/// </summary>
		/// <param name="recordSet">The record set.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="parent">The parent.</param>
		/// <param name="lazyLoadChildren">if set to <c>true</c> [lazy load children].</param>
		public RecordSetLevelTreeItemViewModel(RecordSetDescriptor recordSet, string displayName, TreeViewItemViewModel parent, bool lazyLoadChildren = false)
			: base(displayName, parent, lazyLoadChildren)
		{
			// Set before subscribing, so the initial NodeType is computed from the record set's
			// current error.
			RecordSet = recordSet;
			UpdateState();
			CanCollapse = false;
			IsExpanded = true;
			if (RecordSet != null)
				RecordSet.PropertyChanged += RecordSet_PropertyChanged;
		}

		/// <summary>
		/// Handles the PropertyChanged event of the RecordSet control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void RecordSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps the tree label in step with a renamed record set.
			if (e.PropertyName == "Name")
				DisplayName = RecordSet.Name;
		}

		/// <summary>
		/// Updates the state.
		/// </summary>
		public void UpdateState()
		{
			// Same rule as the RecordSet setter, but always reapplied; call it after CurrentError
			// changes, which raises no event here.
			RecordSetLevelNodeType resultsType;
			if (_recordSet == null)
				resultsType = RecordSetLevelNodeType.MultiRecordSetJoinResults;
			else
			{
				if (IsConnectionBroken)
					resultsType = RecordSetLevelNodeType.BrokenRecordSet;
				else
					resultsType = RecordSetLevelNodeType.RecordSet;
			}
			NodeType = resultsType;
		}
	}
}
