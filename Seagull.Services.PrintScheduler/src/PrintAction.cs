using System;
using System.Net.Sockets;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>
    /// An action run on the print scheduler service: Run submits the task, then polls the service every
    /// PollingSleepTime until the task is finished and fetches its result. A failure to reach the service gives an
    /// Error result whose Exception is the communication exception.
    /// </summary>
    public abstract class PrintAction
    {
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private System.Threading.Tasks.Task _run = System.Threading.Tasks.Task.FromResult(0);

        protected PrintAction()
        {
            ID = Guid.NewGuid();
            PollingSleepTime = TimeSpan.FromSeconds(1);
        }

        public Guid ID { get; set; }

        public string Name { get; set; }

        /// <summary>The print server; blank means the app setting ServiceSettings.DefaultServerName.</summary>
        public string ServerName { get; set; }

        /// <summary>The service's port; zero means the app setting ServiceSettings.DefaultPort.</summary>
        public int PortNumber { get; set; }

        public string InstanceName { get; set; }

        /// <summary>Lets the service act as the caller; otherwise it may only identify the caller.</summary>
        public bool UseImpersonation { get; set; }

        public bool IsInteractiveTask { get; set; }

        public string InteractiveUserName { get; set; }

        public int MaximumRetriesOnEngineFailure { get; set; }

        public bool TreatErrorMessagesAsFailure { get; set; }

        public TimeSpan PollingSleepTime { get; set; }

        public PrintSchedulerResults Result { get; private set; }

        /// <summary>Submits the task and goes on polling for its result in the background.</summary>
        public void Run(CancellationToken cancel)
        {
            var token = CancellationTokenSource.CreateLinkedTokenSource(cancel, _cancel.Token).Token;
            Guid id = Guid.Empty;
            try
            {
                using (var client = CreateClient())
                {
                    PrintSchedulerResponse response = Submit(client);
                    if (response.ID == Guid.Empty)
                    {
                        var result = CreateResult();
                        result.Fill(response, null);
                        result.Exception = result.Exception ?? new ActionException(string.Format("The print scheduler did not accept the task {0}.", Name ?? ID.ToString()));
                        Result = result;
                        return;
                    }
                    id = response.ID;
                }
            }
            catch (Exception ex)
            {
                Result = Failed(ex);
                return;
            }
            _run = System.Threading.Tasks.Task.Run(() => Poll(id, token));
        }

        /// <summary>Waits up to the given milliseconds (-1 for ever) for the result; false when the time ran out.</summary>
        public bool Wait(int millisecondsTimeout)
        {
            return _run.Wait(millisecondsTimeout);
        }

        /// <summary>Waits for the result; a cancellation cancels the task and waits for its Cancelled result.</summary>
        public void Wait(CancellationToken cancel)
        {
            try
            {
                _run.Wait(cancel);
            }
            catch (OperationCanceledException)
            {
                Cancel();
                _run.Wait();
            }
        }

        /// <summary>Stops polling and removes the task from the service, which aborts it when it is not finished.</summary>
        public void Cancel()
        {
            _cancel.Cancel();
        }

        protected PrintSchedulerResults RunAndWait()
        {
            Run(CancellationToken.None);
            Wait(Timeout.Infinite);
            return Result;
        }

        protected abstract PrintSchedulerResults CreateResult();

        /// <summary>Submits the task; the response's ID names it for the other calls.</summary>
        protected abstract PrintSchedulerResponse Submit(IPrintSchedulerService service);

        /// <summary>Gets the finished task's result.</summary>
        protected abstract PrintSchedulerResults Fetch(IPrintSchedulerService service, Guid id);

        /// <summary>The service's task of this action with the settings every action shares.</summary>
        protected T CreateTask<T>() where T : PrintSchedulerTask, new()
        {
            return new T
            {
                ID = ID.ToString(),
                Name = Name,
                TreatErrorMessagesAsFailure = TreatErrorMessagesAsFailure,
                MaximumRetriesOnEngineFailure = MaximumRetriesOnEngineFailure,
                IsInteractiveTask = IsInteractiveTask,
                InteractiveUserName = InteractiveUserName
            };
        }

        private PrintSchedulerServiceClient CreateClient()
        {
            return PrintSchedulerServiceClient.CreateClient(ServerName, PortNumber, InstanceName,
                UseImpersonation ? TokenImpersonationLevel.Impersonation : TokenImpersonationLevel.Identification);
        }

        private void Poll(Guid id, CancellationToken cancel)
        {
            try
            {
                using (var client = CreateClient())
                {
                    while (PrintSchedulerResults.ToActionStatus(client.GetTaskStatus(id)) == ActionStatus.Pending)
                    {
                        if (cancel.WaitHandle.WaitOne(PollingSleepTime))
                        {
                            client.RemoveTask(id);
                            Result = CreateResult();
                            Result.Status = ActionStatus.Cancelled;
                            return;
                        }
                    }
                    Result = Fetch(client, id);
                    client.RemoveTask(id);
                }
            }
            catch (Exception ex)
            {
                Result = Failed(ex);
            }
        }

        /// <summary>
        /// An Error result with the exception and its message. A refused connection is reported as WCF reports it on
        /// Windows, as an EndpointNotFoundException, which is what callers look for when the service is not running.
        /// </summary>
        private PrintSchedulerResults Failed(Exception ex)
        {
            if (ex is SocketException)
            {
                ex = new EndpointNotFoundException(string.Format("Could not connect to the print scheduler: {0}", ex.Message), ex);
            }
            var result = CreateResult();
            result.Status = ActionStatus.Error;
            result.Exception = ex;
            result.Messages.Add(new ActionMessage { Category = "PrintAction", Severity = ActionMessage.MessageSeverity.Error, Text = ex.Message });
            return result;
        }
    }
}
