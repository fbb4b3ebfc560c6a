namespace Seagull.Framework.Threading
{
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// First-in first-out queue between threads. MessageAvailable stays signalled while the queue
    /// holds messages, so a thread waiting on it wakes once per message it can receive.
    /// </summary>
    public class ThreadMessageQueue<T>
    {
        private readonly Queue<T> _messages = new Queue<T>();
        private readonly ManualResetEvent _messageAvailable = new ManualResetEvent(false);

        public WaitHandle MessageAvailable
        {
            get { return _messageAvailable; }
        }

        public void Send(T message)
        {
            lock (_messages)
            {
                _messages.Enqueue(message);
                _messageAvailable.Set();
            }
        }

        /// <summary>
        /// Returns the oldest message, or the default value when the queue is empty.
        /// </summary>
        public T Receive()
        {
            lock (_messages)
            {
                if (_messages.Count == 0)
                    return default(T);

                T message = _messages.Dequeue();
                if (_messages.Count == 0)
                    _messageAvailable.Reset();
                return message;
            }
        }

        public void Clear()
        {
            lock (_messages)
            {
                _messages.Clear();
                _messageAvailable.Reset();
            }
        }
    }
}
