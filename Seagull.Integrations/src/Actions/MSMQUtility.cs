/*
 * Helpers for MSMQ queues: path conversion, queue creation and deletion, sending, and cancellable
 * receiving. FormatName paths are turned into plain queue paths by regex, and those plain paths
 * drive the local-versus-remote check and the existence checks. Sends pick XML or plain-text
 * formatting and use a transaction when the queue itself is transactional. An acknowledging send
 * names a per-machine admin queue as the administration queue and then polls it for the
 * acknowledgement. Receives wait on the async handle and the cancel token together, so a blocked
 * read can be abandoned when cancellation is requested.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Messaging;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Seagull.Integrations.Actions
{
    internal static class MSMQUtility
    {
        /// <summary>
        /// Private admin queue on the local machine, shared by every acknowledging send for its
        /// delivery reports.
        /// </summary>
        private static readonly string _adminPath;

        static MSMQUtility()
        {
            string machineName = @".";
            // If the machine name can't be read, the path falls back to ".", which MSMQ treats as
            // the local machine.
            try { machineName = Environment.MachineName; }
            catch { }

            _adminPath = string.Format(@"{0}\private$\intergrationadmin", machineName);
        }

        /// <summary>
        /// Answer a regex string based on the format to search for.
        /// </summary>
        /// <param name="format">'Direct=', 'Direct=OS:' or 'Private='</param>
        private static string GetFormatNameMatchPattern(string format)
        {
            // QueuePath captures the queue name; each optional group matches its suffix only at
            // the end of the string, for example ";JOURNAL".
            return string.Format(@"FormatName:\s*{0}\s*(?'QueuePath'[a-zA-Z_0-9-\\$\.]*)(?'Journal'\s*;\s*JOURNAL$)?(?'Deadletter'\s*;\s*DEADLETTER$)?(?'XactDeadletter'\s*;\s*DEADXACT$)?", format);
        }

        private static void WaitAsyncResult(IAsyncResult asyncResult, CancellationToken cancelToken)
        {
            // Returns as soon as either handle is signalled; if cancellation came first, the next
            // line throws OperationCanceledException and the pending async call is left as it is.
            WaitHandle.WaitAny(new WaitHandle[] { cancelToken.WaitHandle, asyncResult.AsyncWaitHandle });
            cancelToken.ThrowIfCancellationRequested();
        }
        private static Message ReceiveNonTransactionalMessage(MessageQueue messageQueue, CancellationToken cancelToken)
        {
            IAsyncResult ar = messageQueue.BeginReceive();
            WaitAsyncResult(ar, cancelToken);
            return messageQueue.EndReceive(ar);
        }
        private static Message ReceiveTransactionalMessage(MessageQueue messageQueue, CancellationToken cancelToken)
        {
            // Exclusive receive keeps other readers from taking the message between the peek below
            // and the blocking Receive.
            if (!messageQueue.DenySharedReceive)
                throw new ArgumentException("DenySharedReceive should be set 'true'");
            // The peek only waits until a message is present or cancellation is requested; the
            // message itself is taken inside the transaction so a failed receive is rolled back.
            IAsyncResult ar = messageQueue.BeginPeek();
            WaitAsyncResult(ar, cancelToken);
            messageQueue.EndPeek(ar);

            Message receivedMessage = null;
            using (MessageQueueTransaction tran = new MessageQueueTransaction())
            {
                tran.Begin();
                try
                {
                    receivedMessage = messageQueue.Receive(tran);
                    tran.Commit();
                }
                catch
                {
                    tran.Abort();
                    throw;
                }
            }
            return receivedMessage;
        }

        internal static string ConvertToQueuePath(string path)
        {
            // Paths without a FormatName prefix are returned unchanged, for example "srv\q1".
            if (!path.StartsWith("FormatName:", StringComparison.OrdinalIgnoreCase))
                return path;
            List<string> formatStrings = new List<string>();
            // Direct=OS must be tried before Direct=, because the character class excludes ':'.
            // With "FormatName:DIRECT=OS:srv\q" the Direct= pattern would capture only "OS", split
            // into one part and return null.
            formatStrings.Add(GetFormatNameMatchPattern(@"Direct\s*=\s*OS\s*:"));
            formatStrings.Add(GetFormatNameMatchPattern(@"Direct\s*=\s*"));
            formatStrings.Add(GetFormatNameMatchPattern(@"Private\s*=\s*"));

            foreach (string format in formatStrings.ToArray())
            {
                var match = Regex.Match(path, format, RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    string queuePath = match.Groups["QueuePath"].Value;
                    if (!string.IsNullOrWhiteSpace(match.Groups["Journal"].Value))
                        queuePath += @"\Journal$";
                    if (!string.IsNullOrWhiteSpace(match.Groups["Deadletter"].Value))
                        queuePath += @"\Deadletter$";
                    if (!string.IsNullOrWhiteSpace(match.Groups["XactDeadletter"].Value))
                        queuePath += @"\XactDeadletter$";
                    // Drops the SYSTEM$ level. For example,
                    // "FormatName:DIRECT=OS:srv\SYSTEM$;DEADLETTER" becomes
                    // "srv\SYSTEM$\Deadletter$" and then "srv\Deadletter$".
                    queuePath = Regex.Replace(queuePath, Regex.Escape(@"SYSTEM$\"), "", RegexOptions.IgnoreCase);
                    string[] strs = queuePath.Split('\\');
                    // Only two or three parts are accepted: machine\queue, or
                    // machine\queue\suffix.
                    if (strs.Length < 2 || strs.Length > 3)
                        return null;
                    if (Regex.Match(format, @"Private", RegexOptions.IgnoreCase).Success)
                        queuePath = queuePath.Insert(queuePath.IndexOf("\\") + 1, @"private$\");
                    return queuePath;
                }
            }
            return null;
        }

        internal static string ConvertToDirectOSFormatName(string path)
        {
            // For example, "srv\q1" gives "FormatName:DIRECT=OS:srv\q1"; a path that can't be
            // converted leaves nothing after the colon.
            return string.Format("FormatName:DIRECT=OS:{0}", ConvertToQueuePath(path));
        }

        internal static bool IsRemoteQueue(string path)
        {
            string queuePath = ConvertToQueuePath(path);
            if (string.IsNullOrWhiteSpace(queuePath))
                throw new ArgumentException(string.Format("Invalid path '{0}'", path));
            var machineName = queuePath.Split('\\')[0];
            // A queue counts as local when its machine part is "." or matches this machine's name,
            // ignoring case. For example, "SRV\q" on machine "srv" is local.
            return machineName != @"." && !string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);

        }

        internal static void CreateAdminQueue()
        {
            if (MessageQueue.Exists(_adminPath))
                using (MessageQueue queue = new MessageQueue(_adminPath))
                {
                    // The admin queue is rebuilt when it is transactional or not readable, because
                    // acknowledgements are read from it without a transaction.
                    if (queue.Transactional || !queue.CanRead)
                    {
                        MessageQueue.Delete(_adminPath);
                        CreateMessageQueue(_adminPath, false);
                    }
                }
            else
                CreateMessageQueue(_adminPath, false);
        }

        internal static MessageQueue OpenMessageQueue(string path)
        {
            // Not shared-deny-receive, no connection cache: the two-argument form, which Mono's System.Messaging also has.
            return new MessageQueue(path, false);
        }
        internal static bool IsWritable(string path)
        {
            using (MessageQueue queue = OpenMessageQueue(path))
                try
                {
                    // Any failure while checking write access is reported as not writable.
                    return queue.CanWrite;
                }
                catch
                { return false; }
        }

        internal static bool IsServiceInstalled()
        {
            List<ServiceController> serviceList = new List<ServiceController>(ServiceController.GetServices());
            // The service name is compared exactly, so the case must match "MSMQ".
            return serviceList.Find(service => service.ServiceName == "MSMQ") != null;
        }

        internal static bool IsServiceRunning()
        {
            List<ServiceController> serviceList = new List<ServiceController>(ServiceController.GetServices());
            ServiceController msmq = serviceList.Find(service => service.ServiceName == "MSMQ");
            if (msmq == null)
                return false;
            return msmq.Status == ServiceControllerStatus.Running;
        }

        internal static Message ReceiveMessage(MessageQueue messageQueue, string path, CancellationToken cancelToken, bool transactional)
        {
            try
            {
                // Remote queues are always read without a transaction. If the path can't be
                // parsed, the exception is ignored and the caller's flag stands.
                if (IsRemoteQueue(path))
                    transactional = false;
            }
            catch { }
            if (transactional)
                return ReceiveTransactionalMessage(messageQueue, cancelToken);
            else
                return ReceiveNonTransactionalMessage(messageQueue, cancelToken);
        }
        internal static Message ReceiveMessageIfReadable(MessageQueue messageQueue, string path, CancellationToken cancelToken, bool transactional)
        {
            Task<Message> task = Task.Factory.StartNew<Message>(() =>
            {
                try
                {
                    // An unreadable queue gives null instead of a receive.
                    if (messageQueue.CanRead)
                        return ReceiveMessage(messageQueue, path, cancelToken, transactional);
                    else
                        return null;
                }
                catch
                {
                    // Errors raised while cancellation is pending are turned into a null result.
                    // The passed-in queue is disposed in that case, so the caller must not reuse
                    // it.
                    if (!cancelToken.IsCancellationRequested)
                        throw;
                    messageQueue.Dispose();
                    return null;
                }
            }, cancelToken);
            try
            {
                // Wait throws OperationCanceledException if the token fires while waiting, before
                // the task result is read.
                task.Wait(cancelToken);
                return task.Result;
            }
            catch (AggregateException ex)
            {
                // A single inner exception is rethrown by itself, so callers see the receive error
                // rather than the wrapper.
                if (ex.InnerExceptions.Count == 1)
                    throw ex.InnerExceptions[0];
                throw;
            }
        }

        internal static bool SendAcknowledgingMessage(string path, bool transactional, string body, string lable, bool recoverable, QueueMessageFormat queueMessageFormat, ActionTextEncoding actionTextEncoding, CancellationToken cancelToken, int millisecondsTimeout)
        {
            string guid = "";
            using (MessageQueue queue = OpenMessageQueue(path))
            {
                Message message = new Message(body) { Recoverable = recoverable, Label = lable };
                using (message)
                {
                    // Asks MSMQ to post a reach-queue acknowledgement to the admin queue,
                    // correlated by the sent message's Id.
                    message.AcknowledgeType = AcknowledgeTypes.FullReachQueue;
                    message.AdministrationQueue = new MessageQueue(_adminPath);

                    SendMessage(message, queue, transactional, queueMessageFormat, actionTextEncoding);
                    guid = message.Id;
                }
            }
            using (MessageQueue adminMessageQueue = OpenMessageQueue(_adminPath))
            {
                adminMessageQueue.MessageReadPropertyFilter.CorrelationId = true;
                adminMessageQueue.MessageReadPropertyFilter.Acknowledgment = true;

                Stopwatch sw = Stopwatch.StartNew();
                // Polls about every 300 ms. With a 1000 ms timeout there are roughly four
                // attempts, at about 0, 300, 600 and 900 ms, before false is returned.
                while (sw.ElapsedMilliseconds < millisecondsTimeout)
                {
                    try
                    {
                        // ReceiveByCorrelationId throws InvalidOperationException when no matching
                        // acknowledgement is there yet; that is caught so the loop keeps polling.
                        adminMessageQueue.ReceiveByCorrelationId(guid);
                        return true;
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    // Returns early if cancellation is requested, and the next line then throws.
                    cancelToken.WaitHandle.WaitOne(300);
                    cancelToken.ThrowIfCancellationRequested();
                }
            }
            return false;
        }

        internal static void SendMessage(string path, bool transactional, string body, string lable, bool recoverable, QueueMessageFormat queueMessageFormat, ActionTextEncoding actionTextEncoding)
        {
            using (MessageQueue queue = OpenMessageQueue(path))
            {
                Message message = new Message(body) { Recoverable = recoverable, Label = lable };

                using (message)
                    SendMessage(message, queue, transactional, queueMessageFormat, actionTextEncoding);
            }
        }

        private static void SendMessage(Message message, MessageQueue messageQueue, bool transactional, QueueMessageFormat queueMessageFormat, ActionTextEncoding actionTextEncoding)
        {
            try
            {
                if (queueMessageFormat == QueueMessageFormat.XML)
                    message.Formatter = new XmlMessageFormatter(new string[] { "System.String" });
                else
                    message.Formatter = new PlainTextFormatter(actionTextEncoding.ToSystemTextEncoding());
                // The queue's own Transactional setting overrides the argument. If reading it
                // throws MessageQueueException, the argument is kept and the formatter set above
                // stays.
                transactional = messageQueue.Transactional;
            }
            catch (MessageQueueException)
            { }
            if (transactional)
            {
                MessageQueueTransaction tran = new MessageQueueTransaction();
                tran.Begin();
                try
                {
                    messageQueue.Send(message, tran);
                    tran.Commit();
                }
                catch
                {
                    tran.Abort();
                    throw;
                }
            }
            else
                messageQueue.Send(message);
        }

        internal static void CreateMessageQueue(string path, bool transactional)
        {
            // MessageQueue.Create fails if the queue already exists, so callers check or delete
            // first. Failures while setting permissions are ignored and the queue stays created.
            using (MessageQueue queue = MessageQueue.Create(path, transactional))
                try
                {
                    // Every account may send and read (the admin queue is one per machine, read by each
                    // sender that checks delivery); only the owner may change or delete the queue.
                    queue.SetPermissions(@"Everyone", MessageQueueAccessRights.GenericRead | MessageQueueAccessRights.GenericWrite, AccessControlEntryType.Allow);
                    queue.SetPermissions(@"ANONYMOUS LOGON", MessageQueueAccessRights.WriteMessage, AccessControlEntryType.Allow);
                }
                catch
                { }
        }

        internal static void CreateNewMessageQueue(string path, bool transactional)
        {
            
            if (MessageQueue.Exists(path))
            {
                // An existing queue is deleted, so any messages in it are lost before the queue is
                // recreated with the requested transactional mode.
                DeleteMessageQueue(path);
            }
            CreateMessageQueue(path, transactional);
            
            using (MessageQueue queue = OpenMessageQueue(path))
                try
                {
                    // The same grants are applied again through a newly opened handle, and
                    // failures are again ignored.
                    queue.SetPermissions(@"Everyone", MessageQueueAccessRights.GenericRead | MessageQueueAccessRights.GenericWrite, AccessControlEntryType.Allow);
                    queue.SetPermissions(@"ANONYMOUS LOGON", MessageQueueAccessRights.WriteMessage, AccessControlEntryType.Allow);
                }
                catch
                { }
        }

        internal static void DeleteMessageQueue(string path)
        {
            // Existence is checked on the converted queue path, while the delete below uses the
            // path as given. Permission reset failures don't stop the delete.
            if (MessageQueue.Exists(ConvertToQueuePath(path)))
            {
                try
                {
                    using (MessageQueue queue = OpenMessageQueue(path))
                        queue.ResetPermissions();
                }
                catch
                { }
                MessageQueue.Delete(path);
            }
        }
    }
}
