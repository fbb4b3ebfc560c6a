using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PrintStation.Support;
using Seagull.BarTender.Print;

namespace PrintStation.UI.StandardWindows
{
    /// <summary>
    /// Lists the messages of a print job under a heading.
    /// </summary>
    public class MessagesWindow : Window
    {
        public MessagesWindow(string title, Messages messages, AppData appData)
        {
            Title = title;
            Width = 480;
            Height = 300;
            HasMessages = messages != null && messages.Any();
            var panel = new DockPanel();
            var heading = new TextBlock { Text = title, Margin = new Thickness(4), FontWeight = FontWeights.Bold };
            DockPanel.SetDock(heading, Dock.Top);
            panel.Children.Add(heading);
            panel.Children.Add(new ListBox { ItemsSource = HasMessages ? messages.Select(m => string.Format("{0}: {1}", m.Severity, m.Text)).ToList() : null });
            Content = panel;
        }

        public bool HasMessages { get; private set; }
    }
}
