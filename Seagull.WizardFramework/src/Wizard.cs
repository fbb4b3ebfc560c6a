using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Windows.Input;
using Caliburn.Micro;

namespace Seagull.WizardFramework
{
    public enum NavigateDirection
    {
        Forward,
        Backward,
    }

    /// <summary>
    /// A page of a wizard: the page that follows it (null for the last one), and whether the user may move on to it
    /// or finish the wizard here.
    /// </summary>
    public interface IWizardPage : IScreen
    {
        IWizardPage NextPage { get; }

        bool CanMoveNext { get; }

        bool CanFinish { get; }
    }

    /// <summary>
    /// The wizard as its pages see it: the direction of the move that brought the current page.
    /// </summary>
    public interface IWizardController
    {
        NavigateDirection Direction { get; }
    }

    /// <summary>
    /// A page that checks, before the wizard moves on, that it may be left: the steps run in turn, then
    /// IsTransitionValid tells the outcome.
    /// </summary>
    public interface IValidateTransition
    {
        bool IsTransitionValid { get; }

        IEnumerable<IResult> ValidateTransition();
    }

    /// <summary>
    /// A view holding a password box, whose text isn't bindable.
    /// </summary>
    public interface IHavePassword
    {
        string Password { get; set; }
    }

    /// <summary>
    /// Shows a view model as a modal dialog through the window manager, with the window settings in Settings
    /// (Title, ResizeMode, Width, ...).
    /// </summary>
    public class ShowDialog : IResult
    {
        public ShowDialog(object viewModel)
        {
            ViewModel = viewModel;
        }

        public static ShowDialog Of<T>()
        {
            return new ShowDialog(IoC.Get<T>());
        }

        public event EventHandler<ResultCompletionEventArgs> Completed;

        public object ViewModel { get; private set; }

        private readonly ExpandoObject _settings = new ExpandoObject();

        public dynamic Settings
        {
            get { return _settings; }
        }

        public bool? Result { get; private set; }

        public bool? Show()
        {
            Result = IoC.Get<IWindowManager>().ShowDialog(ViewModel, null, _settings);
            return Result;
        }

        public void Execute(ActionExecutionContext context)
        {
            Show();
            if (Completed != null)
            {
                Completed(this, new ResultCompletionEventArgs { WasCancelled = Result != true });
            }
        }
    }

    /// <summary>
    /// A step that ends when its task does (back on the thread that started it, where it has a synchronization
    /// context).
    /// </summary>
    public class TaskResult : IResult
    {
        private readonly System.Threading.Tasks.Task _task;

        public TaskResult(System.Threading.Tasks.Task task)
        {
            _task = task;
        }

        public event EventHandler<ResultCompletionEventArgs> Completed;

        public void Execute(ActionExecutionContext context)
        {
            var scheduler = System.Threading.SynchronizationContext.Current != null
                ? System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext()
                : System.Threading.Tasks.TaskScheduler.Default;
            _task.ContinueWith(task =>
            {
                if (Completed != null)
                {
                    Completed(this, new ResultCompletionEventArgs { Error = task.Exception, WasCancelled = task.IsCanceled });
                }
            }, scheduler);
        }
    }

    /// <summary>
    /// Runs a page's steps in turn, each when the one before has completed, then calls done (also after a step
    /// that failed or was cancelled, which ends the run).
    /// </summary>
    public static class StepRunner
    {
        public static void Run(IEnumerable<IResult> steps, object target, Action done)
        {
            Next(steps.GetEnumerator(), new ActionExecutionContext { Target = target }, done);
        }

        private static void Next(IEnumerator<IResult> steps, ActionExecutionContext context, Action done)
        {
            if (!steps.MoveNext())
            {
                done();
                return;
            }
            IResult step = steps.Current;
            EventHandler<ResultCompletionEventArgs> completed = null;
            completed = (sender, e) =>
            {
                step.Completed -= completed;
                if (e.Error == null && !e.WasCancelled)
                    Next(steps, context, done);
                else
                    done();
            };
            step.Completed += completed;
            step.Execute(context);
        }
    }

    /// <summary>
    /// Steps that show the wait cursor while a wizard step works, and take it away.
    /// </summary>
    public class BusyLoader : IResult
    {
        private readonly bool _busy;

        private BusyLoader(bool busy, string message)
        {
            _busy = busy;
            Message = message;
        }

        public event EventHandler<ResultCompletionEventArgs> Completed;

        public string Message { get; private set; }

        public static BusyLoader Show(string message)
        {
            return new BusyLoader(true, message);
        }

        public static BusyLoader Hide()
        {
            return new BusyLoader(false, null);
        }

        public void Execute(ActionExecutionContext context)
        {
            Mouse.OverrideCursor = _busy ? Cursors.Wait : null;
            if (Completed != null)
            {
                Completed(this, new ResultCompletionEventArgs());
            }
        }
    }
}

namespace Seagull.WizardFramework
{
    using System.Windows;
    using Caliburn.Micro;

    /// <summary>
    /// The wizard's message box: its buttons, title and text are set, then it is shown as a dialog.
    /// </summary>
    public interface IWizardMessageBox
    {
        void Initialize(MessageBoxButton buttons, string title, string message);
    }

    public class WizardMessageBoxViewModel : Screen, IWizardMessageBox
    {
        public MessageBoxButton Buttons { get; private set; }

        public string Message { get; private set; }

        public void Initialize(MessageBoxButton buttons, string title, string message)
        {
            Buttons = buttons;
            DisplayName = title;
            Message = message;
        }

        public void Ok()
        {
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
