namespace Seagull.Wpf.Mvvm
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;
    using Caliburn.Micro;

    /// <summary>
    /// A screen that validates its properties through its own methods named Validate{PropertyName}, taking no
    /// arguments and returning a <see cref="ValidationResult"/> (ValidationResult.Success when the value is valid).
    /// Bindings read the errors through <see cref="IDataErrorInfo"/>; HasErrors runs every such method.
    /// </summary>
    public abstract class ScreenWithValidation<TViewModel> : Screen, IDataErrorInfo
        where TViewModel : ScreenWithValidation<TViewModel>
    {
        private const string ValidatePrefix = "Validate";

        private static readonly Dictionary<string, MethodInfo> Validators = typeof(TViewModel)
            .GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(m => m.Name.StartsWith(ValidatePrefix, StringComparison.Ordinal) && m.Name.Length > ValidatePrefix.Length
                        && m.ReturnType == typeof(ValidationResult) && m.GetParameters().Length == 0)
            .GroupBy(m => m.Name.Substring(ValidatePrefix.Length))
            .ToDictionary(g => g.Key, g => g.First());

        public bool HasErrors
        {
            get { return Validators.Keys.Any(p => GetError(p) != null); }
        }

        public string Error
        {
            get { return string.Join(Environment.NewLine, Validators.Keys.Select(GetError).Where(e => e != null)); }
        }

        public string this[string columnName]
        {
            get
            {
                var error = GetError(columnName);
                OnColumnError(columnName, ref error);
                return error;
            }
        }

        /// <summary>Called when a binding asks for a property's error; derived pages may change it or react to it.</summary>
        protected virtual void OnColumnError(string columnName, ref string error)
        {
            OnPropertyChanged(new PropertyChangedEventArgs("HasErrors"));
        }

        private string GetError(string propertyName)
        {
            MethodInfo validator;
            if (propertyName == null || !Validators.TryGetValue(propertyName, out validator))
                return null;
            ValidationResult result;
            try
            {
                result = (ValidationResult)validator.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            return result == ValidationResult.Success ? null : result.ErrorMessage;
        }
    }
}
