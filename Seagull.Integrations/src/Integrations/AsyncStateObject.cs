/*
 * Holds the state shared between a Begin/End stream operation and the thread waiting for it. The
 * callbacks expect this object as the async state, with the stream in AsyncObject. They end the
 * operation, store the read count or any exception, and signal FinishedEvent in every case.
 * WaitAsyncMethod blocks until that event fires, cancellation is signalled or the timeout passes,
 * optionally runs an abort action, and then throws for cancellation, timeout or the stored
 * exception, in that order.
 */
using System;
using System.Threading;
using System.IO;
using Seagull.Integrations.Properties;

namespace Seagull.Integrations.Integrations {
    #region AsyncStateObject

    /// <summary>
    /// This class holds the state shared between an asynchronous call and the code waiting for it.
    /// </summary>
    internal class AsyncStateObject : IDisposable {

        internal AsyncStateObject(bool IsReturn) {
            this.IsReturnObject = IsReturn;
        }

        internal AsyncStateObject(bool IsReturn, Object obj) : this(IsReturn) {
            this.AsyncObject = obj;
        }

        public void Dispose() {
        }

        internal Boolean IsReturnObject {
            get;
            set;
        }

        internal Object ReturnObject {
            get;
            set;
        }

        internal Exception CaughtException {
            get;
            set;
        }

        internal Object AsyncObject {
            get;
            set;
        }

        /// <summary>
        /// Manual-reset, so once set it stays signalled for every later wait until IsFinished is
        /// set to false.
        /// </summary>
        private EventWaitHandle _finishedEvent = new ManualResetEvent(false);
        internal EventWaitHandle FinishedEvent {
            get {
                return _finishedEvent;
            }
        }

        /// <summary>
        /// Reading polls the event with a zero timeout and never blocks; assigning true or false
        /// sets or resets it.
        /// </summary>
        internal Boolean IsFinished {
            get {
                return _finishedEvent.WaitOne(0);
            }
            set {
                if (value) {
                    _finishedEvent.Set();
                }
                else {
                    _finishedEvent.Reset();
                }
            }
        }

        /// <summary>
        /// WaitAny returns 0 when the operation finished, 1 when cancellation was signalled first,
        /// or WaitTimeout. Any non-zero result runs abortAction, and exceptions from that action
        /// are discarded.
        /// </summary>
        internal static void WaitAsyncMethod(AsyncStateObject asyncState, Int32 timeout, CancellationToken cancelToken, Action abortAction = null) {
            var ret = WaitHandle.WaitAny(new WaitHandle[] { asyncState.FinishedEvent, cancelToken.WaitHandle }, timeout);
            try {
                if (ret != 0 && abortAction != null) {
                    abortAction();
                }
            }
            catch {
            }
            finally {
                // A cancellation request wins even if the operation finished; after it come
                // timeout, then the callback's stored exception. For example, ret 0 with no
                // request and no stored exception returns normally.
                cancelToken.ThrowIfCancellationRequested();
                if (ret == WaitHandle.WaitTimeout) {
                    throw new TimeoutException("WaitAsyncMethod");
                }
                if (asyncState.CaughtException != null) {
                    throw asyncState.CaughtException;
                }
            }
        }

        #region Callback

        /// <summary>
        /// AsyncCallback method called by Begin{Method} in ReadStream.
        /// </summary>
        /// <param name="ar">Entity object for asynchronous processing</param>
        internal static void ReadStreamAsyncCallback(IAsyncResult ar) {
            AsyncStateObject stateObj = (AsyncStateObject)ar.AsyncState;
            Stream asyncObj = (Stream)stateObj.AsyncObject;
            try {
                // EndRead's byte count, 0 at end of stream, is boxed into ReturnObject.
                stateObj.ReturnObject = asyncObj.EndRead(ar);
            }
            catch (Exception ex) {
                stateObj.CaughtException = ex;
            }
            finally {
                // Signalled in finally, so a waiter wakes whether EndRead succeeded or threw.
                stateObj.IsFinished = true;
            }
        }

        internal static void WriteStreamAsyncCallback(IAsyncResult ar) {
            AsyncStateObject stateObj = (AsyncStateObject)ar.AsyncState;
            Stream asyncObj = (Stream)stateObj.AsyncObject;
            try {
                // Write returns nothing, so only a failure is recorded before the event is set.
                asyncObj.EndWrite(ar);
            }
            catch (Exception ex) {
                stateObj.CaughtException = ex;
            }
            finally {
                stateObj.IsFinished = true;
            }
        }

        #endregion
    }

    #endregion
}
