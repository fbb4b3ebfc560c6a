/*
 * Carries a search text, set by the constructor and changeable later through its property.
 */
using Seagull.Framework.Helpers;

namespace Seagull.IntegrationUI.Messaging.ViewModels.Messages
{
    public class LogMessageSearchMessage
    {
        public LogMessageSearchMessage(string searchText)
        {
            SearchText = searchText;
        }

        public string SearchText { get; set; }
    }
}
