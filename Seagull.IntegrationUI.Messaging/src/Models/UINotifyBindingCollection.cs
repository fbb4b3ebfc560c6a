using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Caliburn.Micro;

namespace Seagull.IntegrationUI.Messaging.Models
{
    /// <summary>
    /// This is a BindingList that raises its change events on the thread it was created on, so a UI
    /// bound to it can be updated from worker threads.
    /// </summary>
    public class UINotifyBindingCollection<T> : BindingList<T>, IDisposable
    {
	    /// <summary>
	    /// In buffered mode, one Reset is posted for each 100 changes instead of one event per
	    /// change.
	    /// </summary>
	    private const int MaxChangesCount = 100;
	    private volatile int _changesCount;
	    private SynchronizationContext _context;
	    private bool _enableBufferedUpdate;

	    public UINotifyBindingCollection()
        {
            // This captures the creating thread's context, which is null when the list is built
            // off the UI thread.
            _context = SynchronizationContext.Current;
        }

		public UINotifyBindingCollection(IList<T> list)
	        : base(list)
		{
			_context = SynchronizationContext.Current;
		}

        public bool EnableBufferedUpdate
        {
            get { return _enableBufferedUpdate; }
            set
            {
                _enableBufferedUpdate = value;
                // Ending buffered mode posts one Reset for the changes left after the last full
                // batch of 100.
                if (!value && _changesCount > 0)
                {
                    _changesCount = 0;
                    PostListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                }
            }
        }
        protected SynchronizationContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        protected int ChangesCount
        {
            get { return _changesCount; }
            set
            {
                _changesCount = value;
                // The comparison is an exact match, so the count must move by one at a time.
                // Changes left over after the last full batch of 100 raise their event when
                // buffered mode ends.
                if (_changesCount == MaxChangesCount)
                {
                    _changesCount = 0;
                    // A Reset tells bound views to reload the whole list, so the individual
                    // changes that were skipped are not needed.
                    PostListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
                }
            }
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (EnableBufferedUpdate)
            {
                // The read-then-write sequence is not atomic even though the field is volatile.
                ChangesCount = ChangesCount + 1;
                return;
            }

            // Post does not wait for the handler, so listeners may run after the list has changed
            // again.
            if (Context != null)
            {
                PostListChanged(e);
                return;
            }

            // When there is no captured context, the event is sent through Caliburn.Micro's UI
            // dispatcher instead.
            Execute.OnUIThread(() => base.OnListChanged(e));
        }

        protected virtual void PostListChanged(ListChangedEventArgs e)
        {
            // After Dispose, Context is null, so the event goes through the UI dispatcher instead.
            var context = Context;
            if (context == null)
            {
                Execute.OnUIThread(() => base.OnListChanged(e));
                return;
            }
            context.Post(RaiseListChanged, e);
        }

        protected void RaiseListChanged(object state)
        {
            var e = state as ListChangedEventArgs;
            base.OnListChanged(e);
        }

        public void Dispose() 
        { 
            // After this, events go through Execute.OnUIThread instead of the captured context.
            _context = null; 
        }
    }
}
