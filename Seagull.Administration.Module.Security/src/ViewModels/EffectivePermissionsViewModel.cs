/*
 * Drives a modal dialog for choosing a security principal. The principal can be picked from the
 * supplied list, added through the user search dialog, or matched from a typed account name. Each
 * activation starts a background task that fetches user accounts; its continuation publishes their
 * names as AutoCompleteList and caches the accounts by lowercase name. Typing restarts a
 * half-second DispatcherTimer, and when it fires the typed text is looked up in that cache to pick
 * the principal. _taskLock guards the task, its cancellation source and the published list, the
 * cache is locked on itself, and closing stops the timer and cancels a running search.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Common;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Module.Security.Models;
using Seagull.Administration.Module.Security.Properties;
using Seagull.Administration.Module.Security.ViewModels;
using Seagull.Common;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf.Controls.Commands;
using Seagull.Wpf.Mvvm;

namespace Seagull.Administration.Module.Security.ViewModels
{
    public class EffectivePermissionsViewModel : Screen
    {
        /// <summary>
        /// Debounce delay, in seconds.
        /// </summary>
        private const double LOCALTIMEOUT = 0.5;
        private double _timerTimeOut = EffectivePermissionsViewModel.LOCALTIMEOUT;
        private DispatcherTimer _timer;
        private readonly IWindowManager _windowManager;
        private readonly UserSearchViewModel _searchViewModel;
        private readonly UserSearchModel _searchModel;
        private Task<List<UserAccount>> _searchTask;
        private CancellationTokenSource _taskCancelTokenSource;
        private readonly object _taskLock;
        private readonly Dictionary<string, UserAccount> _autoCompleteCache;
        private ICollection<SecurityPrincipalViewModel> _principals;
        private SecurityPrincipalViewModel _listSelection;
        private SecurityPrincipalViewModel _selectedPrincipal;
        private IList<string> _autoCompleteList;
        private string _searchText;

        public EffectivePermissionsViewModel(
            IWindowManager windowManager, 
            UserSearchViewModel searchViewModel,
            UserSearchModel searchModel)
        {
            this.DisplayName = Properties.Resources.EffectivePermissionsViewModel_DisplayName;
            _taskLock = new object();
            // The DispatcherTimer ticks on the UI thread, so timer_Tick can set SelectedPrincipal
            // directly; its cache read is locked.
            _timer = new DispatcherTimer();
            _timer.IsEnabled = false;
            // 0.5 s times TimeSpan.TicksPerSecond (10,000,000) gives 5,000,000 ticks, which is 500
            // ms.
            _timer.Interval = new TimeSpan((long)(_timerTimeOut * TimeSpan.TicksPerSecond));
            _timer.Tick += this.timer_Tick;
            _windowManager = windowManager;
            _searchViewModel = searchViewModel;
            _searchModel = searchModel;
            _autoCompleteCache = new Dictionary<string, UserAccount>();
        }

        [Localizable(false)]
        public void ShowDialog(ICollection<SecurityPrincipalViewModel> principals, SecurityPrincipalViewModel selectedPrincipal = null)
        {
            this.SecurityPrincipals = principals;
            // A null selection is replaced by an empty principal, so ListSelection and
            // SelectedPrincipal are not null once the dialog opens.
            if (selectedPrincipal == null)
            {
                selectedPrincipal = new SecurityPrincipalViewModel();
            }
            this.ListSelection = selectedPrincipal;

            // The keys are window property names that the window manager applies to the dialog
            // window; 450 by 400 is both the starting size and the minimum.
            var settings = new Dictionary<string, object>();
            settings.Add("SizeToContent", SizeToContent.Manual);
            settings.Add("Width", 450);
            settings.Add("MinWidth", 450);
            settings.Add("Height", 400);
            settings.Add("MinHeight", 400);
            settings.Add("ResizeMode", ResizeMode.CanResizeWithGrip);
            settings.Add("ShowInTaskbar", false);

            // Shows the dialog modally and returns once it closes.
            _windowManager.ShowDialog(this, null, settings);
        }

        public ICollection<SecurityPrincipalViewModel> SecurityPrincipals 
        {
            get { return _principals; }
            set 
            {
                // Stores a copy, so later edits to the caller's collection are not seen; a null
                // value makes the List constructor throw.
                _principals = new List<SecurityPrincipalViewModel>(value);
                NotifyOfPropertyChange(() => SecurityPrincipals);
            }
        }

        public SecurityPrincipalViewModel ListSelection
        {
            get { return _listSelection; }
            set
            {
                // Stops any pending typed-text lookup, so its tick cannot replace the principal
                // chosen from the list.
                _timer.Stop();
                _listSelection = value;
                this.SelectedPrincipal = _listSelection;
                NotifyOfPropertyChange(() => ListSelection);
            }
        }

        public SecurityPrincipalViewModel SelectedPrincipal 
        { 
            get
            {
                return _selectedPrincipal;
            } 
            
            private set 
            {
                // Notifies only on a different reference; principals created by the timer are
                // always new objects.
                if (value != _selectedPrincipal)
                {
                    _selectedPrincipal = value;
                    NotifyOfPropertyChange(() => SelectedPrincipal);
                }
            }
        }

        public void Close()
        {
            TryClose();
        }
       
        public void SearchUsers()
        {
            var result = _searchViewModel.ShowDialog();
            // Only a true result adds users; false or null leave the list unchanged.
            if (result == true)
            {
                this.AddUsers(_searchViewModel.SelectedResults);
            }
        }

        private void AddUsers(IEnumerable<UserAccountViewModel> users)
        {
            List< SecurityPrincipalViewModel > newPrincipals = new List<SecurityPrincipalViewModel>( users.Cast< UserAccountViewModel >().Select( user => { return new SecurityPrincipalViewModel( user ); } ) );
            List<SecurityPrincipalViewModel> principals = new List<SecurityPrincipalViewModel>( SecurityPrincipals );
            principals.AddRange( newPrincipals );
            // Assigning through the setter copies the list again and raises the change
            // notification.
            SecurityPrincipals = principals;
            // Selects the first added user; an empty result makes this index throw.
            ListSelection = newPrincipals[0];
        }

        private void StartAutoCompleteSearch()
        {
            CancellationTokenSource internalTokenSource = new CancellationTokenSource();
            CancellationToken token = internalTokenSource.Token;

            // The task is created unstarted; passing the token lets it end as Canceled without
            // running if cancellation arrives before it starts.
            Task<List<UserAccount>> task =
                new Task<List<UserAccount>>(() => AutoCompleteSearchTaskBody(token), token);
            // The continuation runs only when the search ran to completion, so canceled or faulted
            // searches publish nothing; it is not bound to the UI scheduler, so its writes go
            // through the locks.
            task.ContinueWith(
                AutoCompleteResultsTaskBody,
                TaskContinuationOptions.OnlyOnRanToCompletion);

            // Publish ("publish" meaning make visible to other threads) the cancellation 
            // token source and the task within a lock. This ensures that other threads only
            // see the assignments when both are assigned.
            lock (_taskLock)
            {
                _taskCancelTokenSource = internalTokenSource;
                _searchTask = task;
            }
            // Started only after both references are published, so TryCancelSearch can reach this
            // task.
            task.Start();
        }

        private List<UserAccount> AutoCompleteSearchTaskBody(CancellationToken cancellationToken)
        {
            // Checked before and after the search; the search call itself does not receive the
            // token, so a cancel during it takes effect only after it returns.
            if (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            var matches = new List<Seagull.Security.UserAccount>();

            // Passes String.Empty rather than SearchText, so the results do not depend on what has
            // been typed.
            matches = _searchModel.Search(String.Empty, UserSearchScope.SearchAll);

            if (cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
            }

            // A null search result becomes an empty list, so the continuation always receives a
            // list.
            return matches ?? new List<UserAccount>();
        }

        // This method is called when the SearchTask handler completes successfully
        // in order to publish the AutoComplete list strings once they are available.
        private void AutoCompleteResultsTaskBody(Task<List<UserAccount>> antecedent)
        {
            if (!antecedent.IsCanceled && !antecedent.IsFaulted)
            {
                // Stash all the objects found by the handler and produce just the
                // account names to publish in the AutoComplete list.
                var foundObjects = antecedent.Result;
                if (foundObjects != null)
                {
                    List<string> custIdList = new List<string>();
                    foreach (var foundObject in foundObjects)
                    {
                        // Always publish the account name in the list strings
                        custIdList.Add(foundObject.Name);

                        // Keys are lowercased to match SearchText, and the first account for a key
                        // wins: "Admin" and "admin" both appear in the list, but only the first is
                        // cached.
                        string key = foundObject.Name.ToLower();
                        lock (_autoCompleteCache)
                        {
                            if (!_autoCompleteCache.ContainsKey(key))
                            {
                                _autoCompleteCache.Add(key, foundObject);
                            }
                        }
                    }
                    // Replaces the whole list once per completed search.
                    this.AutoCompleteList = custIdList;
                }
            }
        }

        // Publishes the auto-complete results.
        public IList<string> AutoCompleteList
        {
            get { return _autoCompleteList; }
            private set
            {
                // The assignment is locked, but the notification is raised outside the lock, on
                // whatever thread set the list.
                lock (_taskLock)
                {
                    _autoCompleteList = value;
                }
                NotifyOfPropertyChange(() => AutoCompleteList);
            }
        }

        private void TryCancelSearch()
        {
            lock (_taskLock)
            {
                if (_taskCancelTokenSource != null)
                {
                    if (_searchTask != null)
                    {
                        // Cancels only a search that is still running; a finished or canceled task
                        // is simply forgotten, and the source is cleared only after Cancel.
                        if (!_searchTask.IsCanceled && !_searchTask.IsCompleted)
                        {
                            _taskCancelTokenSource.Cancel();
                            _taskCancelTokenSource = null;
                        }
                        _searchTask = null;
                    }
                }
            }
        }

        protected override void OnDeactivate(bool close)
        {
            // A deactivation that does not close leaves the timer and the search running.
            if (close)
            {
                _timer.Stop();
                TryCancelSearch();
            }
            base.OnDeactivate(close);
        }

        protected override void OnActivate()
        {
            // Each activation starts a new search, and its results overwrite the previous list.
            StartAutoCompleteSearch();
            base.OnActivate();
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Null or whitespace becomes empty and other text is lowercased, so changing "Bob"
                // to "bob" is no change and causes no restart.
                var newValue = String.IsNullOrWhiteSpace(value) ? String.Empty : value.ToLower();
                if (newValue != _searchText)
                {
                    _searchText = newValue;
                    // Restarting on every change debounces typing: entering "a", "ab", "abc"
                    // within half a second leads to a single lookup for "abc", 500 ms after the
                    // last change.
                    StartTimer();
                    NotifyOfPropertyChange(() => SearchText);
                }
            }
        }

        private void StartTimer()
        {
            // Stop followed by Start resets the countdown to the full interval.
            if (_timer.IsEnabled)
            {
                _timer.Stop();
            }
            _timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so each restart yields at most one tick.
            _timer.Stop();
            // SearchText is set through its setter before the timer can start, so it is not null
            // here.
            string key = SearchText.ToLower();
            UserAccount userAccount = null;
            lock (_autoCompleteCache)
            {
                // Only an exact full-name match finds an account; when nothing matches, the
                // current selection stays.
                _autoCompleteCache.TryGetValue(key, out userAccount);
            }
            if (userAccount != null)
            {
                // A new principal is created each time, so even the same account raises a change
                // notification.
                var principal = new SecurityPrincipalViewModel(userAccount);
                this.SelectedPrincipal = principal;
            }
        }
    }
}
