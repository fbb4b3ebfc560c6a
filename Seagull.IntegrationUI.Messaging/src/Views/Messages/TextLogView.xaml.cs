namespace Seagull.IntegrationUI.Messaging.Views.Messages
{
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using Caliburn.Micro;
    using Ninject;
    using Seagull.IntegrationUI.Messaging.ViewModels.Messages;

    /// <summary>
    /// Interaction logic for TextLogView.xaml
    /// </summary>
    public partial class TextLogView : IHandle<LogMessageInControlMessage>, IHandle<LogMessageSearchMessage>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TextLogView" /> class.
        /// </summary>
        [Inject]
        public TextLogView(IEventAggregator eventAggregator)
        {
            InitializeComponent();

            //// subscribe to all the messages of the LogControl
            eventAggregator.Subscribe(this);
        }

        /// <summary>
        /// Adds a LogMessageInControlMessage to richTextBox of LogControl
        /// </summary>
        /// <param name="message">LogMessageInControlMessage</param>
        public void Handle(LogMessageInControlMessage message)
        {
            // Add new text to control
            TextRange tr =
            new TextRange(this._richTextBox.Document.ContentEnd,
                          this._richTextBox.Document.ContentEnd);

            // Each entry ends with a carriage return, which RichTextBox treats as a paragraph
            // break.
            tr.Text = string.Format("{0}> {1}\r", message.Name, message.Message);
            tr.ApplyPropertyValue(TextElement.ForegroundProperty,
                      (message.Level == LogMessageInControlMessage.SeverityLevel.Error) ? Brushes.Red : Brushes.Black);

            // Scroll to bottom of richTextBox
            this._richTextBox.ScrollToEnd();
        }

        public void Handle(LogMessageSearchMessage message)
        {
            // //find all occurences of the search text and highlight them
            TextRange screenRange = new TextRange(this._richTextBox.Document.ContentStart,
                                                  this._richTextBox.Document.ContentEnd);
            // Highlights from the previous search are removed first, so an empty search just
            // clears them.
            screenRange.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.Transparent);

            if (string.IsNullOrWhiteSpace(message.SearchText))
            {
                return;
            }

            var documentRange = new TextRange(this._richTextBox.Document.ContentStart,
                                                  this._richTextBox.Document.ContentEnd);
            TextRange range = documentRange;
            while (range != null)
            {
                // Each match is searched for again in the text after the previous match, so
                // matches that overlap are not highlighted twice.
                range = this.FindTextInRange(range, message.SearchText);
                if (range == null)
                {
                    break;
                }

                range.ApplyPropertyValue(TextElement.BackgroundProperty, Brushes.LightBlue);
                // Searching resumes at the end of the match. Because the range shrinks every time,
                // the loop always ends.
                range = new TextRange(range.End, this._richTextBox.Document.ContentEnd);
            }
        }

        /// <summary>
        /// Finds the text in the range of the text document.
        /// </summary>
        /// <param name="searchRange">The search range.</param>
        /// <param name="searchText">The search text.</param>
        /// <returns>The range where the search text was found.</returns>
        private TextRange FindTextInRange(TextRange searchRange, string searchText)
        {
            // Search the text in the range.
            int offset = searchRange.Text.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase);

            // If not found, exit.
            if (offset < 0)
            {
                return null;
            }

            // Found it. Locate the result.
            TextPointer startPoint = this.GetTextPositionAtOffset(searchRange.Start, offset);
            return new TextRange(startPoint, this.GetTextPositionAtOffset(startPoint, searchText.Length));
        }

        /// <summary>
        /// Gets the position of the text at the offset.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="characterCount">The character count.</param>
        /// <returns>The text position at the specified offset.</returns>
        private TextPointer GetTextPositionAtOffset(TextPointer position, int characterCount)
        {
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    int count = position.GetTextRunLength(LogicalDirection.Forward);
                    // Uses <=, so an offset exactly at the end of a run resolves inside that run
                    // rather than at the start of the next element.
                    if (characterCount <= count)
                    {
                        return position.GetPositionAtOffset(characterCount);
                    }

                    // Text characters are subtracted here. A paragraph end uses up the line break
                    // that the range text holds for it; other element boundaries use none of the count.
                    characterCount -= count;
                }
                else if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd
                         && position.Parent is Paragraph)
                {
                    characterCount -= System.Environment.NewLine.Length;
                }

                TextPointer nextContextPosition = position.GetNextContextPosition(LogicalDirection.Forward);
                if (nextContextPosition == null)
                {
                    // When the count runs past the end of the document, the last position reached
                    // is returned instead of null.
                    return position;
                }

                position = nextContextPosition;
            }

            return position;
        }
    }
}
