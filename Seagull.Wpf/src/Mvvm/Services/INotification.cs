namespace Seagull.Wpf.Mvvm.Services
{
    using System.Windows;

    /// <summary>Buttons a notification offers (Ok and OK are one value).</summary>
    public enum NotificationResultOption
    {
        OK,
        Ok = OK,
        YesNo,
        YesNoCancel,
        YesCancel
    }

    public enum NotificationImage
    {
        None,
        Error,
        Warning,
        Question,
        Information,
        Critical,
        Exclamation,
        Check
    }

    /// <summary>The button the user chose (Ok and OK are one value).</summary>
    public enum NotificationResult
    {
        None,
        OK,
        Ok = OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>Shows a message to the user and returns the button chosen.</summary>
    public interface INotification
    {
        NotificationResult Notify(string message);
        NotificationResult Notify(string message, string caption);
        NotificationResult Notify(string message, string caption, NotificationResultOption option);
        NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image);
        NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image, NotificationResult defaultResult);
    }

    /// <summary>The notification service as a message box owned by the application's active window.</summary>
    public class MessageBoxNotification : INotification
    {
        public NotificationResult Notify(string message)
        {
            return Notify(message, string.Empty);
        }

        public NotificationResult Notify(string message, string caption)
        {
            return Notify(message, caption, NotificationResultOption.OK);
        }

        public NotificationResult Notify(string message, string caption, NotificationResultOption option)
        {
            return Notify(message, caption, option, NotificationImage.None);
        }

        public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image)
        {
            return Notify(message, caption, option, image, NotificationResult.None);
        }

        public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image, NotificationResult defaultResult)
        {
            var buttons = option == NotificationResultOption.YesNo ? MessageBoxButton.YesNo
                : option == NotificationResultOption.YesNoCancel ? MessageBoxButton.YesNoCancel
                : option == NotificationResultOption.YesCancel ? MessageBoxButton.OKCancel
                : MessageBoxButton.OK;
            MessageBoxImage icon;
            switch (image)
            {
                case NotificationImage.Error:
                case NotificationImage.Critical:
                    icon = MessageBoxImage.Error;
                    break;
                case NotificationImage.Warning:
                case NotificationImage.Exclamation:
                    icon = MessageBoxImage.Warning;
                    break;
                case NotificationImage.Question:
                    icon = MessageBoxImage.Question;
                    break;
                case NotificationImage.Information:
                case NotificationImage.Check:
                    icon = MessageBoxImage.Information;
                    break;
                default:
                    icon = MessageBoxImage.None;
                    break;
            }
            var owner = Application.Current == null ? null : Application.Current.MainWindow;
            var result = owner == null
                ? MessageBox.Show(message, caption, buttons, icon, ToMessageBoxResult(defaultResult, option))
                : MessageBox.Show(owner, message, caption, buttons, icon, ToMessageBoxResult(defaultResult, option));
            switch (result)
            {
                case MessageBoxResult.Yes:
                    return NotificationResult.Yes;
                case MessageBoxResult.No:
                    return NotificationResult.No;
                case MessageBoxResult.Cancel:
                    return NotificationResult.Cancel;
                case MessageBoxResult.OK:
                    // A Yes/Cancel choice is shown as OK/Cancel: OK stands for Yes.
                    return option == NotificationResultOption.YesCancel ? NotificationResult.Yes : NotificationResult.OK;
                default:
                    return NotificationResult.None;
            }
        }

        private static MessageBoxResult ToMessageBoxResult(NotificationResult result, NotificationResultOption option)
        {
            switch (result)
            {
                case NotificationResult.Yes:
                    return option == NotificationResultOption.YesCancel ? MessageBoxResult.OK : MessageBoxResult.Yes;
                case NotificationResult.No:
                    return MessageBoxResult.No;
                case NotificationResult.Cancel:
                    return MessageBoxResult.Cancel;
                case NotificationResult.OK:
                    return MessageBoxResult.OK;
                default:
                    return MessageBoxResult.None;
            }
        }
    }
}
