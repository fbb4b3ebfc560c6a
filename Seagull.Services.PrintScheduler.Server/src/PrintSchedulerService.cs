/*
 * Hosts a WCF print scheduling service as a single shared instance that turns BarTender print,
 * batch, command-line, format-inspection and image-export requests into print-server tasks on one
 * TaskManager. Each submit method first checks the installed edition. Most then validate the
 * request, build the automation task inside an impersonation context, call Start if no engine is
 * alive, queue the task and register it in the task collection, returning the Guid from that
 * registration. The matching Get methods look the Guid up again, refresh the status and copy
 * exceptions and engine messages back onto the caller's contract object. Start and Stop configure
 * and control the engines from the service settings under a static lock and a static running flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.Xml;
using Seagull.BarTender.Print;
using Seagull.BarTender.Print.Attributes;
using Seagull.BarTender.PrintServer;
using Seagull.BarTender.PrintServer.RestartSchedule;
using Seagull.BtSystem.Support;
using Seagull.Framework.Extensions;
using Seagull.Repository;
using Seagull.Services.PrintScheduler.Contracts;
using Seagull.Services.PrintScheduler.Contracts.Exceptions;
using Seagull.Services.PrintScheduler.Server.Data;
using Message = Seagull.BarTender.Print.Message;
using Tasks = Seagull.BarTender.PrintServer.Tasks;

namespace Seagull.Services.PrintScheduler.Server
{
    #region PrintSchedulerService class

    /// <summary>
    /// Application Scope
    /// Concurrency Mode matches client side behavior
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class PrintSchedulerService : IPrintSchedulerService
    {
        #region Local Fields
        /// <summary>
        /// Static, so one logger is shared by every instance in the process; with a single instance
        /// and multiple concurrency, calls run at the same time and their log entries may
        /// interleave.
        /// </summary>
        private static Framework.Logging.Log _log = new Framework.Logging.Log();
        /// <summary>
        /// Static flag read and written only under _lock in Start and Stop; Start acts only while
        /// it is false and Stop only while it is true, and being static it is shared by instances
        /// built with either constructor.
        /// </summary>
        private static bool _running = false;
        /// <summary>
        /// Set only by the two-argument constructor; in Start it chooses between giving the engines
        /// a parent window and giving them a desktop heap size, and it also gates the console
        /// engine-visibility option.
        /// </summary>
        private bool _runningInConsole = false;
        /// <summary>
        /// Static lock that serializes Start and Stop; the submit, query and removal methods run
        /// without it.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Initialized from both constructors through InitializeLogging, which discards any
        /// failure.
        /// </summary>
        private Seagull.Framework.Logging.LoggerConfiguration _logConfiguration = new Seagull.Framework.Logging.LoggerConfiguration();
        /// <summary>
        /// Owns the engines, their restart schedule and the task queue; every queued task goes
        /// through TaskQueue.QueueTask and every abort through AbortTask.
        /// </summary>
        private TaskManager _taskManager = new TaskManager();
        /// <summary>
        /// Keyed by the Guid that Add returns, pairing each automation task with the contract
        /// object the caller sent; the Get methods, GetTaskStatus and RemoveTask all look tasks up
        /// here, so a task queued without Add cannot be polled.
        /// </summary>
        private PrintSchedulerTaskCollection _printTaskCollection = new PrintSchedulerTaskCollection();
        private PrintSchedulerDb _printDb = new PrintSchedulerDb();

        /// <summary>
        /// IntPtr.Zero means no window was supplied; Start then falls back to the current process's
        /// main window when running in a console.
        /// </summary>
        private IntPtr _parentWindow = IntPtr.Zero;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintSchedulerService"/> class.
        /// </summary>
        public PrintSchedulerService()
        {
            // Logging is set up before any other member can log; a failure here is swallowed, so
            // construction itself does not fail on it.
            this.InitializeLogging();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrintSchedulerService"/> class.
        /// </summary>
        public PrintSchedulerService(bool runInConsole, IntPtr parentWindow)
        {
            // Both values are only stored here and take effect on the next Start, which reads them
            // while building the engine settings.
            this._runningInConsole = runInConsole;
            this._parentWindow = parentWindow;
            this.InitializeLogging();
        }

        #endregion // Constructor(s)

        #region IPrintSchedulerService Members

        /// <summary>
        /// Start Service
        /// </summary>
        public void Start()
        {
            // Serializes concurrent Start calls, including the implicit ones the submit methods
            // make when no engine is alive, so only one caller at a time builds and starts the
            // engines.
            lock (_lock)
            {
                // A second Start while already running returns without doing anything; _running is
                // set only after the engines start, so a failed start leaves it false and a later
                // call tries again.
                if (_running == false)
                {
                    // Settings are read anew on each start, and the engine count, cache limits,
                    // scaling and idle shutdown below all come from this one snapshot.
                    var settings = new ServiceSettings();
                    var numberOfEngines = settings.PrintEngine.NumberOfPrintEngines;
                    var isRecoverableQueue = settings.PrintEngine.Recoverable;
                    var queueName = settings.PrintEngine.RecoverableQueueName;
                    // Cache and scaling options are copied first; the window or desktop heap
                    // choice is added afterward depending on how the service is hosted.
                    var engineSettings = new EngineSettings
                    {
                        OpenDocumentLimit = settings.Cache.OpenDocumentLimit,
                        OpenDocumentIdleTime = settings.Cache.OpenDocumentIdleTime,
                        OpenDocumentRefreshTime = settings.Cache.OpenDocumentRefreshTime,
                        StartOnDemand = settings.PrintEngine.StartOnDemand,
                        DynamicEngineScaling = settings.PrintEngine.DynamicEngineScaling,
                        MaxDynamicEngines = settings.PrintEngine.MaxDynamicEngines,
                        IdleShutdownTimeout = settings.PrintEngine.IdleShutdownTimeout
                    };


                    // A console host hands the engines a parent window handle; otherwise only the
                    // configured desktop heap size is set, cast to uint.
                    if (this._runningInConsole)
                    {
                        if (this._parentWindow == IntPtr.Zero)
                        {
                            // Refresh discards the information the Process object has cached, so
                            // MainWindowHandle is read now; a process with no main window yields
                            // IntPtr.Zero here.
                            var currentProcess = Process.GetCurrentProcess();
                            currentProcess.Refresh();
                            engineSettings.ParentWindow = currentProcess.MainWindowHandle;
                        }
                        else
                            engineSettings.ParentWindow = this._parentWindow;
                    }
                    else
                        engineSettings.DesktopHeapSize = (uint) settings.PrintEngine.DesktopHeap;


                    // The recoverable queue is switched on only when it is enabled and has a
                    // non-empty name; otherwise the queue's Recoverable setting is left untouched.
                    if (isRecoverableQueue && String.IsNullOrEmpty(queueName) == false)
                    {
                        this._taskManager.TaskQueue.Recoverable = true;
                        this._taskManager.TaskQueue.RecoverableQueueName = settings.PrintEngine.RecoverableQueueName;
                    }

                    // The restart schedule is configured before the engines start, so they start
                    // under it.
                    this.SetRestartSchedule(settings);

                    _log.Info(1000, Properties.PrintingResources.Msg_StartEngines,
                                numberOfEngines.ToString());
                    // A RecoverableQueueException leads to one retry without the recoverable
                    // queue; any other failure is logged and Start returns with _running still
                    // false.
                    try
                    {
                        this._taskManager.Start(numberOfEngines, engineSettings);
                    }
                        // Trap this exception and try again. This signifies that the queue service is running but it is owned by another process. 
                    catch (RecoverableQueueException)
                    {
                        // Recoverable is turned off before retrying so the second start uses a
                        // plain queue; this call takes only the engine count, and an exception
                        // thrown by it leaves Start.
                        this._taskManager.TaskQueue.Recoverable = false;
                        this._taskManager.Start(numberOfEngines);
                    }
                    catch (Exception ex)
                    {
                        // Only the message text is logged; the caller of Start gets no exception
                        // and can see the outcome only through GetPrintServiceInfo or later calls.
                        _log.Error(Properties.PrintingResources.Msg_ErrorStartingEngines,
                                   ex.Message);
                        return;
                    }

                    // True only in a console host whose configuration names an engine visibility
                    // other than None; each link of the chain is null-checked, so missing console
                    // options simply turn the feature off.
                    var consoleEngineVisibility = this._runningInConsole &&
                                                  settings.ConfigurationSettings != null &&
                                                  settings.ConfigurationSettings.ConsoleOptions != null &&
                                                  settings.ConfigurationSettings.ConsoleOptions.EngineVisibility !=
                                                  EngineVisibility.None;

                    // Engines are walked only when at least one per-engine option applies.
                    if (settings.Recovery.TerminateAndRestartUnresponsivePrintEngine ||
                         consoleEngineVisibility)
                    {
                        foreach (var engine in this._taskManager.TaskEngines)
                        {
                            if (settings.Recovery.TerminateAndRestartUnresponsivePrintEngine)
                            {
                                // Positive milliseconds become the responsive timeout, for example
                                // 30000 gives 30 seconds; -1 maps to a TimeSpan of minus one tick;
                                // 0 or any other negative value leaves the engine's timeout
                                // unchanged.
                                if (settings.Recovery.TimeBeforeRestartMilliseconds > 0)
                                    engine.ResponsiveTimeout =
                                        TimeSpan.FromMilliseconds(settings.Recovery.TimeBeforeRestartMilliseconds);
                                else if (settings.Recovery.TimeBeforeRestartMilliseconds == -1)
                                    engine.ResponsiveTimeout = new TimeSpan(-1);
                            }

                            // The configured visibility is translated to the engine's
                            // VisibleWindows value and applied to each engine.
                            if (consoleEngineVisibility)
                                engine.VisibleWindows =
                                    this.GetBTVisibleWindowsEnumeration(settings.ConfigurationSettings.ConsoleOptions.
                                                                                EngineVisibility);
                        }
                    }
                    // Reached only after a successful start, including the retry path.
                    _running = true;
                }
            }
        }

        /// <summary>
        /// Stop Service
        /// </summary>
        public void Stop(int timeout, bool forceTerminate)
        {
            lock (_lock)
            {
                // Stopping an already stopped service does nothing, so Stop can be called
                // repeatedly.
                if (_running == true)
                {
                    _log.Info(1001, Properties.PrintingResources.Msg_StopEngines);
                    // timeout and forceTerminate are handed straight to the task manager; clearing
                    // _running afterward lets a later Start read the settings and start the
                    // engines again.
                    this._taskManager.Stop(timeout, forceTerminate);
                    _running = false;
                }
            }
        }

        /// <summary>
        /// Go through the process of processing a print task
        /// </summary>
        /// <param name="commandLineRequest"></param>
        /// <returns></returns>
        public CommandLineTaskResponse ProcessCommandLine(CommandLineTaskRequest commandLineRequest)
        {
            // The edition is checked before anything else; a failing check returns the edition
            // message with no id instead of throwing.
            if (!IsValidEdition())
            {
                return new CommandLineTaskResponse {ExceptionMessage = Properties.PrintingResources.Msg_EditionRequirement};
            }
            // The command line is wrapped as given in a print-server task; no impersonation
            // context is used and the task is not registered in _printTaskCollection.
            var task = new Seagull.BarTender.PrintServer.Tasks.PrintCommandLineTask(commandLineRequest.CommandLine);
            // Engines are started lazily: when none is alive Start is called, and Start itself
            // does nothing while _running is true.
            if (!AnyAliveEngines())
            {
                this.Start();
            }

            this._taskManager.TaskQueue.QueueTask(task);
            // The returned id is always Guid.Empty, so a command-line task cannot be queried or
            // removed through the id-based methods.
            return new CommandLineTaskResponse {ID = System.Guid.Empty};
        }

        /// <summary>
        /// Submit a BarTender Batch to execute
        /// </summary>
        /// <param name="btBatch"></param>
        /// <returns></returns>
        public BtBatchTaskResponse SubmitBtBatch(BtBatchTaskRequest request)
        {
            var btBatch = request.BtBatchTask;
            if (!IsValidEdition())
            {
                return new BtBatchTaskResponse {ExceptionMessage = Properties.PrintingResources.Msg_EditionRequirement};
            }
            // SubmitBtBatch only guards the edition; validation and queuing live in QueueBtBatch,
            // which, being internal, other code in the assembly can call without that check.
            return QueueBtBatch(btBatch);
        }

        /// <summary>
        /// Queues the batch; SubmitBtBatch calls it once the edition allows it.
        /// </summary>
        internal BtBatchTaskResponse QueueBtBatch(PrintSchedulerBTXMLTask btBatch)
        {
            // A null batch yields an error response with an empty id instead of an exception.
            if (btBatch == null)
                return new BtBatchTaskResponse {ExceptionMessage = "No batch task defined", ID = System.Guid.Empty};

            // The context stays open until the task is queued and registered; its IsImpersonating
            // value decides whether an identity is captured for the task.
            using (var context = new ImpersonationContext())
            {
                try
                {

                    // create a XMLScriptTask object
                    var task = new Tasks.XMLScriptTask(btBatch.XMLScript, XMLSourceType.Direct);
                    // The script text is handed over with XMLSourceType.Direct, and the contract's
                    // options are then copied one by one onto the automation task, so any new
                    // contract option must be copied here as well.
                    task.CloseFormatsAfterCompletion = btBatch.CloseDocumentsAfterCompletion;

                    // new item
                    task.TreatErrorMessagesAsFailure = btBatch.TreatErrorMessagesAsFailure;
                    task.ID = btBatch.ID;
                    task.Name = btBatch.Name;
                    task.MaximumRetriesOnEngineFailure = btBatch.MaximumRetriesOnEngineFailure;
                    task.IsInteractiveTask = btBatch.IsInteractiveTask;
                    task.InteractiveUserName = btBatch.InteractiveUserName;
                    // While a thread is impersonating, WindowsIdentity.GetCurrent returns the
                    // impersonated identity, and that is stored on the task; without impersonation
                    // the task gets null.
                    task.Identity = context.IsImpersonating ? System.Security.Principal.WindowsIdentity.GetCurrent() : null;

                    // Same lazy start as the other submit methods, run before the task reaches the
                    // queue.
                    if (!AnyAliveEngines())
                    {
                        this.Start();
                    }

                    // The id returned to the caller comes from Add, not from btBatch.ID, and is
                    // the one GetBtBatchTask and RemoveTask expect.
                    this._taskManager.TaskQueue.QueueTask(task);
                    var taskId = this._printTaskCollection.Add(task, btBatch);

                    var response = new BtBatchTaskResponse {ID = taskId};
                    response.BtBatchTask = btBatch;
                    return response;
                }
                catch (Exception ex)
                {
                    // Any failure while building or queuing is logged and returned as the
                    // flattened message with an empty id, so the caller receives a response, not a
                    // fault.
                    _log.Error(ex.FlattenMessage());
                    return new BtBatchTaskResponse { ExceptionMessage = ex.FlattenMessage(), ID = System.Guid.Empty };
                }
            }
        }


        /// <summary>
        /// Get the status of the source task.  If returned, fill with information pertaining to the messages
        /// </summary>
        /// <param name="guid"></param>
        public BtBatchTaskResponse GetBtBatchTask(System.Guid id)
        {
            var result = new BtBatchTaskResponse();
            // The id must map to a batch contract object; any other task type yields an error
            // response that carries the requested id.
            var serviceTask = this._printTaskCollection.GetServiceTask(id) as PrintSchedulerBTXMLTask;
            if (serviceTask == null)
            {
                return new BtBatchTaskResponse
                {
                    ExceptionMessage = string.Format("The task associated with {0} id is not a Batch task", id.ToString()),
                    ID = id
                };
            }


            // The paired automation task must be an XMLScriptTask; a mismatch also returns an
            // error response rather than throwing.
            var task = this._printTaskCollection.GetAutomationTask(id) as Tasks.XMLScriptTask;
            if (task == null)
            {
                return new BtBatchTaskResponse { ExceptionMessage = "BtBatchTask was not associated with a XmlScriptTask.  Something very wrong has occurred.", ID = id };
            }

            // communicate an exception if it was created...
            if (task.Exception != null)
            {
                result.ExceptionMessage = task.Exception.Message;
                // A PrintEngineException also supplies a numeric error id, which is converted by
                // value into the contract's error-code enum.
                if (task.Exception is PrintEngineException)
                {
                    var cast = task.Exception as PrintEngineException;
                    result.PrintEngineExceptionErrorCode = (Contracts.PrintEngineExceptionErrorCode)cast.ErrorId;
                }
            }
            // Status, XML response and messages are written onto the stored contract object
            // itself, so each call refreshes the same object earlier calls returned.
            serviceTask.PrintStatus = this.GetTaskStatus(id);
            serviceTask.XmlResponse = task.XMLResponse;
            // Messages are cleared before being copied from the task, so polling repeatedly does
            // not duplicate them.
            serviceTask.Response.Clear();

            // fill in the messages...
            foreach (Message m in task.Messages)
            {
                // Severity is converted by numeric value into the contract enum; category, id and
                // text are copied unchanged.
                var messageResult = new PrintSchedulerTaskMessage
                                        {
                                            Category = m.Category,
                                            ID = m.ID,
                                            Severity = (Contracts.MessageSeverity)m.Severity,
                                            Text = m.Text
                                        };
                serviceTask.Response.Add(messageResult);
            }
            // The response returns the stored contract object together with the id that was asked
            // for.
            result.BtBatchTask = serviceTask;
            result.ID = id;
            return result;
        }

        /// <summary>
        /// Get the status of the source task.  If returned, fill with information pertaining to the messages
        /// </summary>
        /// <param name="guid"></param>
        public PrintTaskResponse GetPrintTask(System.Guid id)
        {
            var result = new PrintTaskResponse();
            // Unlike GetBtBatchTask, an id that does not map to a print contract object raises an
            // exception instead of returning an error response.
            var serviceTask = this._printTaskCollection.GetServiceTask(id) as PrintSchedulerPrintTask;
            if (serviceTask == null)
            {
                throw new Exception(string.Format("The task associated with {0} id is not a Print task", id.ToString()));
            }

            // Status is set before the automation task is examined, so it is refreshed even when
            // the paired task is not a PrintLabelFormatTask.
            serviceTask.PrintStatus = this.GetTaskStatus(id);


            var task = this._printTaskCollection.GetAutomationTask(id) as Tasks.PrintLabelFormatTask;
            if (task != null)
            {
                // Exception details and messages are copied only when the paired task is a
                // PrintLabelFormatTask; otherwise the contract object comes back with just its
                // refreshed status.
                serviceTask.Response.Clear();
                // communicate an exception if it was created...
                if (task.Exception != null)
                {
                    result.ExceptionMessage = task.Exception.Message;
                    if (task.Exception is PrintEngineException)
                    {
                        var cast = task.Exception as PrintEngineException;
                        result.PrintEngineExceptionErrorCode = (Contracts.PrintEngineExceptionErrorCode)cast.ErrorId;
                    }
                }

                // fill in the messages...
                foreach (Message m in task.Messages)
                {
                    var messageResult = new PrintSchedulerTaskMessage
                                            {
                                                Category = m.Category,
                                                ID = m.ID,
                                                Severity = (Contracts.MessageSeverity)m.Severity,
                                                Text = m.Text
                                            };
                    serviceTask.Response.Add(messageResult);
                }
            }
            result.PrintTask = serviceTask;
            result.ID = id;
            return result;
        }

        /// <summary>
        /// Submit a document and configuration to print
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public PrintTaskResponse Print(PrintTaskRequest request)
        {
            var task = request.Task;
            if (!IsValidEdition())
            {
                return new PrintTaskResponse {ExceptionMessage = Properties.PrintingResources.Msg_EditionRequirement};
            }
            return QueuePrint(task);
        }

        /// <summary>
        /// Queues the print task; Print calls it once the edition allows it.
        /// </summary>
        internal PrintTaskResponse QueuePrint(PrintSchedulerPrintTask task)
        {
            // A null task returns an error response with an empty id, and the null task is echoed
            // back in PrintTask.
            if (task == null)
                return new PrintTaskResponse{ExceptionMessage="No print task defined",ID=System.Guid.Empty, PrintTask = task};


            using (var context = new ImpersonationContext())
            {
                // The document path is checked through the repository before the label format is
                // opened; a missing document returns the not-exist response with an empty id.
                if (RepositoryFile.FromPath(task.Document, null).Exists())
                {
                    // A password is passed only when one is given; null and the empty string both
                    // count as no password.
                    var document = string.IsNullOrEmpty(task.DocumentPassword)
                                       ? new Seagull.BarTender.Print.LabelFormat(task.Document)
                                       : new Seagull.BarTender.Print.LabelFormat(task.Document, task.DocumentPassword);

                    // The job name and the optional document properties are applied to the format
                    // before the automation task wraps it.
                    document.PrintSetup.JobName = task.JobName;
                    if (task.DocumentProperties != null)
                    {
                        this.SetLabelFormatProperties(document, task.DocumentProperties);
                    }

                    var taskPrint = new Tasks.PrintLabelFormatTask(document);
                    taskPrint.SaveAfterPrint = task.SaveAfterPrint;
                    taskPrint.Identity = context.IsImpersonating ? System.Security.Principal.WindowsIdentity.GetCurrent() : null;

                    // Always is the default, so any SaveAfterPrintOptions value other than Never
                    // or AfterConfigurationChanged saves after every print;
                    // AfterConfigurationChanged maps to saving when the configuration or data
                    // source changed.
                    var conditions = Tasks.PrintLabelFormatTask.SaveAfterPrintConditions.Always;
                    switch (task.SaveAfterPrintOptions)
                    {
                        case SaveWhenPrintOption.Never:
                            conditions = Tasks.PrintLabelFormatTask.SaveAfterPrintConditions.Never;
                            break;
                        case SaveWhenPrintOption.AfterConfigurationChanged:
                            conditions = Tasks.PrintLabelFormatTask.SaveAfterPrintConditions.ConfigurationOrDataSourceChanged;
                            break;
                    }
                    taskPrint.SaveAfterPrintCondition = conditions;

                    // Only SaveAs selects SaveAs; every other option falls back to a plain Save.
                    if (task.SaveChangesPrintOptions == SaveChangesPrintOption.SaveAs)
                    {
                        taskPrint.SaveType = Tasks.PrintLabelFormatTask.SaveTypes.SaveAs;
                    }
                    else
                    {
                        taskPrint.SaveType = Tasks.PrintLabelFormatTask.SaveTypes.Save;
                    }

                    taskPrint.CloseFormatAfterCompletion = task.CloseDocumentAfterPrint;

                    taskPrint.TreatErrorMessagesAsFailure = task.TreatErrorMessagesAsFailure;
                    taskPrint.ID = task.ID;
                    taskPrint.Name = task.Name;
                    taskPrint.IsInteractiveTask = task.IsInteractiveTask;
                    taskPrint.InteractiveUserName = task.InteractiveUserName;
                    taskPrint.MaximumRetriesOnEngineFailure = task.MaximumRetriesOnEngineFailure;

                    // Engines are started on demand before queuing, as in the other submit
                    // methods.
                    if (!AnyAliveEngines())
                    {
                        this.Start();
                    }
                    this._taskManager.TaskQueue.QueueTask(taskPrint);
                    // Add pairs the automation task with the caller's contract object; the
                    // returned Guid is what GetPrintTask, GetTaskStatus and RemoveTask expect.
                    System.Guid id = this._printTaskCollection.Add(taskPrint, task);


                    var response = new PrintTaskResponse {ID = id};
                    response.PrintTask = task;

                    return response;
                }
                
                // Reached only when the repository reports the document missing; the task is
                // echoed back with an empty id.
                return new PrintTaskResponse
                           {
                               ExceptionMessage = "Document doesn't exist on server.",
                               ID = System.Guid.Empty,
                               PrintTask = task
                           };
            }
        }

        /// <summary>
        /// Submit a BarTender document request for format information
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetLabelInfoResponse RequestFormatInformation(GetLabelInfoRequest request)
        {
            // The edition is checked before the request's task, so a server without a valid
            // edition answers with the edition message even for an empty request.
            if (!IsValidEdition())
            {
                return new GetLabelInfoResponse {ExceptionMessage = Properties.PrintingResources.Msg_EditionRequirement};
            }

            var response = new GetLabelInfoResponse();
            if (request.Task == null)
                return new GetLabelInfoResponse {ExceptionMessage = "A valid task must be defined in the request.", ID = System.Guid.Empty};

            using (var context = new ImpersonationContext())
            {
                PrintSchedulerGetDocumentTask task = request.Task;
                // Format holds the document path; both it and a non-empty parameter dictionary are
                // required before anything is opened.
                if (string.IsNullOrEmpty(task.Format))
                {
                    response.ExceptionMessage = "Format parameter must be defined";
                    response.ID = System.Guid.Empty;
                    return response;
                }

                // Each parameter key is a dotted property path; a non-null value is written into
                // the format now, and every key, null-valued or not, is read back later by
                // GetFormatInformation.
                if (task.Paramaters == null || task.Paramaters.Count == 0)
                {
                    response.ExceptionMessage = "Requested parameters collection can not be null or empty.";
                    response.ID = System.Guid.Empty;
                    return response;
                }

                // The document must exist in the repository; otherwise the message names the path
                // and the id is empty.
                if (RepositoryFile.FromPath(task.Format, null).Exists())
                {
                    var getDocumentTask = string.IsNullOrEmpty(task.DocumentPassword)
                                       ? new Tasks.GetLabelFormatTask(task.Format)
                                       : new Tasks.GetLabelFormatTask(task.Format, task.DocumentPassword);


                    getDocumentTask.CloseFormatAfterCompletion = task.CloseDocumentAfterPrint;
                    getDocumentTask.TreatErrorMessagesAsFailure = task.TreatErrorMessagesAsFailure;
                    getDocumentTask.ID = task.ID;
                    getDocumentTask.Name = task.Name;
                    getDocumentTask.Identity = context.IsImpersonating ? System.Security.Principal.WindowsIdentity.GetCurrent() : null;

                    // Only entries with a non-null value are applied here; null-valued entries
                    // serve purely as read requests.
                    foreach (KeyValuePair<string, object> element in task.Paramaters)
                    {
                        if (element.Value != null)
                        {
                            string getSpecificProperty = element.Key;
                            System.Type currentType = null;
                            object currentObject = getDocumentTask.LabelFormat;
                            // property starts as the task's LabelFormat property and is replaced
                            // on each path segment.
                            System.Reflection.PropertyInfo property = typeof(Tasks.GetLabelFormatTask).GetProperty("LabelFormat");

                            //Loops through each section of the request.
                            //Example request : Graphics.Border.BorderColor
                            //Each state of the request is checked until the final, BorderColor, property is found.
                            string[] request_list = getSpecificProperty.Split('.');
                            // For Graphics.Border.BorderColor the loop looks up Graphics on the
                            // format and steps into its value, then Border and steps into its
                            // value, and on the last segment only looks up BorderColor, leaving
                            // property as BorderColor and currentObject as the Border object that
                            // owns it.
                            for (int i = 0; i < request_list.Length; i++)
                            {
                                currentType = currentObject.GetType();
                                property = currentType.GetProperty(request_list[i]);
                                if (i < request_list.Length - 1)
                                {
                                    currentObject = property.GetValue(currentObject, null);
                                }
                            }

                            // SetPropertyValue writes only properties marked with
                            // DocumentFormatPropertyAttribute; collection and class properties
                            // throw NotImplementedException, which leaves this method.
                            SetPropertyValue(property, currentObject, element.Value);
                        }
                    }

                    // Start is called only after all requested values are set; the task is then
                    // queued and registered under a new id.
                    if (!AnyAliveEngines())
                    {
                        Start();
                    }
                    this._taskManager.TaskQueue.QueueTask(getDocumentTask);
                    var id = this._printTaskCollection.Add(getDocumentTask, task);

                    response.ID = id;
                    response.Task = task;

                    return response;
                }
                else
                    response.ExceptionMessage =
                        string.Format(
                            "BarTender document {0} does not exist. Please verify the document exists and that a correct path has been provided."
                            , task.Format);
                response.ID = System.Guid.Empty;

                return response;
            }
        }

        /// <summary>
        /// Get label format request
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public GetLabelInfoResponse GetFormatInformation(System.Guid id)
        {
            var response = new GetLabelInfoResponse();

            // Look up the Id to find the request task and send it back
            var serviceTask = this._printTaskCollection.GetServiceTask(id) as PrintSchedulerGetDocumentTask;
            if (serviceTask == null)
            {
                return new GetLabelInfoResponse
                {
                    ID = id,
                    ExceptionMessage = string.Format("The task associated with {0} id is not a Print task", id.ToString()),
                };
            }
            // response.Task is the stored contract object, so warnings and errors added later
            // through response.Task.Response land in the same list that is cleared and refilled
            // below.
            response.Task = serviceTask;
            serviceTask.PrintStatus = this.GetTaskStatus(id);

            // If the paired task is not a GetLabelFormatTask, the response carries only the
            // contract object and its refreshed status.
            var task = this._printTaskCollection.GetAutomationTask(id) as Tasks.GetLabelFormatTask;
            if (task != null)
            {
                serviceTask.Response.Clear();
                //communicate an exception if it was created...
                if (task.Exception != null)
                {
                    response.ExceptionMessage = task.Exception.Message;
                    if (task.Exception is PrintEngineException)
                    {
                        var cast = task.Exception as PrintEngineException;
                        response.PrintEngineExceptionErrorCode = (Contracts.PrintEngineExceptionErrorCode)cast.ErrorId;
                    }
                }

                //fill in the messages.
                foreach (Message m in task.Messages)
                {
                    var messageResult = new PrintSchedulerTaskMessage
                    {
                        Category = m.Category,
                        ID = m.ID,
                        Severity = (Contracts.MessageSeverity)m.Severity,
                        Text = m.Text
                    };
                    serviceTask.Response.Add(messageResult);
                }

                // Values are read from the format held by the automation task, not from the
                // request's dictionary.
                var format = task.LabelFormat;
                try
                {
                    // A new dictionary, sized to the requested count and keyed by the same paths,
                    // replaces the caller's one at the end.
                    var parameters = new Dictionary<string, object>(serviceTask.Paramaters.Count);
                    foreach (var item in serviceTask.Paramaters.Keys)
                    {
                        // Each path is resolved in its own try block, so one bad name does not
                        // stop the others from being read.
                        try
                        {
                            System.Type currentType = null;
                            object currentObject = format;
                            System.Reflection.PropertyInfo property = typeof(Tasks.GetLabelFormatTask).GetProperty("LabelFormat");

                            //Loops through each section of the request.
                            //Example request : Graphics.Border.BorderColor
                            //Each state of the request is checked until the final, BorderColor, property is found.
                            string[] request_list = item.Split('.');
                            // Same walk as in RequestFormatInformation: every segment but the last
                            // steps into the property's value, so for Graphics.Border.BorderColor
                            // the value read is BorderColor on the Border object.
                            for (int i = 0; i < request_list.Length; i++)
                            {
                                currentType = currentObject.GetType();
                                property = currentType.GetProperty(request_list[i]);
                                if (i < request_list.Length - 1)
                                {
                                    currentObject = property.GetValue(currentObject, null);
                                }
                            }

                            // GetPropertyValue converts enums to contract enums and flattens
                            // collection and class values into dictionaries; properties without
                            // the format attribute read back as null.
                            object value = GetPropertyValue(property, currentObject);
                           
                            parameters.Add(item, value);
                        }
                        catch (NullReferenceException) // Missing a paramater,adding an error to respone messages..
                        {
                            // An unknown or misspelled segment makes GetProperty return null and
                            // its next use throws NullReferenceException; the key is then kept
                            // with a null value and a warning with id 1000 is added.
                            parameters.Add(item, null);
                            response.Task.Response.Add(new PrintSchedulerTaskMessage
                                                      {
                                                          ID = 1000,
                                                          Severity = Contracts.MessageSeverity.Warning,
                                                          Text = string.Format("Properties {0} does not exist or is miss spelled.", item),
                                                          Category = "Print Scheduler"
                                                      }
                            );
                        }
                    }
                    // Reached only when every key was handled; the caller's parameter values are
                    // replaced by what was read.
                    response.Task.Paramaters = parameters;
                }
                catch (Exception ex)
                {
                    // Any other exception abandons all values, marks the task Failed whatever the
                    // engine status set above, and adds an error message with the same id 1000.
                    response.ExceptionMessage = ex.Message;
                    response.Task.PrintStatus = PrintSchedulerTaskStatus.Failed;
                    response.Task.Response.Add(new PrintSchedulerTaskMessage
                    {
                        ID = 1000,
                        Text = ex.Message,
                        Severity = Contracts.MessageSeverity.Error,
                        Category = "Print Scheduler"
                    }
                    );
                    return response;
                }
            }
            return response;
        }

        #region Export Format To Image Methods

        /// <summary>
        /// Submit a format document for exporting
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ExportFormatToImageResponse ExportFormatToImage(ExportFormatToImageRequest request)
        {
            // Only the edition is checked here; everything else is in QueueExportFormatToImage,
            // which, being internal, other code in the assembly can call directly.
            if (!IsValidEdition())
            {
                return new ExportFormatToImageResponse {ExceptionMessage = Properties.PrintingResources.Msg_EditionRequirement};
            }
            return QueueExportFormatToImage(request);
        }

        /// <summary>
        /// Queues the export; ExportFormatToImage calls it once the edition allows it.
        /// </summary>
        internal ExportFormatToImageResponse QueueExportFormatToImage(ExportFormatToImageRequest request)
        {
            // A null task, or an empty image or document file name, is answered with an error
            // response and an empty id before the repository is touched.
            if (request.ExportFormatToImageTask == null)
                return new ExportFormatToImageResponse() {ExceptionMessage = "A valid task must be defined in the request.", ID = System.Guid.Empty};


            using (var context = new ImpersonationContext())
            {
                PrintSchedulerExportFormatToImageTask task = request.ExportFormatToImageTask;
                if (string.IsNullOrEmpty(task.FileName))
                {
                    return new ExportFormatToImageResponse()
                    {
                        ExceptionMessage = "Image file name parameter must be defined",
                        ID = System.Guid.Empty
                    };
                }
                if (string.IsNullOrEmpty(task.LabelFormatFileName))
                {
                    return new ExportFormatToImageResponse
                    {
                        ExceptionMessage = "Document file name parameter must be defined",
                        ID = System.Guid.Empty
                    };
                }

                // When the document does not exist, the response has an empty id and, unlike the
                // print path, no message.
                if (RepositoryFile.FromPath(task.LabelFormatFileName, null).Exists())
                {
                    // A password is passed only when one is given; the target image file name goes
                    // to the constructor either way.
                    var getFormatToImage = string.IsNullOrEmpty(task.DocumentPassword)
                                       ? new Tasks.ExportImageToFileTask(task.LabelFormatFileName, task.FileName)
                                       : new Tasks.ExportImageToFileTask(task.LabelFormatFileName, task.DocumentPassword, task.FileName);

                    // ColorDepth and ImageType are converted by numeric value, so the contract
                    // enums must keep the same numbers as the print library's.
                    getFormatToImage.Colors = (Seagull.BarTender.Print.ColorDepth)task.ColorDepth;
                    getFormatToImage.ImageType = (Seagull.BarTender.Print.ImageType)task.ImageType;

                    // Resolution is chosen in order: a positive DPI wins, then width and height if
                    // either is positive, otherwise the ImageResolution enum; for example DPI 0,
                    // Width 200, Height 0 gives Resolution(200, 0), and with no resolution object
                    // the task keeps its default.
                    if (task.Resolution != null)
                    {
                        if (task.Resolution.DPI > 0)
                            getFormatToImage.Resolution = new Seagull.BarTender.Print.Resolution(task.Resolution.DPI);
                        else if (task.Resolution.Height > 0 || task.Resolution.Width > 0)
                            getFormatToImage.Resolution = new Seagull.BarTender.Print.Resolution(task.Resolution.Width, task.Resolution.Height);
                        else
                            getFormatToImage.Resolution = new Seagull.BarTender.Print.Resolution((Seagull.BarTender.Print.ImageResolution)task.Resolution.ImageResolution);
                    }

                    // Document properties go onto the task's own LabelFormat through the same
                    // helper that printing uses.
                    if (task.DocumentProperties != null)
                    {
                        this.SetLabelFormatProperties(getFormatToImage.LabelFormat, task.DocumentProperties);
                    }
                    getFormatToImage.OverwriteOptions = (Seagull.BarTender.Print.OverwriteOptions)task.OverwriteOptions;
                    getFormatToImage.CloseFormatAfterCompletion = task.CloseFormatAfterCompletion;

                    getFormatToImage.TreatErrorMessagesAsFailure = task.TreatErrorMessagesAsFailure;
                    getFormatToImage.ID = task.ID;
                    getFormatToImage.Name = task.Name;
                    getFormatToImage.IsInteractiveTask = task.IsInteractiveTask;
                    getFormatToImage.InteractiveUserName = task.InteractiveUserName;
                    getFormatToImage.Identity = context.IsImpersonating ? System.Security.Principal.WindowsIdentity.GetCurrent() : null;
                    getFormatToImage.MaximumRetriesOnEngineFailure = task.MaximumRetriesOnEngineFailure;

                    if (!AnyAliveEngines())
                    {
                        Start();
                    }
                    this._taskManager.TaskQueue.QueueTask(getFormatToImage);
                    System.Guid id = this._printTaskCollection.Add(getFormatToImage, task);

                    var response = new ExportFormatToImageResponse();

                    response.ExportFormatToImageTask = task;
                    response.ID = id;
                    return response;
                }
                else
                    return new ExportFormatToImageResponse
                    {
                        ID = System.Guid.Empty
                    };
            }


        }

        /// <summary>
        /// Get the image result from export label format task
        /// </summary>
        /// <param name="id"></param>
        public ExportFormatToImageResponse GetExportedFormatImage(System.Guid id)
        {
            var result = new ExportFormatToImageResponse();
            // Look up the ID to find the task and send it back..
            var serviceTask = this._printTaskCollection.GetServiceTask(id) as PrintSchedulerExportFormatToImageTask;
            // An unknown id or a contract object of another type throws, as in GetPrintTask.
            if (serviceTask == null)
            {
                throw new Exception(string.Format("The task associated with {0} id is not a Print task", id.ToString()));
            }

            var task = this._printTaskCollection.GetAutomationTask(id) as Tasks.ExportImageToFileTask;
            serviceTask.PrintStatus = this.GetTaskStatus(id);

            if (task != null)
            {
                // Messages are cleared before copying so repeated polls do not duplicate them;
                // exception details come across as in the other Get methods.
                serviceTask.Response.Clear();
                // communicate an exception if it was created...
                if (task.Exception != null)
                {
                    result.ExceptionMessage = task.Exception.Message;
                    if (task.Exception is PrintEngineException)
                    {
                        var cast = task.Exception as PrintEngineException;
                        result.PrintEngineExceptionErrorCode = (Contracts.PrintEngineExceptionErrorCode)cast.ErrorId;
                    }
                }

                // fill in the messages...
                foreach (Message m in task.Messages)
                {
                    var messageResult = new PrintSchedulerTaskMessage
                                            {
                                                Category = m.Category,
                                                ID = m.ID,
                                                Severity = (Contracts.MessageSeverity)m.Severity,
                                                Text = m.Text
                                            };
                    serviceTask.Response.Add(messageResult);
                }
            }

            result.ExportFormatToImageTask = serviceTask;
            result.ID = id;
            return result;
        }

        #endregion

        #region Export Print Preview Methods

        /// <summary>
        /// Submit a format preview for exporting
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public ExportPrintPreviewToImageResponse ExportPrintPreviewToImages(ExportPrintPreviewToImageRequest request)
        {
            // This method validates and queues inline instead of through an internal helper.
            if (!IsValidEdition())
            {
                return new ExportPrintPreviewToImageResponse{ExceptionMessage = Properties.PrintingResources.Msg_EditionRequirement};
            }

            var response = new ExportPrintPreviewToImageResponse();
            
            if (request.ExportPrintPreviewToImageTask == null)
                return new ExportPrintPreviewToImageResponse { ExceptionMessage = "A valid task must be defined in the request.", ID = System.Guid.Empty};

            using (var context = new ImpersonationContext())
            {
                PrintSchedulerExportPrintPreviewToImageTask task = request.ExportPrintPreviewToImageTask;
                // Checks run in the order document, resolution, directory, file name template, and
                // only the first missing value is reported.
                if (string.IsNullOrEmpty(task.LabelFormatFileName))
                {
                    response.ExceptionMessage = "A BarTender document must be specified.";
                    response.ID = System.Guid.Empty;
                    return response;
                }
                
                // Resolution is required here, unlike the single-image export, where a missing
                // resolution keeps the task's default.
                if (task.Resolution == null)
                {
                    response.ExceptionMessage = "The resolution must be set before a BarTender document can be exported.";
                    response.ID = System.Guid.Empty;
                    return response;
                }
                
                if (string.IsNullOrEmpty(task.Directory))
                {
                    response.ExceptionMessage = "An export directory must be set before a BarTender document can be exported.";
                    response.ID = System.Guid.Empty;
                    return response;
                }

                if (string.IsNullOrEmpty(task.fileNameTemplate))
                {
                    response.ExceptionMessage = "A file name template must be set before a BarTender document can be exported.";
                    response.ID = System.Guid.Empty;
                    return response;
                }

                // The directory and file name template go to the task constructor; a password is
                // passed only when one is given.
                var getFormatImage = string.IsNullOrEmpty(task.DocumentPassword)
                                        ? new Tasks.ExportPrintPreviewToFileTask(task.LabelFormatFileName, task.Directory, task.fileNameTemplate)
                                        : new Tasks.ExportPrintPreviewToFileTask(task.LabelFormatFileName, task.DocumentPassword, task.Directory, task.fileNameTemplate);

                if (task.Resolution != null)
                {
                    // Same resolution order as the single-image export: positive DPI first, then
                    // width or height, then the ImageResolution enum.
                    if (task.Resolution.DPI > 0)
                        getFormatImage.Resolution = new Seagull.BarTender.Print.Resolution(task.Resolution.DPI);
                    else if (task.Resolution.Height > 0 || task.Resolution.Width > 0)
                        getFormatImage.Resolution = new Seagull.BarTender.Print.Resolution(task.Resolution.Width, task.Resolution.Height);
                    else
                        getFormatImage.Resolution = new Seagull.BarTender.Print.Resolution((Seagull.BarTender.Print.ImageResolution)task.Resolution.ImageResolution);
                }

                if (task.DocumentProperties != null)
                {
                    this.SetLabelFormatProperties(getFormatImage.LabelFormat, task.DocumentProperties);
                }

                // Background color, border and margin flags and the page range are copied
                // unchanged; the enums convert by numeric value.
                getFormatImage.BackgroundColor = task.BackgroundColor;
                getFormatImage.CloseFormatAfterCompletion = task.CloseFormatAfterCompletion;
                getFormatImage.Colors = (Seagull.BarTender.Print.ColorDepth)task.ColorDepth;
                getFormatImage.ImageType = (Seagull.BarTender.Print.ImageType)task.ImageType;
                getFormatImage.IncludeBorder = task.IncludeBorder;
                getFormatImage.IncludeMargins = task.IncludeMargins;
                getFormatImage.OverwriteOptions = (Seagull.BarTender.Print.OverwriteOptions)task.OverwriteOptions;


                getFormatImage.PageRange = task.PageRange;
                getFormatImage.TreatErrorMessagesAsFailure = task.TreatErrorMessagesAsFailure;
                getFormatImage.ID = task.ID;
                getFormatImage.Name = task.Name;
                getFormatImage.IsInteractiveTask = task.IsInteractiveTask;
                getFormatImage.InteractiveUserName = task.InteractiveUserName;
                getFormatImage.Identity = context.IsImpersonating ? System.Security.Principal.WindowsIdentity.GetCurrent() : null;

                getFormatImage.MaximumRetriesOnEngineFailure = task.MaximumRetriesOnEngineFailure;

                // Engines are started on demand, then the task is queued and registered under a
                // new id.
                if (!AnyAliveEngines())
                {
                    Start();
                }
                this._taskManager.TaskQueue.QueueTask(getFormatImage);
                System.Guid id = this._printTaskCollection.Add(getFormatImage, task);

                response.ID = id;
                response.ExportPrintPreviewToImageTask = task;

                return response;
            }
        }

        /// <summary>
        /// Get the image result from an export label print preview task
        /// </summary>
        /// <param name="id"></param>
        public ExportPrintPreviewToImageResponse GetExportedPrintPreviewImages(System.Guid id)
        {
            var result = new ExportPrintPreviewToImageResponse();

            // Look up the ID to find the task and send it back..
            var serviceTask = this._printTaskCollection.GetServiceTask(id) as PrintSchedulerExportPrintPreviewToImageTask;
            // Unlike GetExportedFormatImage, an id that does not map to a preview contract object
            // returns an error response instead of throwing.
            if (serviceTask == null)
            {
                 result.ExceptionMessage = string.Format("The task associated with {0} id is not a PrintServiceExportPrintPreviewToImage task", id.ToString());
                 result.ID = id;
                 return result;
            }

            var task = this._printTaskCollection.GetAutomationTask(id) as Tasks.ExportPrintPreviewToFileTask;
            serviceTask.PrintStatus = this.GetTaskStatus(id);
            if (task != null)
            {
                // The preview count is copied from the automation task so the caller can see how
                // many images the export reports.
                serviceTask.NumberOfPreviews = task.NumberOfPreviews;
                serviceTask.Response.Clear();

                // communicate an exception if it was created...
                if (task.Exception != null)
                {
                    result.ExceptionMessage = task.Exception.Message;
                    if (task.Exception is PrintEngineException)
                    {
                        var cast = task.Exception as PrintEngineException;
                        result.PrintEngineExceptionErrorCode = (Contracts.PrintEngineExceptionErrorCode)cast.ErrorId;
                    }
                }

                // fill in the messages...
                foreach (Message m in task.Messages)
                {
                    var messageResult = new PrintSchedulerTaskMessage
                                           {
                                               Category = m.Category,
                                               ID = m.ID,
                                               Severity = (Contracts.MessageSeverity)m.Severity,
                                               Text = m.Text
                                           };
                    serviceTask.Response.Add(messageResult);
                }

                if (task.Exception != null)
                    result.ExceptionMessage = task.Exception.Message;
            }

            result.ExportPrintPreviewToImageTask = serviceTask;
            result.ID = id;
            return result;
        }

        #endregion

        /// <summary>
        /// Get the status on the Print service
        /// </summary>
        /// <returns></returns>
        public PrintServiceInfo GetPrintServiceInfo()
        {
            // Reports only the count of alive engines; at zero the next submit call will call
            // Start.
            return new PrintServiceInfo()
                            {
                                PrintEngineCount = this._taskManager.TaskEngines.AliveCount
                            };
        }

        /// <summary>
        /// Get the status of the given pTask.
        /// </summary>
        /// <param name="pTask"></param>
        /// <returns></returns>
        public PrintSchedulerTaskStatus GetTaskStatus(System.Guid taskId)
        {
            // The collection's TaskStatus is mapped onto the contract status; Fail and
            // ForcefullyAborted both become Failed.
            var result = this._printTaskCollection.GetTaskStatus(taskId);
            // Error is the fallback, so any TaskStatus value not listed below comes back as Error.
            var schedulerResult = PrintSchedulerTaskStatus.Error;
            switch (result)
            {
                case TaskStatus.Fail:
                    schedulerResult = PrintSchedulerTaskStatus.Failed;
                    break;
                case TaskStatus.Pending:
                    schedulerResult = PrintSchedulerTaskStatus.Pending;
                    break;
                case TaskStatus.ForcefullyAborted:
                    schedulerResult = PrintSchedulerTaskStatus.Failed;
                    break;
                case TaskStatus.None:
                    schedulerResult = PrintSchedulerTaskStatus.None;
                    break;
                case TaskStatus.Complete:
                    schedulerResult = PrintSchedulerTaskStatus.Complete;
                    break;
                case TaskStatus.Error:
                    schedulerResult = PrintSchedulerTaskStatus.Error;
                    break;
                case TaskStatus.Aborted:
                    schedulerResult = PrintSchedulerTaskStatus.Aborted;
                    break;
            }

            return schedulerResult;
        }

        /// <summary>
        /// Removes a task from the queue and dictionary of tasks.
        /// </summary>
        /// <param name="taskId"></param>
        public void RemoveTask(System.Guid taskId)
        {
            // The task leaves the collection first, so its id stops working for the Get methods
            // whether or not an abort follows.
            var collectionItem = this._printTaskCollection.RemoveTask(taskId);
            if (collectionItem != null)
            {
                var task = collectionItem.AutomationTask;
                // Only unfinished tasks are aborted, and a task already forcefully aborted is left
                // alone.
                if (task != null && !task.IsComplete)
                {
                    if (task.Status != Seagull.BarTender.PrintServer.TaskStatus.ForcefullyAborted)
                    this._taskManager.AbortTask(task);
                }
            }
        }

        /// <summary>
        /// Gets or sets the service settings.
        /// </summary>
        public ServiceSettingsContract ServiceSettings
        {
            // Each read creates a new PrintSchedulerDb and copies its settings into a flat
            // contract; the restart method goes out as its integer value.
            get
            {
                PrintSchedulerDb db = new PrintSchedulerDb();
                return new ServiceSettingsContract()
                {
                    PrintEngine_NumberOfPrintEngines = db.Settings.PrintEngine.NumberOfPrintEngines,
                    PrintEngine_StartupCommand = db.Settings.PrintEngine.StartupCommand,
                    PrintEngine_DesktopHeap = db.Settings.PrintEngine.DesktopHeap,
                    PrintEngine_RestartMethod = (int)db.Settings.PrintEngine.RestartEngineMethod,
                    PrintEngine_Recoverable = db.Settings.PrintEngine.Recoverable,
                    PrintEngine_RecoverableQueueName = db.Settings.PrintEngine.RecoverableQueueName,
                    Cache_OpenDocumentLimit = db.Settings.Cache.OpenDocumentLimit,
                    Cache_OpenDocumentIdleTime = db.Settings.Cache.OpenDocumentIdleTime,
                    Cache_OpenDocumentRefreshTime = db.Settings.Cache.OpenDocumentRefreshTime,
                    Recovery_TerminateAndRestartUnresponsivePrintEngine = db.Settings.Recovery.TerminateAndRestartUnresponsivePrintEngine,
                    Recovery_TimeBeforeRestartMilliseconds = db.Settings.Recovery.TimeBeforeRestartMilliseconds,
                };
            }
            // Partial update: only members the caller set (non-null) overwrite stored values, so
            // sending only PrintEngine_NumberOfPrintEngines = 4 changes the engine count and
            // leaves every other setting as it was.
            set
            {
                PrintSchedulerDb db = new PrintSchedulerDb();

                if (value.PrintEngine_NumberOfPrintEngines.HasValue)
                {
                    db.Settings.PrintEngine.NumberOfPrintEngines = value.PrintEngine_NumberOfPrintEngines.GetValueOrDefault();
                }
                if (value.PrintEngine_StartupCommand != null)
                {
                    db.Settings.PrintEngine.StartupCommand = value.PrintEngine_StartupCommand;
                }
                if (value.PrintEngine_DesktopHeap.HasValue)
                {
                    db.Settings.PrintEngine.DesktopHeap = value.PrintEngine_DesktopHeap.GetValueOrDefault();
                }
                if (value.PrintEngine_RestartMethod.HasValue)
                {
                    // The integer is cast back to RestartEngineMethod, mirroring the getter's
                    // conversion.
                    db.Settings.PrintEngine.RestartEngineMethod = (RestartEngineMethod)value.PrintEngine_RestartMethod.GetValueOrDefault();
                }
                if (value.PrintEngine_Recoverable.HasValue)
                {
                    db.Settings.PrintEngine.Recoverable = value.PrintEngine_Recoverable.GetValueOrDefault();
                }
                if (value.PrintEngine_RecoverableQueueName != null)
                {
                    db.Settings.PrintEngine.RecoverableQueueName = value.PrintEngine_RecoverableQueueName;
                }
                if (value.Cache_OpenDocumentLimit.HasValue)
                {
                    db.Settings.Cache.OpenDocumentLimit = value.Cache_OpenDocumentLimit.GetValueOrDefault();
                }
                if (value.Cache_OpenDocumentIdleTime.HasValue)
                {
                    db.Settings.Cache.OpenDocumentIdleTime = value.Cache_OpenDocumentIdleTime.GetValueOrDefault();
                }
                if (value.Cache_OpenDocumentRefreshTime.HasValue)
                {
                    db.Settings.Cache.OpenDocumentRefreshTime = value.Cache_OpenDocumentRefreshTime.GetValueOrDefault();
                }
                if (value.Recovery_TerminateAndRestartUnresponsivePrintEngine.HasValue)
                {
                    db.Settings.Recovery.TerminateAndRestartUnresponsivePrintEngine = value.Recovery_TerminateAndRestartUnresponsivePrintEngine.GetValueOrDefault();
                }
                if (value.Recovery_TimeBeforeRestartMilliseconds.HasValue)
                {
                    db.Settings.Recovery.TimeBeforeRestartMilliseconds = value.Recovery_TimeBeforeRestartMilliseconds.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// Load the service settings from an XML document.
        /// </summary>
        public LoadServiceSettingsDocumentResponse LoadServiceSettingsDocument(LoadServiceSettingsDocumentRequest request)
        {
            string errorMessage;
            try
            {
                _log.Trace("Loading printing service settings...");
                // The whole settings document is parsed by ServiceSettings.FromXML; on success the
                // load is logged and Success is returned as true.
                Data.ServiceSettings.FromXML(request.XmlDocument);
                _log.Info(Properties.PrintingResources.Msg_ServiceSettingsLoaded);
                return new LoadServiceSettingsDocumentResponse { Success = true };
            }
            catch (Exception ex)
            {
                errorMessage = String.Format(Properties.PrintingResources.Msg_ServiceSettingsLoadFailed, ex.FlattenMessage());
                _log.Error(errorMessage);
                // Failures are logged, then rethrown as a WCF FaultException carrying the original
                // exception and the formatted message, so the client gets a fault rather than
                // Success = false.
                throw new FaultException<Exception>(ex, errorMessage);
            }
        }


        #endregion

        #region Private Methods
        /// <summary>
        /// Initialization errors are swallowed; logging then stays in whatever state Initialize
        /// left it.
        /// </summary>
        private void InitializeLogging()
        {
            try
            {
                this._logConfiguration.Initialize();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True only when at least one engine exists and at least one of them is alive; a null task
        /// manager counts as none.
        /// </summary>
        private bool AnyAliveEngines()
        {
            var engineInstance = false;
            if (this._taskManager != null)
            {
                engineInstance = (this._taskManager.TaskEngines.Count > 0 && this._taskManager.TaskEngines.AliveCount > 0);
            }
            return engineInstance;
        }

        /// <summary>
        /// Set label format properties
        /// </summary>
        /// <param name="pTask"></param>
        /// <param name="pLabelFormat"></param>
        private void SetLabelFormatProperties(LabelFormat format, DocumentProperties properties)
        {
            // Each setting is applied only when given: an empty printer, zero serial numbers or
            // copies and a blank record range leave the format's own values.
            if (!String.IsNullOrEmpty(properties.Printer))
            {
                format.PrintSetup.PrinterName = properties.Printer;
            }
            if (properties.SerialNumbers > 0)
                format.PrintSetup.NumberOfSerializedLabels = properties.SerialNumbers;

            if (properties.CopiesPerSerialNumber > 0)
                format.PrintSetup.IdenticalCopiesOfLabel = properties.CopiesPerSerialNumber;

            if (!string.IsNullOrWhiteSpace(properties.RecordRange))
                format.PrintSetup.RecordRange = properties.RecordRange;

            // ReloadTextDatabaseFields is applied only when ReloadTextDatabaseFieldChanged is
            // true, which lets a false value be sent on purpose.
            if (properties.ReloadTextDatabaseFieldChanged)
                format.PrintSetup.ReloadTextDatabaseFields = properties.ReloadTextDatabaseFields;

            // Zero is accepted as a starting position; only negative values are skipped.
            if (properties.StartingPosition >= 0)
                format.PrintSetup.StartingPosition = properties.StartingPosition;

            // Named data source values become substrings, data entry fields become prompts, and
            // query prompts get their value with two empty strings for the remaining arguments.
            foreach (KeyValuePair<string, string> pair in properties.NamedDataSourceFields)
            {
                format.SubStrings.SetSubString(pair.Key, pair.Value);
            }

            foreach (KeyValuePair<string, string> pair in properties.DataEntryFields)
            {
                format.Prompts.SetPrompt(pair.Key, pair.Value);
            }

            foreach(KeyValuePair<string, string> pair in properties.QueryPromptFields)
            {
                format.DatabaseConnections.QueryPrompts.SetQueryPrompt(pair.Key, pair.Value, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Set Restart Engine Schedule
        /// </summary>
        /// <param name="pSettings"></param>
        private void SetRestartSchedule(ServiceSettings settings)
        {
            // Values not listed leave the task manager's restart schedule as it was.
            switch (settings.PrintEngine.RestartEngineMethod)
            {
                case RestartEngineMethod.EveryCommand:
                    this._taskManager.RestartSchedule.Type = RestartType.AfterEachCommand;
                    break;
                case RestartEngineMethod.EveryHour:
                    this._taskManager.RestartSchedule.Type = RestartType.Timed;
                    this._taskManager.RestartSchedule.Duration = new TimeSpan(1, 0, 0); // timed for 1 hour
                    break;
                case RestartEngineMethod.EveryMinute:
                    this._taskManager.RestartSchedule.Type = RestartType.Timed;
                    this._taskManager.RestartSchedule.Duration = new TimeSpan(0, 1, 0); // timed for 1 minute
                    break;
                case RestartEngineMethod.EveryWeek:
                    this._taskManager.RestartSchedule.Type = RestartType.Timed;
                    // DayOfWeek.Thursday is 4 and Tuesday is 2, so the sum is 4 days 12 hours plus
                    // 2 days 12 hours, a period of exactly 7 days.
                    var d1 = new TimeSpan((int)DayOfWeek.Thursday, 12, 0, 0);
                    var d2 = new TimeSpan((int)DayOfWeek.Tuesday, 12, 0, 0);
                    TimeSpan period = d1 + d2;
                    this._taskManager.RestartSchedule.Duration = period;
                    break;
                case RestartEngineMethod.OnlyOnFailure:
                    this._taskManager.RestartSchedule.Type = RestartType.OnlyOnFailure;
                    break;
            }
        }

       /// <summary>
        /// Sets the property value for void return types.
        /// </summary>
        /// <param name="property">Selected property</param>
        /// <param name="currentObject">The object the property belongs to</param>
        /// <param name="value">The value the property will become</param>
        private void SetPropertyValue(System.Reflection.PropertyInfo property, object currentObject, object value)
        {
            //Returns void, sets the value to the request value.
            var attributes = property.GetCustomAttributes(typeof(DocumentFormatPropertyAttribute), false);
            // Properties without DocumentFormatPropertyAttribute are left unwritten without any
            // error; the first attribute found decides how the value is set.
            if (attributes.Length > 0)
            {
                var attribute = attributes[0] as DocumentFormatPropertyAttribute;
                switch (attribute.Type)
                {
                    case Seagull.BarTender.Print.Attributes.PropertyType.Primitive:
                        property.SetValue(currentObject, value, null);
                        return;
                    case Seagull.BarTender.Print.Attributes.PropertyType.Enum:
                        // Enum values arrive as text naming a member and are parsed into the
                        // property's own enum type.
                        property.SetValue(currentObject, Enum.Parse(property.PropertyType, value as string), null);
                        return;
                    // Collection and class properties cannot be written; the exception reaches
                    // RequestFormatInformation's caller.
                    case Seagull.BarTender.Print.Attributes.PropertyType.Collection:
                        throw new NotImplementedException("Setting a Collection is not supported");
                    case Seagull.BarTender.Print.Attributes.PropertyType.Class:
                        throw new NotImplementedException("Setting a class object is not supported");
                }
            }
        }

        /// <summary>
        /// Gets the property value of the property and returns it.
        /// Uses the PropertyType attribute to help retrieve the information
        /// </summary>
        /// <param name="property">Selected Property</param>
        /// <param name="currentObject">The object the property belongs to</param>
        /// <returns>The queried collections property contracted versions</returns>
        private object GetPropertyValue(System.Reflection.PropertyInfo property, object currentObject)
        {
            // The value is read before the attribute is checked, so a property's getter runs even
            // when its result is then dropped as null.
            var result = property.GetValue(currentObject, null);
            var attributes = property.GetCustomAttributes(typeof(DocumentFormatPropertyAttribute), false);
            if (attributes.Length > 0)
            {
                var attribute = attributes[0] as DocumentFormatPropertyAttribute;
                switch (attribute.Type)
                {
                    case Seagull.BarTender.Print.Attributes.PropertyType.Primitive://item is a standard type, such as int
                        return result;
                    case Seagull.BarTender.Print.Attributes.PropertyType.Enum://item is an enum, we have a system equivalent.
                        // Enums are converted to their contract counterparts so the caller
                        // receives contract types.
                        return GetContractEnum(result);
                    case Seagull.BarTender.Print.Attributes.PropertyType.Collection://item is a list of items.
                        // Each item becomes a dictionary of its property names to recursively read
                        // values, giving a list of dictionaries; a value that is not enumerable
                        // returns null.
                        var collection = result as System.Collections.IEnumerable;
                        if (collection != null)
                        {
                            var collect = new List<object>();
                            foreach (var item in collection)
                            {
                                var valueType = item.GetType();
                                var collectDictionary = new Dictionary<string, object>();
                                foreach (var itemProperty in valueType.GetProperties())
                                {
                                    var results = GetPropertyValue(itemProperty, item);
                                    collectDictionary.Add(itemProperty.Name, results);
                                }
                                collect.Add(collectDictionary);
                            }
                            return collect;
                        }
                        return null;
                    case Seagull.BarTender.Print.Attributes.PropertyType.Class: //structural item with properties of its own.
                        // A class value becomes one dictionary of its properties, each read
                        // recursively with the same rules.
                        var valueClassType = result.GetType();
                        var createClassDictionary = new Dictionary<string, object>();
                        foreach (var itemProperty in valueClassType.GetProperties())
                        {
                            var results = GetPropertyValue(itemProperty, result);
                            createClassDictionary.Add(itemProperty.Name, results);
                        }
                        return createClassDictionary;
                }
            }

            // Without the attribute the value is not exposed and null is returned.
            return null;
        }


        /// <summary>
        /// Returns equivalent contract enum
        /// </summary>
        /// <param name="printEnum"></param>
        /// <returns></returns>
        private object GetContractEnum(object printEnum)
        {
            // Each listed print-library enum is cast by numeric value to the contract enum of the
            // same name; any other type is returned unchanged.
            var currentType = printEnum.GetType();
            if (currentType == typeof(Seagull.BarTender.Print.BoxPrintMethod))
                return (Contracts.BoxPrintMethod)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.Shape))
                return (Contracts.Shape)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.Units))
                return (Contracts.Units)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.Orientation))
                return (Contracts.Orientation)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.LinePrintMethod))
                return (Contracts.LinePrintMethod)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.EllipsePrintMethod))
                return (Contracts.EllipsePrintMethod)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.TextPrintMethod))
                return (Contracts.TextPrintMethod)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.SubstringType))
                return (Contracts.SubstringType)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.StartingCorners))
                return (Contracts.StartingCorners)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.StartingPositionDirections))
                return  (Contracts.StartingPositionDirections)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.Database.InputDataFile))
                return  (Contracts.InputDataFile)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.PctExportType))
                return (Contracts.PctExportType)printEnum;
            else if (currentType == typeof(Seagull.BarTender.Print.Database.DatabaseDelimitation))
                return (Contracts.DatabaseDelimitation)printEnum;
            return printEnum;
        }

        /// <summary>
        /// Gets the contract enum associated with engine visibility setting.
        /// </summary>
        /// <param name="visiblity"></param>
        /// <returns></returns>
        private VisibleWindows GetBTVisibleWindowsEnumeration(EngineVisibility visiblity)
        {
            // None is the result for any unlisted value.
            VisibleWindows result = VisibleWindows.None;
            switch (visiblity)
            {
                case EngineVisibility.All:
                    result = VisibleWindows.All;
                    break;
                case EngineVisibility.InteractiveDialogs:
                    result = VisibleWindows.InteractiveDialogs;
                    break;
                case EngineVisibility.StartingLabelDialogOnly:
                    result = VisibleWindows.StartingLabelDialogOnly;
                    break;
                case EngineVisibility.None:
                    result = VisibleWindows.None;
                    break;
            }
            return result;
        }


        private bool IsValidEdition()
        {
            try
            {
                // Licensing info is refreshed on every call, so a license change is seen by the
                // next request.
                BarTenderLicensingRegistryInfo.Refresh();

                // An expired trial fails at once; otherwise Enterprise Automation, Automation or a
                // valid trial passes, and anything else falls through to false.
                if (!BarTenderLicensingRegistryInfo.IsExpiredTrial())
                {
                    if (BarTenderLicensingRegistryInfo.IsEnterpriseAutomationEdition())
                    {
                        return true;
                    }
                    if (BarTenderLicensingRegistryInfo.IsAutomationEdition())
                    {
                        return true;
                    }
                    if (BarTenderLicensingRegistryInfo.IsValidTrial())
                    {
                        return true;
                    }
                }
            } catch (Exception ex)
            {
                // A licensing error is logged and treated as an invalid edition, so the submit
                // methods answer with the edition message.
                _log.Error("Failed to correctly determine installed BarTender edition. Details: {0}", ex.Message);
            }
            return false;
        }

        #endregion
    }

    #endregion // PrintSchedulerService class
}
