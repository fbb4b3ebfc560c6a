/*
 * Internal codes naming email trigger failures: POP3 connection, login, retrieval, update and
 * deletion, plus saving files and sending mail.
 */
namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// Each member has an explicit number, so reordering members does not change the value of any
    /// name.
    /// </summary>
    internal enum EmailTriggerIntegrationErrorCode
    {
        Pop3ConnectingToServerTimeout = 0,

        Pop3ConnectionError = 1,

        Pop3AuthenticationFailed = 2,

        RetrieveMessagesFailed = 3,

        Pop3UpdateStateFailed = 4,

        Pop3DeleteMailFailed = 5,

        Pop3ConnectionKickOff = 6,

        SaveFileFailure = 7,

        SendEmailFailure = 8,

        Empty = 9
    }
}
