using Seagull.Wpf.Controls;
namespace Seagull.Administration.Common.Models
{
    /// <summary>
    /// Interface for page models needing a modal notification panel.
    /// </summary>
    public interface IPageModalNotification
    {
        /// <summary>
        /// When true, the page shows the panel with the type and text given by the next two
        /// members.
        /// </summary>
        bool ShowModalNotification { get; }
        NotificationPanelType ModalNotificationType { get; }
        string ModalNotificationText { get; }
        /// <summary>
        /// Receives the identifier of the hyperlink clicked inside the notification text.
        /// </summary>
        void OnHyperlinkClick(string hyperlinkId);
    }
}
