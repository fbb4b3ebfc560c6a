/*
 * Keeps one refresher per record set and forwards each refresher's notification to this manager's
 * RefreshPublisher, so observers subscribe once instead of to every record set. Record sets are
 * added and removed by reference lookup, and adding also re-parents their tables and can start a
 * refresh at once. Single-set calls find their refresher by the record set, and bulk calls act on
 * all of them. Only the forwarding of events takes the lock; the list itself is not locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorraTia.Interfaces;
using Seagull.Framework.Logging;

namespace TorraTia.Model
{
    // manages many refreshers, can add/remove, or refresh all, intended to be created/destroyed, not reused
    internal class RecordSetRefreshManager
    {
        /// <summary>
        /// At most one refresher per record set, because AddRecordSets checks for an existing one
        /// before creating another.
        /// </summary>
        private List<RecordSetRefresher> _refreshers = new List<RecordSetRefresher>();
        /// <summary>
        /// Serializes the raising of RefreshPublisher, so forwarded notifications from different
        /// refreshers go out one at a time.
        /// </summary>
        private object _updateLock = new object();
        public event EventHandler RefreshPublisher;

        /// <summary>
        /// Handed to each refresher when it is created, so changing it later affects only record
        /// sets added afterwards.
        /// </summary>
        public ISchemaEngine Engine
        {
            get;
            set;
        }

        public RecordSetRefreshManager(ISchemaEngine engine)
        {
            Engine = engine;
        }

        private void OnRecordSetRefreshed(object sender, EventArgs args)
        {
            // Notifications whose sender is not a record set are dropped without being forwarded.
            if(sender is RecordSetDescriptor == false)
            {
                return;
            }
            lock(_updateLock)
            {
                if(RefreshPublisher != null)
                {
                    // forward ref to all observibles up chain
                    RefreshPublisher(sender, args);
                }
            }
        }

        public bool AddRecordSets(bool refreshNow, params RecordSetDescriptor[] recordSets)
        {
            if(recordSets == null)
            {
                return false;
            }
            int added = 0;
            RecordSetRefresher refresher;

            foreach(RecordSetDescriptor recordSet in recordSets)
            {
                if(recordSet.LoadedTables != null)
                {
                    // The tables are re-parented even for a record set that already has a
                    // refresher, so passing it again refreshes those links.
                    recordSet.LoadedTables.ForEach(table => { table.ParentRecordSet = recordSet; });
                }
                if(recordSet.SelectedTables != null)
                {
                    recordSet.SelectedTables.ForEach(table => { table.ParentRecordSet = recordSet; });
                }
                // Duplicates are found with ==, so passing the same set twice in one call creates
                // one refresher; the result is true only when something was added.
                if (_refreshers.Any(item => item.RecordSet == recordSet) == false)
                {
                    refresher = new RecordSetRefresher(Engine, recordSet);
                    refresher.RefreshNotifier += OnRecordSetRefreshed;
                    _refreshers.Add(refresher);
                    if(refreshNow)
                    {
                        refresher.RefreshAll();
                    }
                    ++added;
                }
            }

            return added > 0;
        }

        public bool RemoveRecordSets(params RecordSetDescriptor[] recordSets)
        {
            if(recordSets == null)
            {
                return false;
            }
            int removed = 0;
            RecordSetRefresher refresher;

            foreach(RecordSetDescriptor recordSet in recordSets)
            {
                refresher = _refreshers.FirstOrDefault(item => item.RecordSet == recordSet);
                if(refresher != null)
                {
                    // Cancellation is requested before the handler is detached, and once it is
                    // detached no later notification from this refresher is forwarded.
                    refresher.TryCancelRefresh();
                    refresher.RefreshNotifier -= OnRecordSetRefreshed;
                    _refreshers.Remove(refresher);
                    ++removed;
                }
            }
            return removed > 0;
        }
        public void RemoveAll()
        {
            if(_refreshers.Count == 0)
            {
                return;
            }
            // Cancels first, then detaches every handler before clearing, so removed refreshers no
            // longer publish through this manager.
            CancelAll();
            _refreshers.ForEach(refresher => { refresher.RefreshNotifier -= OnRecordSetRefreshed; });
            _refreshers.Clear();
        }

        public bool RefreshRecordSet(RecordSetDescriptor recordSet)
        {
            RecordSetRefresher refresher = _refreshers.FirstOrDefault(item => item.RecordSet == recordSet);
            if(refresher == null)
            {
                return false;
            }
            refresher.RefreshAll();
            return true;
        }

        /// <summary>
        /// this refreshes the tables that are selected, even when the table name list does not change;
        /// example: join filter changed
        /// </summary>
        /// <param name="recordSet"></param>
        /// <returns></returns>
        public bool RefreshNewSelections(RecordSetDescriptor recordSet, List<string> oldTableNames)
        {
            RecordSetRefresher refresher = _refreshers.FirstOrDefault(item => item.RecordSet == recordSet);
            if(refresher == null)
            {
                return false;
            }
            return refresher.RefreshNewSelections(oldTableNames);
        }

        public bool CancelRefresh(RecordSetDescriptor recordSet)
        {
            RecordSetRefresher refresher = _refreshers.FirstOrDefault(item => item.RecordSet == recordSet);
            if(refresher == null)
            {
                return false;
            }
            refresher.TryCancelRefresh();
            return true;
        }

        public bool RefreshAll()
        {
            if(_refreshers.Count == 0)
            {
                return false;
            }
            // When every refresher is already refreshing, this does nothing and returns true;
            // otherwise all of them are told to refresh, busy ones included.
            if(_refreshers.Any(item => item.IsRefreshing == false) == false)
            {
                return true;
            }

            _refreshers.ForEach(item => { item.RefreshAll(); });
            
            return true;
        }
        public bool CancelAll()
        {
            if(_refreshers.Count == 0)
            {
                return false;
            }
            // Mirrors RefreshAll: true with no action when none is refreshing, false only when
            // there are no refreshers.
            if(_refreshers.Any(item => item.IsRefreshing) == false)
            {
                return true;
            }
            _refreshers.ForEach(item => { item.TryCancelRefresh(); });
            return true;
        }
    }
}
