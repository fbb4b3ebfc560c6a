/*
 * Wraps a print scheduler ActionMessage for the portal's views. The constructor resolves a
 * severity icon URL, and ClientValue exposes the text and a severity string for the client. A null
 * message is replaced with an empty Information message so that ClientValue can still read a
 * severity.
 */
using Seagull.Services.PrintScheduler;
using System.Web;
using System.Web.Mvc;

namespace Seagull.Web.BarTender.PrintPortal
{
    public class PrintPortalPrintMessage
    {
        public enum Severity
        {
            Info,
            Warn,
            Error
        }

        private ActionMessage _message;

        public string SeverityImage { get; set; }
        public string Text { get; set; }

        /// <summary>
        /// A non-null message needs HttpContext.Current with a request, because the icon URL is
        /// resolved through a UrlHelper built from that request. On null input the method returns
        /// before Text and SeverityImage are assigned, so both stay null.
        /// </summary>
        public PrintPortalPrintMessage(ActionMessage message)
        {
            _message = message;
            if (_message == null)
            {
                _message = new ActionMessage();
                _message.Category = string.Empty;
                _message.Severity = ActionMessage.MessageSeverity.Information;
                _message.ID = 0;
                _message.Text = string.Empty;
                return;
            }

            // A message with ID 2622 is treated as an error whatever severity it arrived with. The
            // change is made on the passed-in object itself, since _message refers to it.
            if (_message.ID == 2622)
            {
                _message.Severity = ActionMessage.MessageSeverity.Error;
            }
            Text = _message.Text;

            var urlHelper = new UrlHelper(HttpContext.Current.Request.RequestContext);
            // A severity outside these three cases leaves SeverityImage unset.
            switch (_message.Severity)
            {
                case ActionMessage.MessageSeverity.Error:
                    SeverityImage = urlHelper.Content("~/Content/Images/error.png");
                    break;
                case ActionMessage.MessageSeverity.Information:
                    SeverityImage = urlHelper.Content("~/Content/Images/info.png");
                    break;
                case ActionMessage.MessageSeverity.Warning:
                    SeverityImage = urlHelper.Content("~/Content/Images/warn.png");
                    break;
            }
        }

        /// <summary>
        /// Returns an anonymous object holding Text and a lowercase severity string; for example, a
        /// Warning message gives Severity "warn". Any other severity gives an empty string.
        /// </summary>
        public object ClientValue
        {
            get
            {
                string ret = string.Empty;
                switch (_message.Severity)
                {
                    case ActionMessage.MessageSeverity.Error:
                        ret = "error";
                        break;
                    case ActionMessage.MessageSeverity.Information:
                        ret = "info";
                        break;
                    case ActionMessage.MessageSeverity.Warning:
                        ret = "warn";
                        break;
                }
                return new
                {
                    Text = Text,
                    Severity = ret
                };
            }
        }
    }
}
