/*
 * Keeps a bounded, lock-guarded list of integration messages for display and XML export. Add
 * appends and, once the list is full, drops the oldest entry first; Clear, RemoveMessages and a
 * background RemoveOldRecords take entries out. Each of these methods changes the list only under
 * _messagesLock, and Add, Clear and RemoveMessages raise NotifyListChanged after releasing it.
 * ListChanged is fed from the inner list's own change event with the current count and newest
 * message. ExportToFile serializes the collection and writes it either directly or through the
 * repository client for remote paths.
 */
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility.Diagnostics.Reflection;
using Seagull.IntegrationUI.Messaging.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Seagull.IntegrationUI.Messaging.Models
{
    [Serializable]
    [XmlRoot("IntegrationMessages")]
    public class IntegrationServiceMessageCollection : Seagull.Wpf.Mvvm.PropertyNotifierBase, IIntegrationMessageCollection<IIntegrationMessage>, IXmlSerializable
    {
        #region Definition

        /// <summary>
        /// Static logger shared by all instances; in this class it reports only background removal
        /// errors.
        /// </summary>
        private static Log _log = new Log();

        /// <summary>
        /// Messages in arrival order; index 0 is the oldest and the one Add evicts first.
        /// </summary>
        private UINotifyBindingCollection<IIntegrationMessage> _messageDataSet;

        // Maximum number of messages kept; read from the app settings
        private int _maxMessages;

        // Object for Locking the Messages
        private object _messagesLock = new object();

        #endregion Definition

        #region Constructor

        public IntegrationServiceMessageCollection()
        {
            _messageDataSet = new UINotifyBindingCollection<IIntegrationMessage>();
            // Read once here, so a later change to the setting does not affect this instance.
            _maxMessages = AppConfigExtensions.Get<int>("MessageWatcher.MaxMessageCount", 20000);

            // Every change to the inner list, including one made through DataSet, is forwarded to
            // the ListChanged callback by this handler.
            _messageDataSet.ListChanged += Messages_PropertyChanged;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns the inner list itself, so callers that change it bypass _messagesLock and
        /// NotifyListChanged.
        /// </summary>
        [XmlIgnore]
        public IList<IIntegrationMessage> DataSet
        {
            get { return _messageDataSet; }
        }

        /// <summary>
        /// Receives the list count and the newest message, or null when the list is empty.
        /// </summary>
        public Action<int, IIntegrationMessage> ListChanged { get; set; }

        public Action NotifyListChanged { get; set; }

        #endregion Properties

        #region Methods

        public void Add(IIntegrationMessage message)
        {
            lock (_messagesLock)
            {
                // Evicts before appending, so Add never grows the list past the limit: with the
                // default 20000 and 20000 held, index 0 is removed and the new message appended,
                // leaving 20000.
                if (_messageDataSet.Count() >= _maxMessages)
                {
                    _messageDataSet.RemoveAt(0);
                }
                _messageDataSet.Add(message);
            }
            // Raised after the lock is released, so the callback does not run while _messagesLock
            // is held.
            UpdateNotify();
        }

        public void Clear()
        {
            lock (_messagesLock)
            {
                _messageDataSet.Clear();
            }
            UpdateNotify();
        }

        /// <summary>
        /// The unfiltered count below reads without taking the lock.
        /// </summary>
        public int Count()
        {
            return _messageDataSet.Count();
        }

        public int Count(Func<IIntegrationMessage, bool> filterExpression)
        {
            lock (_messagesLock)
            {
                // Holding the lock keeps the list from changing while the filter enumerates it.
                return _messageDataSet.Where(filterExpression).Count();
            }
        }

        public void RemoveOldRecords(Int64 olderThanTicks)
        {
            // Returns at once; the removal runs on a separate task, callers cannot wait for it,
            // errors are only logged, and no NotifyListChanged is raised.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    lock (_messagesLock)
                    {
                        // Walks backward so RemoveAt does not shift unvisited entries. With cutoff
                        // 100 and timestamps 90, 100, 110, the first two are removed and 110
                        // stays.
                        for (var i = _messageDataSet.Count - 1; i > -1; i--)
                        {
                            if (_messageDataSet[i].MessageTimestampTicks <= olderThanTicks)
                            {
                                _messageDataSet.RemoveAt(i);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("An error occurred while deleting output message records. Details: {0}", ex.FlattenMessage());
                }
            });
        }

        /// <summary>
        /// Removes the messages for the specified integration guid and service instance name
        /// </summary>
        /// <param name="integrationGUID"></param>
        /// <param name="serviceInstanceName"></param>
        public void RemoveMessages(Guid integrationGUID, String serviceInstanceName)
        {
            var removed = false;
            lock (_messagesLock)
            {
                for (Int32 i = (DataSet.Count() - 1); i > -1; i--)
                {
                    // Matches when both GUID and service instance name equal the arguments;
                    // messages whose GUID is Guid.Empty are removed on every call, whatever the
                    // arguments.
                    if ((DataSet[i].IntegrationGUID == integrationGUID
                         && DataSet[i].ServiceInstanceName == serviceInstanceName)
                        || DataSet[i].IntegrationGUID == Guid.Empty)
                    {
                        DataSet.RemoveAt(i);
                        removed = true;
                    }
                }
            }

            // The callback fires only when at least one message was removed.
            if (removed) UpdateNotify();
        }

        public IIntegrationMessage Last()
        {
            // Reads without the lock and, unlike Messages_PropertyChanged, makes no empty check.
            return _messageDataSet.Last();
        }

        public void ExportToFile(string path, ExportFormat dataFormat)
        {
            // The lock is held through serialization and the write or submit, so Add and the
            // removals wait until the export ends.
            lock (_messagesLock)
            {
                switch (dataFormat)
                {
                    case ExportFormat.Xml:
                        // When exporting: check the destination.
                        // If it is local or a remote file folder (http), then export as usual.
                        // If it is remote (server), then export to a local folder and submit to server.
                        WriteAsXml(path, ToXml());
                        break;
                }
            }
        }

        private void Messages_PropertyChanged(object sender, ListChangedEventArgs args)
        {
            if (ListChanged != null)
            {
                // Null is passed when the list is empty, for example after Clear.
                var lastMessage = (_messageDataSet.Count > 0) ? _messageDataSet.Last() : null;
                ListChanged.Invoke(_messageDataSet.Count, lastMessage);
            }
        }

        private void WriteAsXml(string path, string xml)
        {
            var support = new Librarian.RepositoryClientSupport();
            var type = Seagull.Librarian.RepositoryClientSupport.GetPathType(path);
            if (type == Seagull.Librarian.RepositoryClientSupport.PathType.Remote)
            {
                var file = support.GetFileSystemPath(path, true, true, true);
                // An empty or whitespace local path means nothing is written or submitted and no
                // error is raised.
                if (!String.IsNullOrWhiteSpace(file))
                {
                    System.IO.File.WriteAllText(file, xml, System.Text.Encoding.UTF8);
                    var owner = OwnerHandle();
                    var ack = false;
                    // The main window handle is passed as owner; when Submit leaves ack false, the
                    // local file is released.
                    support.Submit(path, file, owner, Librarian.SubmitType.Save, ref ack);
                    if (!ack) support.Release(file);
                }
            }
            else
            {
                System.IO.File.WriteAllText(path, xml, System.Text.Encoding.UTF8);
            }
        }

        // Kept out of WriteAsXml, so a local export compiles where no WPF runtime is present (Mono).
        private static IntPtr OwnerHandle()
        {
            return new System.Windows.Interop.WindowInteropHelper(Application.Current.MainWindow).Handle;
        }

        private string ToXml()
        {
            // Serializes this collection object, not DataSet, which is marked XmlIgnore.
            return Framework.Serialization.Serializer.ToString(this);
        }

        private void UpdateNotify()
        {
            if (NotifyListChanged != null)
            {
                NotifyListChanged.Invoke();
            }
        }

        #endregion Methods

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes one object per message in list order, oldest first.
            foreach (IIntegrationMessage message in _messageDataSet)
            {
                Framework.Serialization.Serializer.WriteObject(writer, message);
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // The collection can be exported but not read back; any deserialization attempt
            // throws.
            throw new NotSupportedException();
        }

        #endregion IXmlSerializable Members
    }
}
