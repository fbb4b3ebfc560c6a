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
    /// A page of a wizard: the page that follows it (null for the last one).
    /// </summary>
    public interface IWizardPage : IScreen
    {
        IWizardPage NextPage { get; }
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
