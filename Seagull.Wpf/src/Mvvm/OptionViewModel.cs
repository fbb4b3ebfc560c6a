namespace Seagull.Wpf.Mvvm
{
    /// <summary>One choice of a list of options: the value, its display name and description, enabled and selected states.</summary>
    public class OptionViewModel<T> : PropertyNotifierBase
    {
        private string _displayName;
        private string _description;
        private bool _isEnabled;
        private bool _isSelected;

        public OptionViewModel(string displayName, T value, bool isEnabled)
        {
            _displayName = displayName;
            Value = value;
            _isEnabled = isEnabled;
        }

        public T Value { get; private set; }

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
