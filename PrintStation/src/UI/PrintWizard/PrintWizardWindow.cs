using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PrintStation.Support;

namespace PrintStation.UI.PrintWizard
{
    /// <summary>
    /// A dialog that shows its pages in turn: a run page goes on to the next page when its button is pressed, a
    /// printing page starts printing when it is shown.
    /// </summary>
    public class PrintWizardWindow : Window
    {
        private readonly List<UserControl> _pages = new List<UserControl>();

        public PrintWizardWindow(Window owner, AppData appData)
        {
            Owner = owner;
            Title = Properties.Resources.Control_PrintStation;
            Width = 420;
            Height = 240;
            WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            Loaded += (sender, e) => ShowPage(0);
        }

        public event EventHandler WizardCanceled;

        /// <summary>
        /// Raised by whoever ends the wizard with its work done; the pages themselves end it by closing it.
        /// </summary>
        public event EventHandler WizardFinished;

        public void Add(UserControl page)
        {
            _pages.Add(page);
            var runPage = page as RunCommandFilePage;
            if (runPage != null)
            {
                runPage.Run += (sender, e) => ShowPage(_pages.IndexOf(page) + 1);
                runPage.Cancel += (sender, e) => { if (WizardCanceled != null) WizardCanceled(this, EventArgs.Empty); };
            }
        }

        private void ShowPage(int index)
        {
            if (index < _pages.Count)
            {
                Content = _pages[index];
                var printingPage = Content as PrintingPage;
                if (printingPage != null)
                {
                    printingPage.Start();
                }
            }
        }

        internal static Button NewButton(string text, RoutedEventHandler click)
        {
            var button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(12, 2, 12, 2), HorizontalAlignment = HorizontalAlignment.Right };
            button.Click += click;
            return button;
        }

        internal static TextBlock NewPreview(string path)
        {
            var preview = new TextBlock { Margin = new Thickness(4), FontWeight = FontWeights.Bold };
            preview.SetBinding(TextBlock.TextProperty, new Binding(path));
            return preview;
        }
    }

    /// <summary>
    /// Names the command file and waits for the user to run it.
    /// </summary>
    public class RunCommandFilePage : UserControl
    {
        private readonly TextBlock _preview = PrintWizardWindow.NewPreview("Data.Name");
        private readonly TextBlock _description = new TextBlock { Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap, Text = Properties.Resources.Control_RunXmlScriptDescription };
        private readonly Button _runButton;

        public RunCommandFilePage()
        {
            _runButton = PrintWizardWindow.NewButton(Properties.Resources.Control_Run, (sender, e) => { if (Run != null) Run(this, EventArgs.Empty); });
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(_runButton);
            buttons.Children.Add(PrintWizardWindow.NewButton(Properties.Resources.Control_Cancel, (sender, e) => { if (Cancel != null) Cancel(this, EventArgs.Empty); }));
            var panel = new StackPanel();
            panel.Children.Add(_preview);
            panel.Children.Add(_description);
            panel.Children.Add(buttons);
            Content = panel;
        }

        internal event EventHandler Run;

        internal event EventHandler Cancel;

        public object PreviewImageDataContext
        {
            get { return _preview.DataContext; }
            set { _preview.DataContext = value; }
        }

        public string DescriptionText
        {
            get { return _description.Text; }
            set { _description.Text = value; }
        }

        public string RunButtonDescription
        {
            get { return (string)_runButton.Content; }
            set { _runButton.Content = value; }
        }
    }

    /// <summary>
    /// Shown while the command file prints: asks for printing to start when shown and lets the user cancel it.
    /// </summary>
    public class PrintingPage : UserControl
    {
        private readonly TextBlock _preview = PrintWizardWindow.NewPreview("Data.Name");
        private readonly TextBlock _status = new TextBlock { Margin = new Thickness(4) };
        private readonly Button _cancelButton;

        public PrintingPage()
        {
            _cancelButton = PrintWizardWindow.NewButton(Properties.Resources.Control_Cancel, (sender, e) => { if (!PrintingIsDone && CancelPrinting != null) CancelPrinting(this, EventArgs.Empty); });
            var panel = new StackPanel();
            panel.Children.Add(_preview);
            panel.Children.Add(_status);
            panel.Children.Add(_cancelButton);
            Content = panel;
        }

        public event EventHandler StartPrinting;

        public event EventHandler CancelPrinting;

        public object PreviewImageDataContext
        {
            get { return _preview.DataContext; }
            set { _preview.DataContext = value; }
        }

        public string StatusMessage
        {
            get { return _status.Text; }
            set { _status.Text = value; }
        }

        public bool PrintingIsDone { get; set; }

        internal void Start()
        {
            if (StartPrinting != null)
            {
                StartPrinting(this, EventArgs.Empty);
            }
        }
    }
}
