/*
 * A list of email-trigger error codes that can count how many times a given code occurs.
 */
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Integrations.Integrations
{
   internal class EmailTriggerIntegrationErrorCodeList : List<EmailTriggerIntegrationErrorCode>
   {
      /// <summary>
      /// Returns 0 when the code is absent.
      /// </summary>
      internal int GetErrorCount(EmailTriggerIntegrationErrorCode errorCheck)
      {
         return this.Count(
            errorCode =>
            errorCode == errorCheck);
      }
   }
}
