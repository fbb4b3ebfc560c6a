namespace Seagull.Wpf.Settings
{
    using System.Windows;

    /// <summary>Where a window's size and position are kept between runs (handed in by the host).</summary>
    public interface IWpfWindowSettingService
    {
        bool TryGetWindowBounds(string windowKey, out Rect bounds);
        void SetWindowBounds(string windowKey, Rect bounds);
    }

    public static class WindowSettingsExtensions
    {
        /// <summary>Restores the window's saved size and position, when saved and still on a screen.</summary>
        public static void InitializeSizeAndPosition(this Window window, IWpfWindowSettingService service)
        {
            Rect bounds;
            if (!service.TryGetWindowBounds(window.GetType().FullName, out bounds) || bounds.IsEmpty)
                return;
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            if (!screen.IntersectsWith(bounds))
                return;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = bounds.Left;
            window.Top = bounds.Top;
            window.Width = bounds.Width;
            window.Height = bounds.Height;
        }

        public static void SaveSizeAndPosition(this Window window, IWpfWindowSettingService service)
        {
            var bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
            service.SetWindowBounds(window.GetType().FullName, bounds);
        }
    }
}
