/*
 * Runs a BarTender command file, either an XML script or a BtBatch file, through a modal print
 * wizard. Execute builds the wizard pages for the chosen mode, hides the browser panels and blocks
 * on the dialog. The printing page's StartPrinting event leads to RunCommandFile, which builds an
 * XMLScriptTask and queues it later through the wizard's dispatcher. The task's events are sent
 * back to that dispatcher, which closes the wizard, shows the task's messages and brings the
 * panels back. Execute sets _browserItem and the restore flags, RunCommandFile sets
 * _xmlScriptTask, and the cancel, completion and restore methods all read these fields.
 */
using System;
using System.Windows;
using PrintStation.Support;
using PrintStation.Controls.LabelBrowser;
using PrintStation.UI.PrintWizard;
using System.Windows.Threading;
using Seagull.BarTender.PrintServer;
using Seagull.BarTender.PrintServer.Tasks;
using System.Security;
using System.Security.Policy;
using PrintStation.UI.Loading;
using PrintStation.DocumentLibrary.FileTypes;
using Seagull.BarTender.Print;
using Seagull.Repository;
using PrintStation.Support.Configuration;
using PrintStation.UI;
using PrintStation.UI.MessageResponse;
using PrintStation.Support.Drawing;
using Seagull.Drawing.Imaging;
using PrintStation.Library;
using PrintStation.Properties;
using Seagull.BarTender.Print.XmlScript;
using PrintStation.UI.StandardWindows;
using FolderNavigator = PrintStation.Controls.FolderNavigator;
using BreadCrumbControl = PrintStation.Controls.BreadCrumbControl;

namespace PrintStation.Commands
{
    /// <summary>
    /// Each Execute call overwrites the wizard, page and task fields, so one instance tracks only
    /// one wizard at a time.
    /// </summary>
    class CommandRunCommandFile_PrintWizard : ICommand
    {


        /// <summary>
        /// Full shows a run page before the printing page, while InstantPrint adds only the
        /// printing page.
        /// </summary>
        public enum WizardMode
        {
            Full,
            InstantPrint,
        }

        #region Private Variables


        /// <summary>
        /// Set in Execute and read later for the command file path and for the title of the
        /// messages window.
        /// </summary>
        RepositoryItem _browserItem;
        AppData _appData;
        WizardMode _wizardMode;

        /// <summary>
        /// Created in RunCommandFile and read by the cancel handler and both UI completion
        /// callbacks.
        /// </summary>
        XMLScriptTask _xmlScriptTask;
        PrintWizardWindow _printWizardWindow;
        RunCommandFilePage _runCommandFilePage;
        PrintingPage _printingPage;
        Window _owner;
        LabelBrowser _labelBrowser;
        FolderNavigator.FolderNavigator _folderNavigator;
        /// <summary>
        /// True only if the navigator was Visible when Execute hid it, so a panel that was already
        /// hidden or collapsed is not made visible on restore.
        /// </summary>
        Boolean _restoreFolderNavigator;
        BreadCrumbControl.BreadCrumbControl _breadCrumb;
        Boolean _restoreBreadCrumb;

        #endregion Private Variables

        public CommandRunCommandFile_PrintWizard(WizardMode wizardMode, AppData appData, Window owner, LabelBrowser labelBrowser, FolderNavigator.FolderNavigator folderNavigator, BreadCrumbControl.BreadCrumbControl breadCrumb)
        {
            _wizardMode = wizardMode;
            _appData = appData;
            _owner = owner;
            _labelBrowser = labelBrowser;
            _folderNavigator = folderNavigator;
            _breadCrumb = breadCrumb;
        }

        #region ICommand Members

        /// <summary>
        /// Returns false only when no task manager exists. Otherwise it returns true even when the
        /// item is not a RepositoryFile, and in that case no wizard is shown.
        /// </summary>
        public Boolean Execute(ICommandItem item)
        {
            TaskManager taskManager = TaskManagerSingleton.GetInstance();
            if (taskManager == null)
                return false;

            if ( item != null
            &&   item.Data != null
            &&   item.Data is RepositoryFile
               )
            {
                RepositoryFile file = item.Data as RepositoryFile;
                _browserItem = item.Data as RepositoryFile;

                // Setup Print Wizard.
                _printWizardWindow = new PrintWizardWindow(_owner, _appData);
                _printWizardWindow.WizardCanceled += new EventHandler(PrintWizardWindow_WizardCanceled);
                _printWizardWindow.WizardFinished += new EventHandler(PrintWizardWindow_WizardFinished);

                if (_wizardMode == WizardMode.Full)
                {
                    _runCommandFilePage = new RunCommandFilePage();
                    _runCommandFilePage.RunButtonDescription = Resources.Control_Run;
                    _runCommandFilePage.PreviewImageDataContext = item;

                    _printingPage = new PrintingPage();
                    _printingPage.PreviewImageDataContext = item;
                    _printingPage.StatusMessage = Resources.Message_RunXmlScriptStatus;
                    _printingPage.StartPrinting += new EventHandler(PrintingPage_StartPrinting);
                    _printingPage.CancelPrinting += new EventHandler(PrintingPage_CancelPrinting);

                    // BtBatch
                    if (file.FileInfo != null
                        && file.FileInfo.Custom.ContainsKey("FileType")
                        && file.FileInfo.Custom.GetPropertyValue<FileTypeBase>("FileType") as FileTypeBtBatch != null)
                    {
                        _printWizardWindow.Title = Resources.Control_RunBtBatch;
                        _runCommandFilePage.DescriptionText = Resources.Control_RunBtBatchDescription;
                        _runCommandFilePage.RunButtonDescription = Resources.Control_Print;
                        _printingPage.StatusMessage = Resources.Message_RunBtBatchStatus;
                    }

                    _printWizardWindow.Add(_runCommandFilePage);
                    _printWizardWindow.Add(_printingPage);
                }
                else if (_wizardMode == WizardMode.InstantPrint)
                {
                    _printingPage = new PrintingPage();
                    _printingPage.PreviewImageDataContext = item;
                    _printingPage.StatusMessage = Resources.Message_RunXmlScriptStatus;
                    _printingPage.StartPrinting += new EventHandler(PrintingPage_StartPrinting);
                    _printingPage.CancelPrinting += new EventHandler(PrintingPage_CancelPrinting);

                    // BtBatch
                    if (file.FileInfo != null
                        && file.FileInfo.Custom.ContainsKey("FileType")
                        && file.FileInfo.Custom.GetPropertyValue<FileTypeBase>("FileType") as FileTypeBtBatch != null)
                    {
                        _printWizardWindow.Title = Resources.Control_RunBtBatch;
                        _printingPage.StatusMessage = Resources.Message_RunBtBatchStatus;
                    }

                    _printWizardWindow.Add(_printingPage);

                }

                // The browser items and panels stay hidden while the wizard is open.
                // WizardFinished and WizardCanceled undo this using the restore flags.
                _labelBrowser.ShowBrowserItems = false;

                _restoreFolderNavigator = _folderNavigator.Visibility == Visibility.Visible;
                if (_restoreFolderNavigator == true)
                    _folderNavigator.Visibility = Visibility.Hidden;

                _restoreBreadCrumb = _breadCrumb.Visibility == Visibility.Visible;
                if (_restoreBreadCrumb == true)
                    _breadCrumb.Visibility = Visibility.Hidden;

                // Blocks until the wizard closes. The restore that follows only sets the same
                // visibility values again, so it gives the same result even when a finish or
                // cancel path already ran.
                _printWizardWindow.ShowDialog();
                // Closed by its title bar, the wizard raised none of its events: the panels come back all the same.
                WizardCanceled();
            }

            // The result does not reflect whether the script ran or failed.
            return true;
        }

        void PrintingPage_StartPrinting(object sender, EventArgs e)
        {
            // The file's full path is passed as the command file name.
            RunCommandFile(_browserItem.FullName);
        }

        private void PrintingPage_CancelPrinting(object sender, EventArgs e)
        {
            // Detaching Completed before the abort keeps a completion from scheduling the success
            // path after the user has cancelled. This relies on RunCommandFile having already
            // created _xmlScriptTask.
            _xmlScriptTask.Completed -= new EventHandler<TaskEventArgs>(RunCommandFile_TaskCompleted);
            TerminateTask(_xmlScriptTask);
            WizardCanceled();
        }

        #endregion ICommand Members


        #region RunCommandFile Members

        void RunCommandFile(string commandFile)
        {
            try
            {
                // XMLSourceType.Filename makes the task read the script from the given path rather
                // than treat the string as XML text.
                this._xmlScriptTask = new XMLScriptTask(commandFile, XMLSourceType.Filename);

                // By default the task will close any open label formats after completion. 
                // To increase performance when you need to use some already open formats 
                // later in your code, you can set this property to False. 
                // If you do this, be careful to avoid memory leaks by explicitly closing 
                // any label formats that you do not need to keep open.
                this._xmlScriptTask.CloseFormatsAfterCompletion = false;
                // Queueing is deferred at Background priority, which is below rendering, so the
                // printing page can draw before the task is set up. The task object is passed
                // along as the callback argument.
                _printWizardWindow.Dispatcher.BeginInvoke(   DispatcherPriority.Background, new DispatcherOperationCallback(this.RunCommandFile_RunBackground), this._xmlScriptTask  );

            }
            catch (Exception e)
            {
                // Any failure while building the task becomes a single error message, and the
                // wizard then closes and the panels are restored.
                Messages messages = new Messages();
                messages.Add(new Message(e.Message, 0, MessageSeverity.Error, ""));
                CancelWizardAndDisplayMessages(messages);
            }
        }

        /// <summary>
        /// Runs on the wizard's dispatcher thread. It subscribes to the task events before queueing
        /// so that no outcome is raised before a handler is attached.
        /// </summary>
        private object RunCommandFile_RunBackground(object taskIn)
        {
            try
            {

                // Wire up the task events. This is how we will get notification
                // when the task has completed (or aborted or error).
                XMLScriptTask task = taskIn as XMLScriptTask;
                task.Completed += new EventHandler<TaskEventArgs>(RunCommandFile_TaskCompleted);
                task.Aborted += new EventHandler<TaskEventArgs>(RunCommandFile_TaskAborted);
                // Errors go to the same handler as completion, which tells them apart by the
                // task's Status.
                task.ErrorOccurred += new System.EventHandler<Seagull.BarTender.PrintServer.Tasks.TaskEventArgs>(RunCommandFile_TaskCompleted);

                TaskManager taskManager = TaskManagerSingleton.GetInstance();
                // With no task manager the task is never queued and none of its events will
                // arrive.
                if (taskManager != null)
                    taskManager.TaskQueue.QueueTask(task);

            }
            catch (Exception e)
            {
                Messages messages = new Messages();
                messages.Add(new Message(e.Message, 0, MessageSeverity.Error, ""));
                CancelWizardAndDisplayMessages(messages);
            }

            return null;
        }


        void RunCommandFile_TaskAborted(object sender, TaskEventArgs e)
        {
          // An aborted task stops the engine that was running it.
          e.TaskEngine.Terminate();
        }

        /// <summary>
        /// All UI work is sent through the wizard's dispatcher with BeginInvoke. Completed leads to
        /// the success path, Aborted does nothing here, and any other status leads to the error
        /// path.
        /// </summary>
        private void RunCommandFile_TaskCompleted(object sender, TaskEventArgs e)
        {
            // Completed
            XMLScriptTask task = sender as XMLScriptTask;
            if (task.Status == TaskStatus.Completed)
            {
                _printWizardWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(this.RunXmlScript_CompletedForUI), this._xmlScriptTask);
                return;
            }

                // Aborted
            else if (task.Status == TaskStatus.Aborted)
            {
            }

                // Error Occurred
            else
            {
                _printWizardWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(this.RunXmlScript_ErrorForUI), this._xmlScriptTask);
                return;
            } 
        }

        private object RunXmlScript_CompletedForUI(object taskIn)
        {
            // The page is marked done before the window closes. The messages are then shown with
            // the main window as owner, and the panels are restored last.
            _printingPage.PrintingIsDone = true;
            _printWizardWindow.Close();
           
            DisplayPrintMessages(_xmlScriptTask.Messages, _browserItem.FullName);
            WizardFinished();

            return null;

        }

        private object RunXmlScript_ErrorForUI(object taskIn)
        {
            // The error path closes the wizard, shows the task's own messages and restores the
            // panels.
            CancelWizardAndDisplayMessages(_xmlScriptTask.Messages);

            return null;
        }

        #endregion RunCommandFile Members

        #region PrintWizardWindow Members

        private void PrintWizardWindow_WizardFinished(object sender, EventArgs e)
        {
            WizardFinished();
        }

        private void PrintWizardWindow_WizardCanceled(object sender, EventArgs e)
        {
            WizardCanceled();
        }

        #endregion PrintWizardWindow Members

        #region Task Members

        /// <summary>
        /// If a task is not terminated correctly, it can lead problems within the software and prevent merging or printing in the future.
        /// This will ensure that if the task it terminated correctly or something goes wrong that is is handled correctly.
        /// </summary>
        private void TerminateTask(Task task)
        {
            // Any exception from AbortTask is swallowed, so the cancel path still goes on to
            // restore the UI.
            TaskManager taskManager = TaskManagerSingleton.GetInstance();

            try
            {
                if (taskManager != null)
                    taskManager.AbortTask(task);
            }
            catch (Exception)
            {
            }
        }

        #endregion Task Members

        #region Help Methods


        /// <summary>
        /// Messages are shown only for a RepositoryFile whose custom properties hold a "FileType".
        /// The window opens only if it reports HasMessages, so a clean run shows nothing.
        /// </summary>
        private void DisplayPrintMessages(Messages messages, string fileName)
        {
            if (_browserItem as RepositoryFile != null)
            {
                RepositoryFile file = _browserItem as RepositoryFile;
                if ( file.FileInfo != null && file.FileInfo.Custom.ContainsKey("FileType") ) 
                {
                    // The chosen resource is a format string that the file name fills in. A
                    // BtBatch file gets the batch title, and every other file type gets the XML
                    // script title.
                    string titleText = file.FileInfo.Custom.GetPropertyValue<FileTypeBase>("FileType") as FileTypeBtBatch != null ? Resources.Control_BTBatch : Resources.Control_XMLScript;
                    string messageTitle = string.Format(titleText, file.Name);

                    MessagesWindow messagesWindow = new MessagesWindow(messageTitle, messages, _appData);
                    if (messagesWindow.HasMessages == true)
                    {
                        messagesWindow.Owner = Application.Current.MainWindow;
                        messagesWindow.Title = Resources.Control_PrintCompleted;
                        messagesWindow.ShowDialog();
                    }
                }
            }
        }

        private void CancelWizardAndDisplayMessages(Messages messages)
        {
            // The wizard is closed before the modal messages window opens, so the two dialogs
            // never stack.
            _printWizardWindow.Close();

            DisplayPrintMessages(messages, _browserItem.FullName);

            WizardCanceled();
        }

        /// <summary>
        /// Does the same steps as WizardCanceled. It is reached from the wizard's finish event and
        /// from the success callback.
        /// </summary>
        private void WizardFinished()
        {
            _printWizardWindow.Close();

            _labelBrowser.ShowBrowserItems = true;

            // Restore FolderNavigator if needed
            if (_restoreFolderNavigator == true)
                _folderNavigator.Visibility = Visibility.Visible;

            // Restore BreadCrumb if needed
            if (_restoreBreadCrumb == true)
                _breadCrumb.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Called from the wizard's cancel event, the printing page's cancel, the error paths and
        /// once more after ShowDialog returns.
        /// </summary>
        private void WizardCanceled()
        {
            _printWizardWindow.Close();

            _labelBrowser.ShowBrowserItems = true;

            // Restore FolderNavigator if needed
            if (_restoreFolderNavigator == true)
                _folderNavigator.Visibility = Visibility.Visible;

            // Restore BreadCrumb if needed
            if (_restoreBreadCrumb == true)
                _breadCrumb.Visibility = Visibility.Visible;
        }

        #endregion Help Methods

    }
}
