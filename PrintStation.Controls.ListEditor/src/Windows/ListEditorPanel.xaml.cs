/*
 * A WPF user control that edits an ordered list of items; each item wraps a dynamic panel built by
 * PanelFactory, and selecting an item in the list view shows its panel in a placeholder. Toolbar
 * buttons and drag-and-drop change the shared _collection and then reselect an index; those edits
 * set HasChanged. The Can* getters work out which buttons are enabled from caller-set flags, the
 * selection, the item count and the selected panel's error state. UpdateButtons applies them when
 * the selection changes and when a child panel raises HasErrors. LoadSetting supplies the panel
 * type that later new items are created with, and GetSettings reads the panels' data back out.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.Generic;


using PrintStation.Library.Graphics;
using PrintStation.Controls.ListEditor.Data;
using PrintStation.Controls.ListEditor.Factory;
using PrintStation.Controls.ListEditor.DataLayer;
using PrintStation.Controls.ListEditor.Properties;

namespace PrintStation.Controls.ListEditor.Windows
{
  /// <summary>
  /// Interaction logic for ListEditorPanel.xaml
  /// </summary>
  public partial class ListEditorPanel : UserControl
  {
		#region Fields

    /// <summary>
    /// Caller-set permissions. Each matching Can* getter also checks selection, count and error
    /// state, so a true flag allows an action but does not by itself enable it.
    /// </summary>
    private bool _canCreateNew = true;
    private bool _canCopy = true;
    private bool _canPaste = true;
    private bool _canCut = true;
    private bool _canDelete = true;
    private bool _canMoveDown = true;
    private bool _canMoveUp = true;
    /// <summary>
    /// Cleared by ListViewLoadedInitialization, so only the first selection change scrolls to and
    /// focuses the selected item from there.
    /// </summary>
    private bool _initialLoad = true;

    private ListEditorPanelListCollection          _collection;
    /// <summary>
    /// Passed to every insert into the collection and checked by DisplayNameChanged. The
    /// constructor sets it to EnforceUniqueness, and AllowDuplicates can change it later.
    /// </summary>
    private ListEditorPanelListCollection.Distinction  _distinctionLevel;
    

    /// <summary>
    /// Drag arming state: the press position and flag are recorded only when the left button goes
    /// down over a list item. MouseMove compares the pointer against this point before starting a
    /// drag.
    /// </summary>
    private Point        _dragDropStartPoint;
    private bool         _leftMouseDownListView;
    /// <summary>
    /// Non-null only while a drag started by this control is in progress, so the drag-over handlers
    /// skip the insertion line otherwise.
    /// </summary>
    private DragAdorner    _dragAdorner;
    private AdornerLayer   _adornerLayer;
    /// <summary>
    /// Copy buffer filled by copy and cut. Paste clones it again, so one buffer can be pasted any
    /// number of times.
    /// </summary>
    private ListEditorPanelListItem _copyPasteItem;
    /// <summary>
    /// Panel type from the last LoadSetting call, handed to PanelFactory for every item created
    /// afterwards.
    /// </summary>
    private Type                    _typeOfPanelToLoad;
    #endregion Fields

    #region Dependency Properties

    /// <summary>
    /// Static, so these commands and their gestures are shared by every instance of the control.
    /// </summary>
    public static RoutedCommand ApplicationCommandMoveUp = new RoutedCommand();
    public static RoutedCommand ApplicationCommandMoveDown = new RoutedCommand();
    public static RoutedCommand ApplicationCommandDoNothing = new RoutedCommand();

    /// <summary>
    /// Refreshed from _collection.ControlName after items are created or loaded.
    /// </summary>
    public static readonly DependencyProperty ControlNameProperty =
      DependencyProperty.Register("ControlName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(""));
    public string ControlName
    {
      get { return (string)GetValue(ControlNameProperty); }
      set { SetValue(ControlNameProperty, value); }
    }

    /// <summary>
    /// Button tooltip and label texts default to localized resource strings and can be overridden
    /// per instance.
    /// </summary>
    public static readonly DependencyProperty NewButtonToolTipProperty =
      DependencyProperty.Register("NewButtonToolTip", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.ToolTip_NewDynamicItem));
    public string NewButtonToolTip
    {
      get { return (string)GetValue(NewButtonToolTipProperty); }
      set { SetValue(NewButtonToolTipProperty, value); }
    }

    public static readonly DependencyProperty DeleteButtonToolTipProperty =
      DependencyProperty.Register("DeleteButtonToolTip", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.ToolTip_DeleteDynamicItem));
    public string DeleteButtonToolTip
    {
      get { return (string)GetValue(DeleteButtonToolTipProperty); }
      set { SetValue(DeleteButtonToolTipProperty, value); }
    }

    public static readonly DependencyProperty CutButtonToolTipProperty =
      DependencyProperty.Register("CutButtonToolTip", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.ToolTip_CutDynamicItem));
    public string CutButtonToolTip
    {
      get { return (string)GetValue(CutButtonToolTipProperty); }
      set { SetValue(CutButtonToolTipProperty, value); }
    }

    public static readonly DependencyProperty CopyButtonToolTipProperty =
      DependencyProperty.Register("CopyButtonToolTip", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.ToolTip_CopyDynamicItem));
    public string CopyButtonToolTip
    {
      get { return (string)GetValue(CopyButtonToolTipProperty); }
      set { SetValue(CopyButtonToolTipProperty, value); }
    }

    public static readonly DependencyProperty PasteButtonToolTipProperty =
      DependencyProperty.Register("PasteButtonToolTip", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.ToolTip_PasteDynamicItem));
    public string PasteButtonToolTip
    {
      get { return (string)GetValue(PasteButtonToolTipProperty); }
      set { SetValue(PasteButtonToolTipProperty, value); }
    }

    public static readonly DependencyProperty MoveUpButtonToolTipProperty =
      DependencyProperty.Register("MoveUpButtonToolTip", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.ToolTip_MoveUpDynamicItem));
    public string MoveUpButtonToolTip
    {
      get { return (string)GetValue(MoveUpButtonToolTipProperty); }
      set { SetValue(MoveUpButtonToolTipProperty, value); }
    }

    public static readonly DependencyProperty MoveDownButtonToolTipProperty =
      DependencyProperty.Register("MoveDownButtonToolTip", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.ToolTip_MoveDownDynamicItem));
    public string MoveDownButtonToolTip
    {
      get { return (string)GetValue(MoveDownButtonToolTipProperty); }
      set { SetValue(MoveDownButtonToolTipProperty, value); }
    }

    public static readonly DependencyProperty NewButtonDisplayNameProperty =
      DependencyProperty.Register("NewButtonDisplayName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.Control_NewDynamicItem));
    public string NewButtonDisplayName
    {
      get { return (string)GetValue(NewButtonDisplayNameProperty); }
      set { SetValue(NewButtonDisplayNameProperty, value); }
    }

    public static readonly DependencyProperty DeleteButtonDisplayNameProperty =
      DependencyProperty.Register("DeleteButtonDisplayName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.Control_DeleteDynamicItem));
    public string DeleteButtonDisplayName
    {
      get { return (string)GetValue(DeleteButtonDisplayNameProperty); }
      set { SetValue(DeleteButtonDisplayNameProperty, value); }
    }

    public static readonly DependencyProperty CutButtonDisplayNameProperty =
      DependencyProperty.Register("CutButtonDisplayName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.Control_CutDynamicItem));
    public string CutButtonDisplayName
    {
      get { return (string)GetValue(CutButtonDisplayNameProperty); }
      set { SetValue(CutButtonDisplayNameProperty, value); }
    }

    public static readonly DependencyProperty CopyButtonDisplayNameProperty =
      DependencyProperty.Register("CopyButtonDisplayName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.Control_CopyDynamicItem));
    public string CopyButtonDisplayName
    {
      get { return (string)GetValue(CopyButtonDisplayNameProperty); }
      set { SetValue(CopyButtonDisplayNameProperty, value); }
    }

    public static readonly DependencyProperty PasteButtonDisplayNameProperty =
      DependencyProperty.Register("PasteButtonDisplayName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.Control_PasteDynamicItem));
    public string PasteButtonDisplayName
    {
      get { return (string)GetValue(PasteButtonDisplayNameProperty); }
      set { SetValue(PasteButtonDisplayNameProperty, value); }
    }

    public static readonly DependencyProperty MoveUpButtonDisplayNameProperty =
      DependencyProperty.Register("MoveUpButtonDisplayName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.Control_MoveUpDynamicItem));
    public string MoveUpButtonDisplayName
    {
      get { return (string)GetValue(MoveUpButtonDisplayNameProperty); }
      set { SetValue(MoveUpButtonDisplayNameProperty, value); }
    }

    public static readonly DependencyProperty MoveDownButtonDisplayNameProperty =
      DependencyProperty.Register("MoveDownButtonDisplayName", typeof(string),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(Properties.Resources.Control_MoveDownDynamicItem));
    public string MoveDownButtonDisplayName
    {
      get { return (string)GetValue(MoveDownButtonDisplayNameProperty); }
      set { SetValue(MoveDownButtonDisplayNameProperty, value); }
    }

    public static readonly DependencyProperty ShowImageProperty = 
      DependencyProperty.Register("ShowImage", typeof(bool),
        typeof(ListEditorPanel), new FrameworkPropertyMetadata(false));
    public bool ShowImage
    {
      get { return (bool)GetValue(ShowImageProperty); }
      set { SetValue(ShowImageProperty, value); }
    }

    #endregion Dependency Properties

		#region Propoerties
    /// <summary>
    /// Returns the live collection the control edits, so changes made through it affect the
    /// displayed list directly.
    /// </summary>
    public ListEditorPanelListCollection ListCollection
    {
      get { return _collection; }
    }

    /// <summary>
    /// Write-only. It affects only later inserts and duplicate-name checks, not items already in
    /// the list.
    /// </summary>
    public bool AllowDuplicates
    {
      set
      {
        if (value)
        {
          _distinctionLevel = ListEditorPanelListCollection.Distinction.AllowDuplicates;
        }
        else
        {
          _distinctionLevel = ListEditorPanelListCollection.Distinction.EnforceUniqueness;
        }
      }
    }

    /// <summary>
    /// Looks only at the selected item's panel; errors on other items are ignored. It is false when
    /// nothing is selected or the index is outside the collection.
    /// </summary>
    public bool HasErrors
    {
      get
      {
        if (_listViewPanel.SelectedIndex > -1 && _listViewPanel.SelectedIndex < _collection.Count)
        {
          ListEditorPanelListItem item = _collection[_listViewPanel.SelectedIndex];
          if (item != null && item.Panel != null && item.Panel.HasErrors)
          {
            return true;// if the panel has errors return true, otherwise return false
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Validates the selected panel only; with no valid selection it does nothing.
    /// </summary>
    public void ValidatePanel()
    {
      if (_listViewPanel.SelectedIndex > -1 && _listViewPanel.SelectedIndex < _collection.Count)
      {
        ListEditorPanelListItem item = _collection[_listViewPanel.SelectedIndex];
        if (item != null && item.Panel != null)
        {
          item.Panel.Validate();
        }
      }
    }

    /// <summary>
    /// Set true by move, drag-drop, new, paste, cut and delete, and reset to false by LoadSetting.
    /// Copying and edits inside a panel leave it unchanged.
    /// </summary>
    public bool HasChanged
    {
      get;
      private set;
    }

    /// <summary>
    /// The setter enables the button immediately, while the getter also returns false while the
    /// selected panel has errors. UpdateButtons later writes the getter's result back to the
    /// button.
    /// </summary>
    public bool CanCreateNew 
    {
      get
      {
        if (!_canCreateNew || HasErrors) return false;
        return _canCreateNew;
      }
      
      set
      {
        _newButton.IsEnabled = value;
        _canCreateNew = value;
      } 
    }

    /// <summary>
    /// Copy needs a selected item and an error-free selected panel.
    /// </summary>
    public bool CanCopy
    {
      get
      {
        if (!_canCopy || HasErrors) return false;

        int index = _listViewPanel.SelectedIndex;

        if (index < 0) return false;
        return true;
      }
      set 
      {
        _copyButton.IsEnabled = value;
        _canCopy = value;
      }
    }

    /// <summary>
    /// Paste needs only a filled buffer, not a selection; with nothing selected,
    /// PasteOperationHelper inserts at index 0.
    /// </summary>
    public bool CanPaste
    {
      get 
      {
        if (!_canPaste || HasErrors) return false;
        if (_copyPasteItem == null) return false;

        return true;
      }
      set
      {
        _pasteButton.IsEnabled = value;
        _canPaste = value;
      }
    }

    /// <summary>
    /// Requires at least two items, so cutting can never empty the list.
    /// </summary>
    public bool CanCut
    {
      get
      {
        if (!_canCut || HasErrors) return false;
        int index = _listViewPanel.SelectedIndex;

        if (index < 0 || _collection.Count < 2) return false;

        return true;
      }
      
      set
      {
        _cutButton.IsEnabled = value;
        _canCut = value;
      }
    }

    /// <summary>
    /// Like cut, this keeps at least one item, but it ignores HasErrors, so an item whose panel has
    /// errors can still be deleted.
    /// </summary>
    public bool CanDelete
    {
      get
      {
        if (!_canDelete) return false;

        int index = _listViewPanel.SelectedIndex;

        if (index < 0 || _collection.Count < 2) return false;

        return true;
      }
      
      set
      {
        _deleteButton.IsEnabled = value;
        _canDelete = value;
      }
    }

    public bool CanMoveUp
    {
      get
      {
        if (!_canMoveUp || HasErrors) return false;
        int index = _listViewPanel.SelectedIndex;

        // An index below 1 covers both no selection (-1) and the first item (0).
        if (index < 1) return false;
          return true;
      }
      set 
      {
        _moveUpButton.IsEnabled = value;
        _canMoveUp = value;
      }
    }

    public bool CanMoveDown
    {
      get
      {
        if (!_canMoveDown || HasErrors) return false;
        int index = _listViewPanel.SelectedIndex;

        // For example, with 5 items moving down is refused at index 4, the last item, and at -1.
        if (index < 0 || index == _collection.Count - 1) return false;
        return true;
      }

      set
      {
        _moveDownButton.IsEnabled = value;
        _canMoveDown = value;
      }
    }
		#endregion

    public ListEditorPanel()
    {
      InitializeComponent();
      
      // Binding to the control itself lets the XAML bind to the dependency properties declared
      // here.
      DataContext = this;
      _collection = new ListEditorPanelListCollection();

      _distinctionLevel = ListEditorPanelListCollection.Distinction.EnforceUniqueness;

      // Shift+Up and Shift+Down trigger the move commands; each construction adds these gestures
      // to the shared static commands.
      ApplicationCommandMoveUp.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Shift));
      ApplicationCommandMoveDown.InputGestures.Add(new KeyGesture(Key.Down, ModifierKeys.Shift));

      // combat keyboard focus
      ApplicationCommandDoNothing.InputGestures.Add(new KeyGesture(Key.Down, ModifierKeys.Control));
      ApplicationCommandDoNothing.InputGestures.Add(new KeyGesture(Key.Up, ModifierKeys.Control));
      
      // The context menu is shown outside the control's visual tree, so giving it the control's
      // name scope lets element names resolve from inside the menu.
      NameScope.SetNameScope(_listViewContextMenu, NameScope.GetNameScope(this));
    }

    #region List View Element Dragging Code. The XAML wired this code behind
    /// <summary>
    /// A drag is armed only when the press lands inside a ListViewItem, so presses on empty list
    /// space never start one.
    /// </summary>
    private void ListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      ListViewItem item = GetUnderliningDependencyObject<ListViewItem>(e.OriginalSource as DependencyObject);
      if (item != null)
      {
        _dragDropStartPoint = e.GetPosition(_listViewPanel);
        _leftMouseDownListView = true;
      }
    }

    /// <summary>
    /// Starts a drag once the pointer has moved past the system drag thresholds since the press
    /// while the button is still held.
    /// </summary>
    private void ListView_MouseMove(object sender, MouseEventArgs e)
    {
      // Get the current mouse position
      Point mousePos = e.GetPosition(_listViewPanel);
      Vector diff = _dragDropStartPoint - mousePos;

      if (_leftMouseDownListView)
      {
        // The mouse has moved a bit - start dragging the listbox item
        if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
        {
          // Get the listbox item being dragged
          ListViewItem item = GetUnderliningDependencyObject<ListViewItem>(e.OriginalSource as DependencyObject);
          if (item != null)
          {
            Size size = new Size(item.RenderSize.Width, 2);
            _dragAdorner = new DragAdorner(_listViewPanel, size, new SolidColorBrush(Colors.Black));

            _adornerLayer = AdornerLayer.GetAdornerLayer(_listViewPanel);
            _adornerLayer.Add(_dragAdorner);

            // DoDragDrop blocks until the drop finishes, so the cleanup below runs whether the
            // drop landed inside the list or elsewhere.
            DragDrop.DoDragDrop(_listViewPanel, item, DragDropEffects.Move | DragDropEffects.Scroll);

            // if the mouse is released outside the list this is called
            _leftMouseDownListView = false;
            if (_adornerLayer != null && _dragAdorner != null)
            {
              _adornerLayer.Remove(_dragAdorner);
              _dragAdorner = null;
            }
          }
        }
      }
    }

    /// <summary>
    /// Shows the insertion line at the pointer's current item when a drag enters the list.
    /// </summary>
    private void ListView_DragEnter(object sender, DragEventArgs e)
    {
      e.Effects = DragDropEffects.Move | DragDropEffects.Scroll;
      if (_dragAdorner != null)
      {
        UpdateDragAdornerLocation(e);
        _dragAdorner.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// Hides the line but keeps the adorner, so re-entering the list shows it again.
    /// </summary>
    private void ListView_DragLeave(object sender, DragEventArgs e)
    {
      e.Effects = DragDropEffects.None;
      if (_dragAdorner != null)
      {
        _dragAdorner.Visibility = Visibility.Collapsed;
      }
    }

    /// <summary>
    /// Computes the target index for a drop. The source is taken from the current selection, not
    /// from the drag data, so it relies on the press having selected the dragged item.
    /// </summary>
    private void ListView_Drop(object sender, DragEventArgs e)
    {
      ListView listView = sender as ListView;
      e.Effects = DragDropEffects.None;

      if (listView == null) return;
      ListViewItem item = GetUnderliningDependencyObject<ListViewItem>(e.OriginalSource as DependencyObject);

      int indexOldFieldName = _listViewPanel.SelectedIndex;
      int indexNewFieldName = 0;

      if (item != null)
      {
        Point currentPostion = e.GetPosition(_listViewPanel);

        Point itemPosition = item.TranslatePoint(new Point(0, 0), _listViewPanel);

        // This is the item's vertical midpoint, since (y + h + y) / 2 equals y + h / 2. For
        // example, an item at top 40 with height 20 gives 50.
        double displacement = (itemPosition.Y + item.RenderSize.Height + itemPosition.Y) / 2;

        int currentIndexFieldName = _collection.IndexOf((ListEditorPanelListItem)item.Content);

        // Upper half means the item goes before the target. When the source is above the target,
        // one is subtracted for the slot the source vacates. For example, source 1, target 4,
        // upper half gives 3.
        if (currentPostion.Y < displacement)
        {
          if (indexOldFieldName < currentIndexFieldName)
          {
            indexNewFieldName = currentIndexFieldName - 1;
          }
          else
          {
            indexNewFieldName = currentIndexFieldName;
          }
        }
        else
        {
          // Lower half means the item goes after the target. One is added only when the source is
          // below the target; for example, source 5, target 2, lower half gives 3.
          if (indexOldFieldName > currentIndexFieldName)
          {
            indexNewFieldName = currentIndexFieldName + 1;
          }
          else
          {
            indexNewFieldName = currentIndexFieldName;
          }
        }
      }
      else
      {
        // A drop that is not over any item moves the selection to the last position.
        indexNewFieldName = _collection.Count - 1;
      }

      // do this here instead of in the adorner, now dont have to create new object class(es)
      _collection.Move(indexOldFieldName, indexNewFieldName);
      HasChanged = true;
      // Reselects the moved item at its new index and scrolls it into view.
      RefreshDataContext(indexNewFieldName);
    }

    private void ListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Releasing the button disarms the drag, so later mouse moves do not start one.
      _leftMouseDownListView = false;
    }

    /// <summary>
    /// Auto-scrolls during a drag when the pointer nears the list's top or bottom edge. The edge
    /// zone is half the height of the item under the pointer, or 10 with no item. Each DragOver
    /// event scrolls by 2.
    /// </summary>
    private void ListView_PreviewDragOver(object sender, DragEventArgs e)
    {
      UpdateDragAdornerLocation(e);

      ListView listView = sender as ListView;

      if (listView == null) return;
      ScrollViewer scrollViewer = GetUnderliningDependencyObject<ScrollViewer>(e.OriginalSource as DependencyObject);

      if (scrollViewer == null) return;

      ListViewItem item = GetUnderliningDependencyObject<ListViewItem>(e.OriginalSource as DependencyObject);

      double delta = 2.0;

      double down = item != null ? (item.RenderSize.Height / delta) : 10;// the height is not always captured

      Point currentPostion = e.GetPosition(listView);

      // For example, with 24-high items the zone is 12, so a pointer at y 8 scrolls up by 2 per
      // event.
      if (currentPostion.Y < down)
      {
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - delta);
      }
      else if (currentPostion.Y > listView.ActualHeight - down)
      {
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + delta);
      }
    }

    #region Helper Methods

    /// <summary>
    /// Walks visual parents from the hit element upward and returns the first element of type T,
    /// counting the start element itself. It returns null when the root is reached without a match.
    /// </summary>
    private T GetUnderliningDependencyObject<T>(DependencyObject current) where T : DependencyObject
    {
      do
      {
        if (current != null && current is T)
        {
          return (T)current;
        }
        current = VisualTreeHelper.GetParent(current);

      } while (current != null);

      return null;
    }

    /// <summary>
    /// Places the insertion line at the top edge of the item under the pointer when the pointer is
    /// in its upper half, and at its bottom edge otherwise, matching the index choice in
    /// ListView_Drop.
    /// </summary>
    private void UpdateDragAdornerLocation(DragEventArgs e)
    {
      if (_dragAdorner != null && e != null)
      {
        ListViewItem item = this.GetUnderliningDependencyObject<ListViewItem>(e.OriginalSource as DependencyObject);

        if (item != null)
        {
          Point currentPostion = e.GetPosition(_listViewPanel);
          Point itemPosition = item.TranslatePoint(new Point(0, 0), _listViewPanel);

          //Displacement is how much down the adorner needs to be based on the mouse position
          double displacement = (itemPosition.Y + item.RenderSize.Height + itemPosition.Y) / 2;
          double displacement2 = 0;

          // For example, an item at top 40 with height 20 and the pointer at y 55 is past the
          // midpoint 50, so the line goes to y 60.
          if (currentPostion.Y > displacement)
          {
            displacement2 = item.RenderSize.Height;
          }

          _dragAdorner.SetOffsets(itemPosition.X, itemPosition.Y + displacement2);
        }
      }
    }
    #endregion Helper Methods

    #endregion Listview Drag and drop code

    #region Public Functions
    /// <summary>
    /// Null data or a null panel collection leaves the control untouched. Otherwise the list is
    /// rebuilt from the data and the stored panel type.
    /// </summary>
    public void LoadSetting(ListEditorPanelData dataToLoad)
    {
      if (dataToLoad != null && dataToLoad.PanelCollection != null)
      {
        _typeOfPanelToLoad = dataToLoad.TypeOfPanelToLoad;
        _collection.Clear();

        // Each new item is inserted after the current selection and then selected, so successive
        // items follow one another in load order.
        foreach (IPanelData data in dataToLoad.PanelCollection)
        {
          CreateNewPanelItem(data);
        }

        // The saved selection is restored only when at least one item exists and the saved index
        // is not negative.
        if (_collection.Count > 0 && dataToLoad.LastSelectedIndex > -1)
        {
          _listViewPanel.SelectedIndex = dataToLoad.LastSelectedIndex;
          ControlName = _collection.ControlName;
        }

        // Building the list counts as loading, not editing, so the change flag is cleared
        // afterwards.
        HasChanged = false;
      }
    }

    /// <summary>
    /// Returns a new data object holding each item's panel data in list order plus the current
    /// selection index.
    /// </summary>
    public ListEditorPanelData GetSettings()
    {
      ListEditorPanelData data = new ListEditorPanelData();

      foreach (ListEditorPanelListItem item in _collection)
      {
        data.PanelCollection.Add(item.Panel.GetPanelData());
      }

      data.LastSelectedIndex = _listViewPanel.SelectedIndex;
      return data;
    }

    /// <summary>
    /// Unlike HasErrors, this covers every item, not just the selected one.
    /// </summary>
    public void ClearErrors()
    {
      foreach (ListEditorPanelListItem item in _collection)
      {
        if (item.Panel.HasErrors)
        {
          item.Panel.ClearErrors();
        }
      }
    }
    #endregion
    
    #region Private Functions

    #region Button Operations

    /// <summary>
    /// Stores a clone rather than the item itself and returns the index unchanged, so Cut can pass
    /// the result straight to DeleteAt.
    /// </summary>
    private int CopyOperationHelper(int index)
    {
      if (index > -1 && CanCopy)
      {
        _copyPasteItem = _collection[index].Clone();

        // no copy then no paste
        if (_copyPasteItem != null)
        {
          // Enabled here directly because UpdateButtons runs only on selection and error changes,
          // not after a copy.
          _pasteButton.IsEnabled = true;
        }
      }

      return index;
    }

    /// <summary>
    /// Each paste clones the buffer again, so every paste inserts a distinct item. The new item
    /// goes after the given index, or at 0 when nothing is selected, and is then selected. It
    /// returns the resulting selection, or the input unchanged when pasting is not allowed.
    /// </summary>
    private int PasteOperationHelper(int index)
    {
      if (CanPaste)
      {
        ListEditorPanelListItem item = _copyPasteItem.Clone();

        item.Panel.GetPanelData().PrepareForPasteOperation();

        if (index > -1)
        {
          // can always paste to the lowest level
          _listViewPanel.SelectedIndex = _collection.InsertItemAfter(index, item, _distinctionLevel);
        }
        else
        {
          _listViewPanel.SelectedIndex = _collection.InsertItemAt(0, item, _distinctionLevel);
        }
        SetFocusToCurrentListViewItem();

        index = _listViewPanel.SelectedIndex;
      }

      return index;
    }

    /// <summary>
    /// Setting the list view's DataContext to null and back forces its bindings to re-evaluate, so
    /// the reordered collection is shown. The given index is then selected and brought into focus.
    /// </summary>
    private void RefreshDataContext(int index)
    {
      object dataContext = _listViewPanel.DataContext;
      _listViewPanel.DataContext = null;
      _listViewPanel.DataContext = dataContext;
      _listViewPanel.SelectedIndex = index;

      SetFocusToCurrentListViewItem();
    }

    #endregion

    #region List Editor Panel Localized Functions

    /// <summary>
    /// Builds a panel from the data (null for a blank one) and the stored type. It subscribes to
    /// the panel's PropertyChanged so that error and name changes reach this control.
    /// </summary>
    private int CreateNewPanelItem(IPanelData data)
    {
      IDynamicPanel panel = PanelFactory.CreatePanel(data, _typeOfPanelToLoad);
      panel.PropertyChanged += new PropertyChangedEventHandler(ChildPanel_PropertyChanged);

      ListEditorPanelListItem editorPanelItem = new ListEditorPanelListItem();

      editorPanelItem.Image = panel.Image;
      // The panel's default name seed is used unless the data supplies a non-empty name.
      editorPanelItem.NameToDisplay = panel.DefaultNameSeed;
      editorPanelItem.Panel = panel;

      if (data != null && !string.IsNullOrEmpty(data.NameToDisplay))
      {
        editorPanelItem.NameToDisplay = data.NameToDisplay;
      }

      // Inserted after the current selection using the current distinction level; the index the
      // collection reports becomes the new selection and the return value.
      int index = _collection.InsertItemAfter(_listViewPanel.SelectedIndex, editorPanelItem, _distinctionLevel);
      _listViewPanel.SelectedIndex = index;

      ControlName = _collection.ControlName;

      return index;
    }

    /// <summary>
    /// Copies the name from the selected item's panel whatever panel raised the change. Under
    /// EnforceUniqueness it also flags that panel when the collection reports the name as not
    /// unique.
    /// </summary>
    private void DisplayNameChanged()
    {
      if (_listViewPanel.SelectedIndex > -1)
      {
        ListEditorPanelListItem item = _collection[_listViewPanel.SelectedIndex];
        item.NameToDisplay = item.Panel.NameToDisplay;

        if (_distinctionLevel == ListEditorPanelListCollection.Distinction.EnforceUniqueness)
        {
          item.Panel.HasDuplicateName = !_collection.IsUniqueName(item.NameToDisplay, 1);
        }
      }
    }

    /// <summary>
    /// With no selection the placeholder keeps showing whatever panel it showed last.
    /// </summary>
    private void ShowSelectedPanel()
    {
      int index = _listViewPanel.SelectedIndex;
      if (index > -1)
      {
        _panelPlaceHolder.Content = _collection[index].Panel;
      }
    }

    private void FocusSelectedItem()
    {
      if (_listViewPanel.SelectedIndex >= 0)
      {
        // ContainerFromIndex returns null when no container has been generated for that index yet;
        // in that case nothing is focused.
        ListViewItem item = _listViewPanel.ItemContainerGenerator.ContainerFromIndex(_listViewPanel.SelectedIndex) as ListViewItem;
        if (item != null)
        {
          item.Focus();
        }
      }
    }

    /// <summary>
    /// Recomputes every button from the Can* getters without touching the caller-set flags.
    /// </summary>
    private void UpdateButtons()
    {
      _newButton.IsEnabled = CanCreateNew;

      _moveUpButton.IsEnabled = CanMoveUp;
      _moveDownButton.IsEnabled = CanMoveDown;

      _deleteButton.IsEnabled = CanDelete;

      _copyButton.IsEnabled = CanCopy;
      _cutButton.IsEnabled = CanCut;
      _pasteButton.IsEnabled = CanPaste;
    }

    private void ListViewLoadedInitialization() 
    {
      if(_initialLoad)
      {
        SetFocusToCurrentListViewItem();
        _initialLoad = false;
      }
    }

    private void SetFocusToCurrentListViewItem()
    {
      // Scrolling first makes the item's container more likely to exist when FocusSelectedItem
      // looks it up.
      if (_listViewPanel.SelectedIndex > -1 && _listViewPanel.Items.Count > 0)
      {
        _listViewPanel.ScrollIntoView(_listViewPanel.Items[_listViewPanel.SelectedIndex]);
        // when creating a new item, this method focusses it
        FocusSelectedItem();
      }
    }
    #endregion

    #endregion Private Functions

    #region Event Handlers

    /// <summary>
    /// Only error-state and name changes from child panels are handled; other property names are
    /// ignored.
    /// </summary>
    private void ChildPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "HasErrors":
        {
          UpdateButtons();
          break;
        }
        
        case "NameToDisplay":
        {
          DisplayNameChanged();
          break;
        }
      }
    }

    private void MoveUp_Button_Click(object sender, RoutedEventArgs e)
    {
      if (CanMoveUp)
      {
        int index = _listViewPanel.SelectedIndex;

        // Swap returns the index the item ends up at, which then becomes the new selection.
        index = _collection.Swap(index, index - 1);
        HasChanged = true;
        RefreshDataContext(index);
      }
    }

    private void MoveDown_Button_Click(object sender, RoutedEventArgs e)
    {
      if (CanMoveDown)
      {
        int index = _listViewPanel.SelectedIndex;

        index = _collection.Swap(index, index + 1);
        HasChanged = true;
        RefreshDataContext(index);
      }
    }

    /// <summary>
    /// Relies on PasteOperationHelper to check CanPaste.
    /// </summary>
    private void Paste_Button_Click(object sender, RoutedEventArgs e)
    {
      PasteOperationHelper(_listViewPanel.SelectedIndex);
      HasChanged = true;
      FocusSelectedItem();
    }

    private void Delete_Button_Click(object sender, RoutedEventArgs e)
    {
      if (CanDelete)
      {
        // DeleteAt returns the index to select after the removal.
        _listViewPanel.SelectedIndex = _collection.DeleteAt(_listViewPanel.SelectedIndex);
        HasChanged = true;

        FocusSelectedItem();
      }
    }

    private void New_Button_Click(object sender, RoutedEventArgs e)
    {
      if (CanCreateNew)
      {
        _listViewPanel.SelectedIndex = CreateNewPanelItem(null);
        HasChanged = true;
      }
    }

    private void Copy_Button_Click(object sender, RoutedEventArgs e)
    {
      // Copying leaves the list unchanged, so HasChanged is not set.
      CopyOperationHelper(_listViewPanel.SelectedIndex);
      FocusSelectedItem();
    }

    private void Cut_Button_Click(object sender, RoutedEventArgs e)
    {
      if (CanCut)
      {
        // The selected item is copied into the buffer first, then deleted at the same index.
        _listViewPanel.SelectedIndex = _collection.DeleteAt(CopyOperationHelper(_listViewPanel.SelectedIndex));
        HasChanged = true;
        FocusSelectedItem();
      }
    }

    /// <summary>
    /// Shows the panel first, then refreshes the buttons, which depend on that panel's error state,
    /// then runs the one-time initial focus.
    /// </summary>
    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      ShowSelectedPanel();
      UpdateButtons();
      ListViewLoadedInitialization();
    }

    /// <summary>
    /// While the selected panel has errors, keyboard focus is kept out of the list, and any armed
    /// drag is cancelled.
    /// </summary>
    private void ListView_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      if (HasErrors)
      {
        e.Handled = true;
        _leftMouseDownListView = false;
      }
    }

    #endregion Event Handlers
  }
}
