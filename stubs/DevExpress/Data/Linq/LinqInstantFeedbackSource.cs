// Stand-in for DevExpress.Data.Linq (DevExpress Data library, not served): a grid data source that asks its owner
// for an IQueryable (GetQueryable) and hands the grid the rows it yields; Refresh queries again.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace DevExpress.Data.Linq
{
    public class GetQueryableEventArgs : EventArgs
    {
        public IQueryable QueryableSource { get; set; }

        public string KeyExpression { get; set; }
    }

    public class LinqInstantFeedbackSource : IListSource, IDisposable
    {
        private ObservableCollection<object> _rows;
        private SynchronizationContext _context;

        public event EventHandler<GetQueryableEventArgs> GetQueryable;

        public bool AreSourceRowsThreadSafe { get; set; }

        public string KeyExpression { get; set; }

        public bool ContainsListCollection
        {
            get { return false; }
        }

        public IList GetList()
        {
            if (_rows == null)
            {
                _context = SynchronizationContext.Current;
                _rows = new ObservableCollection<object>();
                Load();
            }
            return _rows;
        }

        /// <summary>Queries again; the rows are replaced on the thread that first asked for the list.</summary>
        public void Refresh()
        {
            if (_rows == null)
                return;
            if (_context != null && _context != SynchronizationContext.Current)
                _context.Post(state => Load(), null);
            else
                Load();
        }

        private void Load()
        {
            var args = new GetQueryableEventArgs { KeyExpression = KeyExpression };
            var handler = GetQueryable;
            if (handler != null)
                handler(this, args);
            KeyExpression = args.KeyExpression;
            var rows = args.QueryableSource == null ? new object[0] : args.QueryableSource.Cast<object>().ToArray();
            _rows.Clear();
            foreach (var row in rows)
                _rows.Add(row);
        }

        public void Dispose()
        {
            _rows = null;
        }
    }
}
