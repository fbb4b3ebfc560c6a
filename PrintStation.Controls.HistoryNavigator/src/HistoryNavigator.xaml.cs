/*
 * Keeps a browser-style history of IHistoryItem entries as a back stack, a current item and a
 * forward stack, and drives Back, Forward and Home buttons from them. AddHistoryItem pushes the
 * current item onto the back stack and clears forward history. The click handlers, also reachable
 * through ClickBack, ClickForward and ClickHome, move items between the stacks only after the
 * items involved and any Navigating handler agree. After each change UpdateButtons recomputes the
 * enabled flags, which raise PropertyChanged for binding. Setting CurrentNavigationItem records
 * the previous value as LastViewedNavigationItem, which the after-move events report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using PrintStation.Controls.HistoryNavigator.Helpers;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace PrintStation.Controls.HistoryNavigator
{
    /// <summary>
    /// Interaction logic for HistoryNavigator.xaml
    /// </summary>
    public partial class HistoryNavigator : INotifyPropertyChanged
    {
        /// <summary>
        /// The top is the entry Back goes to, and a null entry is treated as home. The stacks are
        /// exposed as mutable objects; pushing onto them directly does not refresh button states
        /// until the next UpdateButtons call.
        /// </summary>
        private Stack<IHistoryItem> _backHistoryStack = new Stack<IHistoryItem>();
        public Stack<IHistoryItem> BackHistoryStack { get { return _backHistoryStack; } }
        private readonly Stack<IHistoryItem> _forwardHistoryStack = new Stack<IHistoryItem>();
        public Stack<IHistoryItem> ForwardHistoryStack { get { return _forwardHistoryStack; } }

        private IHistoryItem _currentNavigationItem;
        public IHistoryItem CurrentNavigationItem
        {
            get
            {
                return _currentNavigationItem;
            }
            // Each assignment, including null from ClearHistory, shifts the old value into
            // LastViewedNavigationItem; no event or button update happens here.
            private set
            {
                // keep track of last item
                LastViewedNavigationItem = _currentNavigationItem;
                _currentNavigationItem = value;
            }
        }

        public IHistoryItem LastViewedNavigationItem { get; private set; }

        private IHistoryItem _homeHistoryItem = new HomeHistoryItem();
        /// <summary>
        /// Used for Home, for null stack entries and for UpdateButtons' home check; replacing it
        /// does not refresh the buttons by itself.
        /// </summary>
        public IHistoryItem HomeHistoryItemTemplate { get { return _homeHistoryItem; } set { _homeHistoryItem = value; } }

        /// <summary>
        /// The visibility flags are only stored and announced; nothing in this class reads them.
        /// </summary>
        private bool _isBackButtonVisible = true;
        public bool IsBackButtonVisible
        {
            get { return _isBackButtonVisible; }
            set
            {
                _isBackButtonVisible = value;
                OnPropertyChanged("IsBackButtonVisible");
            }
        }
        private bool _isHomeButtonVisible = true;
        public bool IsHomeButtonVisible
        {
            get { return _isHomeButtonVisible; }
            set
            {
                _isHomeButtonVisible = value;
                OnPropertyChanged("IsHomeButtonVisible");
            }
        }
        private bool _isForwardButtonVisible = true;
        public bool IsForwardButtonVisible
        {
            get { return _isForwardButtonVisible; }
            set
            {
                _isForwardButtonVisible = value;
                OnPropertyChanged("IsForwardButtonVisible");
            }
        }
        /// <summary>
        /// The enabled flags are set by UpdateButtons from the stacks and current item; they start
        /// true, but the constructor recomputes them at once.
        /// </summary>
        private bool _isBackButtonEnabled = true;
        public bool IsBackButtonEnabled
        {
            get { return _isBackButtonEnabled; }
            set
            {
                _isBackButtonEnabled = value;
                OnPropertyChanged("IsBackButtonEnabled");
            }
        }
        private bool _isForwardButtonEnabled = true;
        public bool IsForwardButtonEnabled
        {
            get { return _isForwardButtonEnabled; }
            set
            {
                _isForwardButtonEnabled = value;
                OnPropertyChanged("IsForwardButtonEnabled");
            }
        }
        private bool _isHomeButtonEnabled = true;
        public bool IsHomeButtonEnabled
        {
            get { return _isHomeButtonEnabled; }
            set
            {
                _isHomeButtonEnabled = value;
                OnPropertyChanged("IsHomeButtonEnabled");
            }
        }

        /// <summary>
        /// The clicked events are raised only after a completed move, carrying the new current item
        /// and the one left.
        /// </summary>
        public event EventHandler<HistoryEventArgs> BackButtonClicked;
        public event EventHandler<HistoryEventArgs> ForwardButtonClicked;
        public event EventHandler<HistoryEventArgs> HomeButtonClicked;
        /// <summary>
        /// Raised before any move with the proposed destination; setting Cancel leaves the stacks
        /// and current item as they were.
        /// </summary>
        public event EventHandler<HistoryCancelEventArgs> Navigating;
        public event PropertyChangedEventHandler PropertyChanged;

        public HistoryNavigator()
        {
            InitializeComponent();
            // Both stacks are empty and there is no current item, so Back, Forward and Home all
            // start disabled.
            UpdateButtons();
        }


        #region Handlers

        /// <summary>
        /// Order: the destination's AllowToNavigateToHere, then dropping entries that fail Validate,
        /// then the current item's AllowNavigationFromHere and Navigating. The stacks and current
        /// item change only if none of these refuses.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (_backHistoryStack.Count == 0)
                return;
            // Captured before any state change, so the destination check and Navigating both see
            // the item being left.
            var origin = CurrentNavigationItem;
            // Asks the stack top (home for a null entry), with the current item as origin. False
            // leaves everything unchanged.
            if (!(_backHistoryStack.Peek() ?? _homeHistoryItem).AllowToNavigateToHere(origin))
                return;

            // Peeked again without the home fallback so a null entry can be detected and replaced.
            IHistoryItem nextItem = _backHistoryStack.Peek();

            // bind to homeHistoryitem
            if (nextItem == null)
            {
                // Replaces the null entry in place, so the final Pop returns the home item.
                _backHistoryStack.Pop();
                _backHistoryStack.Push(_homeHistoryItem);
                nextItem = _homeHistoryItem;
            }
            // find first item, which can be validated
            else
            {
                // Invalid entries are discarded for good, even if navigation is later refused.
                // Example: back stack top-down [A, B, C] with A and B failing Validate pops A and
                // B and leaves C as next item; if all fail, the stack ends empty.
                // AllowToNavigateToHere was asked of the original top, not of the entry finally
                // chosen.
                while (nextItem != null && !nextItem.Validate())
                {
                    _backHistoryStack.Pop();
                    nextItem = _backHistoryStack.Count != 0 ? _backHistoryStack.Peek() : null;
                }
            }

            // Every entry failed validation and the stack shrank, so the buttons are refreshed
            // before giving up.
            if (nextItem == null)
            {
                UpdateButtons();
                return;
            }

            // The current item may refuse to be left for this destination; a refusal keeps the
            // pruned stack.
            if (CurrentNavigationItem.AllowNavigationFromHere(nextItem))
            {
                var eventHandler = Navigating;
                var eventArgs = new HistoryCancelEventArgs() { CurrentNavigationItem = nextItem, LastViewedNavigationItem = origin, Cancel=false };
                if (eventHandler != null)
                    eventHandler(this, eventArgs);

                if (!eventArgs.Cancel)
                {
                    // The item left goes onto the forward stack so Forward can return to it; Pop
                    // takes nextItem, which is still the top, and the setter records the old
                    // current as LastViewed.
                    _forwardHistoryStack.Push(CurrentNavigationItem);
                    CurrentNavigationItem = _backHistoryStack.Pop();
                    UpdateButtons();
                    // Fired after UpdateButtons, so handlers see the refreshed button states.
                    SetEvent(BackButtonClicked);
                }
            }

        }
        /// <summary>
        /// With no current item there is nothing to leave, and nothing happens. Unlike Back, this
        /// discards forward history.
        /// </summary>
        private void Home_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentNavigationItem == null)
                return;
            // Home is not asked AllowToNavigateToHere or Validate. Calling ClickHome while already
            // at home still runs and pushes the home item onto the back stack, though
            // UpdateButtons disables the Home button in that state.
            if (CurrentNavigationItem.AllowNavigationFromHere(_homeHistoryItem))
            {
                var eventHandler = Navigating;
                var eventArgs = new HistoryCancelEventArgs() { CurrentNavigationItem = _homeHistoryItem, LastViewedNavigationItem = CurrentNavigationItem, Cancel = false };
                if (eventHandler != null)
                    eventHandler(this, eventArgs);

                if (!eventArgs.Cancel)
                {
                    _backHistoryStack.Push(CurrentNavigationItem);
                    // A new branch starts here: anything ahead is dropped, as in AddHistoryItem.
                    _forwardHistoryStack.Clear();
                    CurrentNavigationItem = _homeHistoryItem;
                    UpdateButtons();

                    SetEvent(HomeButtonClicked);
                }
            }
        }
        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors Back_Click with the stacks swapped: the same check order and the same
            // pruning of entries that fail Validate.
            if (_forwardHistoryStack.Count == 0)
                return;

            var origin = CurrentNavigationItem;
            if (!(_forwardHistoryStack.Peek() ?? _homeHistoryItem).AllowToNavigateToHere(origin))
                return;

            IHistoryItem nextItem = _forwardHistoryStack.Peek();
            // bind to homeHistoryitem
            if (nextItem == null)
            {
                _forwardHistoryStack.Pop();
                _forwardHistoryStack.Push(_homeHistoryItem);
                nextItem = _homeHistoryItem;
            }
            // find first item, which can be validated
            else
            {
                while (nextItem != null && !nextItem.Validate())
                {
                    _forwardHistoryStack.Pop();
                    nextItem = _forwardHistoryStack.Count != 0 ? _forwardHistoryStack.Peek() : null;
                }
            }

            if (nextItem == null)
            {
                UpdateButtons();
                return;
            }

            if (CurrentNavigationItem.AllowNavigationFromHere(nextItem))
            {
                var eventHandler = Navigating;
                var eventArgs = new HistoryCancelEventArgs() { CurrentNavigationItem = nextItem, LastViewedNavigationItem = origin, Cancel = false };
                if (eventHandler != null)
                    eventHandler(this, eventArgs);

                if (!eventArgs.Cancel)
                {
                    // The item left goes onto the back stack so Back can return to it.
                    _backHistoryStack.Push(CurrentNavigationItem);
                    CurrentNavigationItem = _forwardHistoryStack.Pop();
                    UpdateButtons();

                    SetEvent(ForwardButtonClicked);
                }
            }
        }

        #endregion

        #region functions
        public void AddHistoryItem(IHistoryItem item)
        {
            // Re-adding an item that the current one's AreEqual accepts changes nothing, so
            // forward history survives.
            if (CurrentNavigationItem != null && CurrentNavigationItem.AreEqual(item))
                return;

            // The first item ever added leaves the back stack empty, so Back stays disabled.
            if (CurrentNavigationItem != null)
                _backHistoryStack.Push(CurrentNavigationItem);
            // Example: back [A], current B, forward [C]; adding D gives back [B, A], current D,
            // forward empty.
            _forwardHistoryStack.Clear();
            CurrentNavigationItem = item;
            UpdateButtons();
        }
        public void ClearHistory()
        {
            _backHistoryStack.Clear();
            _forwardHistoryStack.Clear();
            // The old current still moves into LastViewedNavigationItem; no navigation events are
            // raised.
            CurrentNavigationItem = null;
            UpdateButtons();
        }
        /// <summary>
        /// These run the same checks and events as a button click; a disabled button does not block
        /// them.
        /// </summary>
        public void ClickBack()
        {
            Back_Click(this, new RoutedEventArgs());
        }
        public void ClickForward()
        {
            Forward_Click(this, new RoutedEventArgs());
        }
        public void ClickHome()
        {
            Home_Click(this, new RoutedEventArgs());
        }

        #endregion

        #region PrivateFuctions
        /// <summary>
        /// Reports the state after the move: LastViewed is the item that was current before, set by
        /// the CurrentNavigationItem setter.
        /// </summary>
        private void SetEvent(EventHandler<HistoryEventArgs> currentEvent)
        {
            var eventHandler = currentEvent;
            if (eventHandler != null)
                eventHandler(this, new HistoryEventArgs() { CurrentNavigationItem = CurrentNavigationItem, LastViewedNavigationItem = LastViewedNavigationItem });
        }
        private void OnPropertyChanged(string fieldName)
        {
            var eventHandler = PropertyChanged;
            if (eventHandler != null)
                eventHandler(this, new PropertyChangedEventArgs(fieldName));
        }
        /// <summary>
        /// Each setter raises PropertyChanged even when its value is unchanged.
        /// </summary>
        private void UpdateButtons()
        {
            IsBackButtonEnabled = _backHistoryStack.Count != 0;
            IsForwardButtonEnabled = _forwardHistoryStack.Count != 0;
            // Home is disabled with no current item or when the current item counts as home; the
            // home item's AreEqual decides, so a replaced template changes this test.
            IsHomeButtonEnabled = CurrentNavigationItem != null && !_homeHistoryItem.AreEqual(CurrentNavigationItem);
        }
        #endregion
    }
}
