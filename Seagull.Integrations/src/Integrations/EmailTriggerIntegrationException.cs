/*
 * An email-trigger exception that carries an error code; its message is the caller's text, forced
 * to end in a single period, followed by the inner exception's flattened message.
 */
using System;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations.Integrations
{
    internal class EmailTriggerIntegrationException : Exception
    {
        internal EmailTriggerIntegrationErrorCode ErrorCode { get; set; }

        internal EmailTriggerIntegrationException(EmailTriggerIntegrationErrorCode errorCode, string message, Exception ex) :
            base(string.Format("{0} {1}", (message.TrimEnd('.') + "."), ex.FlattenMessage()))
        {
            this.ErrorCode = errorCode;
        }
    }
}
