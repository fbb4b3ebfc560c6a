namespace Seagull.IntegrationUI.Management.Models
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Threading;

    /// <summary>
    /// Allows an ObservableCollection to be notified of changes on the UI thread.
    /// </summary>
    /// <typeparam name="T">The type of object in the collection.</typeparam>
    public class UINotifyObservableCollection<T> : ObservableCollection<T>, IDisposable
    {
        /// <summary>
        /// Captured from the constructing thread; build the collection on the UI thread, since a
        /// null context here makes every change notification throw.
        /// </summary>
        SynchronizationContext _context;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public UINotifyObservableCollection()
        {
            _context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Initializes the UINotifyObservableCollection using the provided collection.
        /// </summary>
        /// <param name="collection">The collection that will populate the UINotifyObservableCollection.</param>
        public UINotifyObservableCollection(IEnumerable<T> collection) :
            base(collection)
        {
            _context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Initializes the UINotifyObservableCollection using the provided list.
        /// </summary>
        /// <param name="list">The list that will populate the UINotifyObservableCollection.</param>
        public UINotifyObservableCollection(List<T> list) :
            base(list)
        {
            _context = SynchronizationContext.Current;
        }

        /// <summary>
        /// Gets or sets the synchronization context.
        /// </summary>
        protected SynchronizationContext Context
        {
            get
            {
                return _context;
            }
            set
            {
                _context = value;
            }
        }

        /// <summary>
        /// Called when [base collection changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Notifications are sent to the captured context and the changing thread waits for
            // listeners, so each event matches the collection state it describes.
            _context.Send(RaiseCollectionChanged, e);
        }

        /// <summary>
        /// Called when [base property changed].
        /// </summary>
        /// <param name="e">The e.</param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PostPropertyChanged(e);
        }

        /// <summary>
        /// Posts the collection changed.
        /// </summary>
        /// <param name="e">The e.</param>
        protected void PostCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            _context.Post(RaiseCollectionChanged, e);
        }

        /// <summary>
        /// Posts the property changed.
        /// </summary>
        /// <param name="e">The e.</param>
        protected void PostPropertyChanged(PropertyChangedEventArgs e)
        {
            _context.Post(RaisePropertyChanged, e);
        }

        /// <summary>
        /// Raises the collection changed.
        /// </summary>
        /// <param name="state">The state.</param>
        protected void RaiseCollectionChanged(object state)
        {
            var collectionChangedEventArgs = state as NotifyCollectionChangedEventArgs;
            // Runs on the context thread; handlers raised here can update bound controls directly.
            base.OnCollectionChanged(collectionChangedEventArgs);
        }

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="state">The state.</param>
        protected void RaisePropertyChanged(object state)
        {
            var propertyChangedEventArgs = state as System.ComponentModel.PropertyChangedEventArgs;
            base.OnPropertyChanged(propertyChangedEventArgs);
        }

        /// <summary>
        /// Disposes the synchronization context.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, any change to the collection throws, because posting goes through a
            // null context.
            _context = null;
        }
    }
}
