// Stand-in for DevExpress.Mvvm (DevExpress MVVM library, not served): the DelegateCommand the view models bind.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace DevExpress.Mvvm
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(T parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute(Convert(parameter));
        }

        void ICommand.Execute(object parameter)
        {
            Execute(Convert(parameter));
        }

        private static T Convert(object parameter)
        {
            if (parameter == null || parameter is T)
                return (T)parameter;
            if (typeof(T) == typeof(string))
                return (T)(object)parameter.ToString();
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFrom(parameter);
        }
    }
}

namespace DevExpress.Mvvm.UI.Interactivity
{
    // The suite only names this namespace in a using line.
    internal static class NamespaceDeclaration
    {
    }
}
