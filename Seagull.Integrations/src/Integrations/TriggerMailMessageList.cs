using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using OpenPop.Pop3;
using OpenPop.Common.Logging;
using OpenPop.Common;
using System.Security.Cryptography;
using OpenPop.Mime;
using Seagull.Integrations.Mail;
using Seagull.Integrations.Properties;
using System.Net.Security;
using Seagull.Integrations.Actions;
using Seagull.Framework.Execution;
using Seagull.Framework.Logging;
using Seagull.Framework.Infrastructure.Execution;
using Message = OpenPop.Mime.Message;
using Seagull.Framework.Utility;

namespace Seagull.Integrations.Integrations
{
    internal class TriggerMailMessageList : List<TriggerMailMessage>
    {
        /// <summary>
        /// Get match messages by subject filter.
        /// </summary>
        /// <param name="subject">wildcard subject filter</param>
        /// <param name="useRegularExpression">if True, the subject is a regular-expression string; if False, the subject is a wildcard string.</param>
        /// <returns>the matched mail message</returns>
        internal TriggerMailMessageList GetMatchedMessages(string subject, bool useRegularExpression)
        {
            // Matching ignores case. With a wildcard, the subject is converted to a regex first,
            // and an invalid regex string throws ArgumentException here.
            Regex filter = new Regex(useRegularExpression ? subject : StringUtility.WildcardToRegexPattern(subject), RegexOptions.IgnoreCase);

            // A message whose Subject header is null is matched as an empty subject.
            var matchMessageList = this.Where(msg => filter.IsMatch(msg.MimeMessage.Headers.Subject ?? string.Empty));

            // A new list is returned, so the original list keeps every message.
            TriggerMailMessageList returnTriggerMailMessages = new TriggerMailMessageList();

            foreach (var e in matchMessageList)
            {
                returnTriggerMailMessages.Add(e);
            }
            return returnTriggerMailMessages;
        }
    }
}
