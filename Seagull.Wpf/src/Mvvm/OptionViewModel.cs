namespace Seagull.Wpf.Mvvm
{
    /// <summary>One choice of a list of options: the value, its display name and description, enabled and selected states.</summary>
    public class OptionViewModel<T> : PropertyNotifierBase
    {
        private string _displayName;
        private string _description;
        private bool _isEnabled;
        private bool _isSelected;

        public OptionViewModel(string displayName, T value, bool isEnabled = true, string description = null)
        {
            _displayName = displayName;
            Value = value;
            _isEnabled = isEnabled;
            _description = description;
        }

        /// <summary>An option with a sort key for lists ordered by it.</summary>
        public OptionViewModel(string displayName, T value, int sortValue, bool isEnabled) : this(displayName, value, isEnabled)
        {
            SortValue = sortValue;
        }

        public T Value { get; private set; }

        public int SortValue { get; private set; }

        /// <summary>Value, under the name some callers use.</summary>
        public T OptionValue
        {
            get { return Value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value, () => DisplayName); }
        }

        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value, () => Description); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value, () => IsEnabled); }
        }

        /// <summary>IsEnabled, under the name some callers use.</summary>
        public bool IsOptionEnabled
        {
            get { return IsEnabled; }
            set { IsEnabled = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value, () => IsSelected); }
        }

        public override string ToString()
        {
            return _displayName;
        }
    }
}
