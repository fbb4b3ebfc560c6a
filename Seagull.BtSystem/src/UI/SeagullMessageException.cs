using System;

namespace Seagull.BtSystem.UI
{
    /// <summary>
    /// An error to be shown to the user as a numbered message (SeagullMessage.Show(MsgNum, Parameters)).
    /// </summary>
    public class SeagullMessageException : Exception
    {
        public SeagullMessageException(SeagullMessage.MsgNum msgNum, params string[] parameters)
            : base(SeagullMessage.GetText(msgNum, parameters))
        {
            MsgNum = msgNum;
            Parameters = parameters ?? new string[0];
        }

        public SeagullMessage.MsgNum MsgNum { get; private set; }

        public string[] Parameters { get; private set; }
    }
}
