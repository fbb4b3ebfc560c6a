namespace Seagull.Administration.Module.Security.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;

    using Seagull.Administration.Module.Security.Models;
    using Seagull.Administration.Module.Security.Properties;
    using Seagull.Framework.Utility;
    using Seagull.Security;

    using Caliburn.Micro;

    using WinForms = System.Windows.Forms;

    /// <summary>
    /// ViewModel for searching for users.
    /// </summary>
    public class UserSearchViewModel : Screen
    {
        /// <summary>
        /// Seconds of typing pause before the search text is looked up.
        /// </summary>
        private const double LOCALTIMEOUT = .5;

        private readonly UserSearchModel _model;
        private readonly IWindowManager _windowManager;

        // timer to prevent continuous searches while typing in session prompt
        private DispatcherTimer _timer;

        // search task
        private Task<List<UserAccount>> _searchTask;
        /// <summary>
        /// Replaced for every new search and cleared when a running search is cancelled; it is only
        /// read or written under _lock.
        /// </summary>
        private CancellationTokenSource _taskCancelTokenSource;

        // don't search again if didn't change
        private UserSearchScope _lastScope;
        /// <summary>
        /// A search is skipped when both scope and text match these values, unless _resetSearch
        /// forces it.
        /// </summary>
        private string _lastSearchText;

        // status
        private bool _resetSearch;
        /// <summary>
        /// Set while OnActivate resets the properties, so their setters do not start several
        /// searches.
        /// </summary>
        private bool _suspendSearch;

        // mutex for accessing _searchTask and _taskCancelTokenSource
        private object _lock;

        // condition for results
        private UserSearchScope _searchScope;
        /// <summary>
        /// Starts empty rather than null, so the first comparison in the SearchText setter does not
        /// need a null check.
        /// </summary>
        private string _searchText = string.Empty;

        private List<UserAccountViewModel> _searchResults;
        private UserAccountViewModel _selectedResult;
        /// <summary>
        /// Initialised here so the view can bind to the collection before any selection is made.
        /// </summary>
        private ObservableCollection<UserAccountViewModel> _selectedResults = new ObservableCollection<UserAccountViewModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSearchViewModel"/> class.
        /// </summary>
        /// <param name="windowManager">An instance of <see cref="IWindowManager"/>.</param>
        /// <param name="model">An instance of <see cref="UserSearchModel"/>.</param>
        public UserSearchViewModel(IWindowManager windowManager, UserSearchModel model)
        {
            // Created first, so the lock object exists before any method can take it.
            _lock = new object();

            _model = model;
            _windowManager = windowManager;

            // Each edit restarts this 500 ms delay, so only the text present 500 ms after the last
            // keystroke is searched.
            _timer = new DispatcherTimer { IsEnabled = false, Interval = TimeSpan.FromSeconds(LOCALTIMEOUT) };
            _timer.Tick += timer_Tick;

            DisplayName = Resources.UserSearchViewModel_DisplayName;
        }

        /// <summary>
        /// Gets a value indicating whether domain search is available.
        /// </summary>
        public bool CanUseDomainSearch
        {
            get { return _model.IsDomainSearchAvailable; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether domain users should be included when searching for users.
        /// </summary>
        /// <value>
        /// <c>True</c> if domain users should be included; otherwise; <c>False</c>.
        /// </value>
        public bool UseDomainSearch
        {
            get { return SearchScope == UserSearchScope.SearchDomain; }
            set
            {
                // Returns early when nothing changes, so setting the same value again does not
                // start a new search.
                if (value != (SearchScope == UserSearchScope.SearchDomain))
                {
                    SearchScope = value ? UserSearchScope.SearchDomain : UserSearchScope.SearchLocal;
                    NotifyOfPropertyChange(() => UseDomainSearch);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether local users should be included.
        /// </summary>
        /// <value>
        /// <c>True</c> if local users should be included; otherwise; <c>False</c>.
        /// </value>
        public bool UseLocalSearch
        {
            get { return SearchScope == UserSearchScope.SearchLocal; }
            set
            {
                if (value != (SearchScope == UserSearchScope.SearchLocal))
                {
                    // False switches to domain scope, so the local and domain flags always have
                    // opposite values.
                    SearchScope = value ? UserSearchScope.SearchLocal : UserSearchScope.SearchDomain;
                    NotifyOfPropertyChange(() => UseLocalSearch);
                }
            }
        }

        /// <summary>
        /// Gets or sets the desired search string.
        /// The value will be <see cref="string.Empty"/> if the parameter provided was <c>null</c> when set.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            
            set
            {
                // we search on lower case hence force that all search strings are lower case.
                string newSearchText = string.IsNullOrWhiteSpace(value) ? string.Empty : value.ToLower();
                // Whitespace-only input becomes empty and all text is lower-cased, so "Ab" and
                // "ab" count as one search and do not restart the timer.
                if (newSearchText != _searchText)
                {
                    _searchText = newSearchText;
                    StartTimer();
                    NotifyOfPropertyChange(() => SearchText);
                }
            }
        }

        /// <summary>
        /// Gets or sets the search type (local or domain).
        /// Searching is restarted when the value is changed.
        /// </summary>
        private UserSearchScope SearchScope
        {
            get { return _searchScope; }
            
            set
            {
                if (value != _searchScope)
                {
                    _searchScope = value;
                    NotifyOfPropertyChange(() => SearchScope);
                    // A scope change searches at once, without the typing delay.
                    StartSearch(SearchText, _searchScope);
                }
            }
        }

        /// <summary>
        /// Gets the results from the last search or <c>null</c> if no search has been done yet.
        /// </summary>
        /// <value>The search results.</value>
        public List<UserAccountViewModel> SearchResults
        {
            get { return _searchResults; }

            private set
            {
                // The list is replaced, not changed in place, so bound views see a new reference
                // and refresh.
                _searchResults = value;
                NotifyOfPropertyChange(() => SearchResults);
            }
        }

        /// <summary>
        /// Gets or sets the selected search result or <c>null</c> if no selection has been made.
        /// </summary>
        /// <value>The selected search result.</value>
        public UserAccountViewModel SelectedSearchResult
        {
            get { return _selectedResult; }
            set
            {
                _selectedResult = value;
                NotifyOfPropertyChange(() => SelectedSearchResult);
                NotifyOfPropertyChange(() => CanAccept);
            }
        }

        /// <summary>
        /// Gets or sets the selected search results.
        /// </summary>
        /// <value>The selected search results.</value>
        public ObservableCollection<UserAccountViewModel> SelectedResults
        {
            get { return _selectedResults; }

            set
            {
                _selectedResults = value;
                NotifyOfPropertyChange(() => SelectedResults);
            }
        }

        /// <summary>
        /// Called when activating.
        /// </summary>
        protected override void OnActivate()
        {
            // reset UI
            _resetSearch = true;
            // Stops the setters below from searching; the single forced search runs after the
            // reset.
            _suspendSearch = true;
            SearchText = string.Empty;
            // Domain scope is chosen when domain search is available, otherwise local.
            UseDomainSearch = CanUseDomainSearch;
            UseLocalSearch = !CanUseDomainSearch;
            _suspendSearch = false;

            // stop any pre-existing search
            if (_searchResults != null)
            {
                _searchResults.Clear();
            }

            if (_selectedResults != null)
            {
                _selectedResults.Clear();
            }

            // Sets the field directly, so no change is raised for SelectedSearchResult or
            // CanAccept here.
            _selectedResult = null;        
            // _resetSearch is still true here, so a search for all accounts runs even if text and
            // scope match the last search.
            StartSearch(string.Empty, SearchScope);
            base.OnActivate();
        }

        /// <summary>
        /// Called when deactivating.
        /// </summary>
        /// <param name="close">If set the screen is to be closed, otherwise it may be activated later.</param>
        protected override void OnDeactivate(bool close)
        {
            // if closing stop any current search
            if (close)
            {
                // Stops the timer first, so a pending tick cannot start a new search after the
                // dialog closes.
                _timer.Stop();
                TryCancelSearch();

                if (SearchResults != null)
                {
                    SearchResults.Clear();
                }

                SearchText = string.Empty;
                // Cleared after clearing SearchText, since that setter restarts the timer; it is
                // set again on activation.
                _resetSearch = false;
            }

            base.OnDeactivate(close);
        }

        /// <summary>
        /// Starts the search in response to timer timeout.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The EventArgs.</param>
        private void timer_Tick(object sender, EventArgs e)
        {
            // start new search after search text had stabilized (i.e. the time has passed with no changes)
            _timer.Stop();
            StartSearch(SearchText, SearchScope);
        }

        /// <summary>
        /// Called when the search text box loses focus
        /// </summary>
        public void SearchText_LostFocus()
        {
            // Searches at once when focus leaves the box, without waiting for the timer; unchanged
            // criteria cause no new search.
            StartSearch(SearchText, SearchScope);
        }

        /// <summary>
        /// Called when a search result is double-clicked.
        /// </summary>
        public void ListBoxItem_MouseDoubleClick()
        {
            // set the dialog as Accepted
            TryClose(true);
        }

        /// <summary>
        /// Gets a value indicating whether an account has been selected.
        /// </summary>
        public bool CanAccept
        {
            get
            {
                // Only the single selection is checked; SelectedResults does not affect it.
                return _selectedResult != null;
            }
        }
        
        /// <summary>
        /// Accepts the current search result.
        /// </summary>
        public void Accept()
        {
            // set the dialog as Accepted
            TryClose(true);
        }

        /// <summary>
        /// Cancels this dialog.
        /// </summary>
        public void Cancel()
        {
            TryClose(false);
        }

        /// <summary>
        /// Renders help in a separate windows.
        /// </summary>
        [Localizable(false)]
        public void Help()
        {
            string helpPath = GetHelpPath();
            // A null parent lets the help window open without being tied to a form.
            WinForms.Help.ShowHelp(null, helpPath, "Sec_AddUserOrGroup.html");
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        private void StartTimer()
        {
            // start new timeout
            if (_timer.IsEnabled)
            {
                // Stopping before Start resets the interval, so every keystroke pushes the tick
                // back by 500 ms.
                _timer.Stop();
            }

            _timer.Start();
        }

        /// <summary>
        /// Starts the search with delay in response to changes in search text
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="scope">The search scope.</param>
        private void StartSearch(string searchText, UserSearchScope scope)
        {
            // if something is different (or being reset), start new search
            if (_lastScope != scope || _lastSearchText != searchText || _resetSearch)
            {
                if (!_suspendSearch)
                {
                    // Cleared together with the recorded criteria, so the next call with the same
                    // text and scope is skipped.
                    _resetSearch = false;
                    _lastScope = scope;
                    _lastSearchText = searchText;

                    // stop any pre-existing search
                    TryCancelSearch();

                    // start a new search task
                    var cancelTokenSource = new CancellationTokenSource();
                    var token = cancelTokenSource.Token;
                    // Passing the token to the constructor means the task is cancelled without
                    // running if cancellation comes before it starts.
                    var searchTask = new Task<List<UserAccount>>(() => SearchTaskBody(searchText, scope, token), token);

                    // create new task to capture results when search is complete
                    searchTask.ContinueWith(ResultsTaskBody, TaskContinuationOptions.OnlyOnRanToCompletion);

                    // record tasks so that the search can be cancelled if search criteria changes
                    lock (_lock)
                    {
                        // Recorded before Start, so a TryCancelSearch call after this point can
                        // always reach the new task.
                        _taskCancelTokenSource = cancelTokenSource;
                        _searchTask = searchTask;
                    }

                    // kick off search
                    searchTask.Start();
                }
            }
        }

        /// <summary>
        /// Tries to cancel the search.
        /// If the search isn't currently active it is set to <c>null</c>
        /// </summary>
        private void TryCancelSearch()
        {
            lock (_lock)
            {
                // After a completed search the reference is dropped but the token source is kept;
                // it is only cleared when a running search is cancelled.
                if (_taskCancelTokenSource != null && _searchTask != null)
                {
                    // is running if not cancelled and not done
                    if (!_searchTask.IsCanceled && !_searchTask.IsCompleted)
                    {
                        _taskCancelTokenSource.Cancel();
                        _taskCancelTokenSource = null;
                        // Cancelling makes the next StartSearch run even with unchanged criteria,
                        // since the cancelled search never delivered results.
                        _resetSearch = true;
                    }

                    _searchTask = null;
                }
            }
        }

         /// <summary>
        /// Body of task to search for users.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="scope">The search scope.</param>
        /// <param name="cancelToken">The search cancel token.</param>
        /// <returns>The list of users.</returns>
        /// <exception cref="OperationCanceledException">Search of users was cancelled.</exception>
        private List<UserAccount> SearchTaskBody(string searchText, UserSearchScope scope, CancellationToken cancelToken)
        {
            List<UserAccount> searchResults;

            // exit quickly if we are asked to cancel
            if (cancelToken.IsCancellationRequested)
            {
                // Cancellation is checked before and after the model search, because the search
                // itself cannot be interrupted part way.
                cancelToken.ThrowIfCancellationRequested();
            }

            // treat null as empty string to simplify search code
            searchText = string.IsNullOrWhiteSpace(searchText) ? string.Empty : searchText;

            // exit quickly if we are asked to cancel
            if (cancelToken.IsCancellationRequested)
            {
                cancelToken.ThrowIfCancellationRequested();
            }

            // do search
            searchResults = _model.Search(searchText, scope);

            // check if the search was cancelled and exit early if it was
            if (cancelToken.IsCancellationRequested)
            {
                cancelToken.ThrowIfCancellationRequested();
            }

            // A null result from the model becomes an empty list, so callers never get null.
            return searchResults ?? new List<UserAccount>();
        }

        /// <summary>
        /// Callback for search result.
        /// </summary>
        /// <param name="antecedent">Search task.</param>
        private void ResultsTaskBody(Task<List<UserAccount>> antecedent)
        {
            // we only take result if search wasn't stopped by us or caused an exception
            if (!antecedent.IsCanceled && !antecedent.IsFaulted)
            {
                List<UserAccount> result = antecedent.Result;
                if (result != null)
                {
                    List<UserAccountViewModel> wrapped = result.Select(account => new UserAccountViewModel(account)).ToList();
                    // Runs on a thread-pool thread, since the continuation has no scheduler; the
                    // list is replaced and change notification is raised from there.
                    SearchResults = wrapped;
                }
            }
        }

        /// <summary>
        /// Gets the localized help file path for the console.
        /// </summary>
        /// <returns>The full path to the localized help file.</returns>
        private string GetHelpPath()
        {
            return HelpUtility.GetLocalizedHelpFilePath(@"Help\AdminConsole.chm");
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>
        /// The view model dialog result
        /// </returns>
        [SuppressMessage(
            "Seagull.Localize.CSharp.RuleChecker.Localization",
            "SL8103:AvoidLocalizationDeclarationConflicts",
            Justification = "This isn't a spelling error; it's a style rule violation")]
        [SuppressMessage(
            "Seagull",
            "SL8103",
            Justification = "This isn't a spelling error; it's a style rule violation")]
        [SuppressMessage(
            "Seagull.Localize.CSharp.RuleChecker.StyleAndDesign",
            "SLD5106:CommentsSpellingIncorrect",
            Justification = "This isn't a spelling error; it's a style rule violation")]
        [Localizable(false)]
        public bool? ShowDialog()
        {
            // Window settings are applied to the dialog window by the window manager.
            var windowSettings = new System.Collections.Generic.Dictionary<string, object>();
            windowSettings.Add("ShowInTaskbar", false);
            
            Application current = Application.Current;
            // FindResource throws if the style is missing from the application resources, so the
            // dialog is not shown then.
            windowSettings.Add("Style", current.FindResource("DialogWindowStyle"));
            
            return _windowManager.ShowDialog(this, null, windowSettings);
        }
    }
}
