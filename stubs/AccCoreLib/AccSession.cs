// Stand-in for AccCoreLib, the COM interop library of the AOL Instant Messenger SDK (acccore.dll), which
// NuGet does not serve and whose network is shut down. Only the members the AIM channel (part 038) calls.
// Signing on connects at once; every IM sent is recorded in AccSession.Sent as "recipient: text".
using System;
using System.Collections.Generic;

namespace AccCoreLib
{
    public enum AccSessionState
    {
        ACC_STATE_DISCONNECTED,
        ACC_STATE_CONNECTED
    }

    public enum AccResult
    {
        ACC_S_OK,
        ACC_E_IMSERVICE_TEMPBLOCKED,
        ACC_E_INVALID_SCREENNAME,
        ACC_E_IMSERVICE_INVALID_LOGIN,
        ACC_E_APIVERSION_OUTOFDATE
    }

    public enum AccImSessionType
    {
        ACC_IM_SESSION_TYPE_CHAT
    }

    public delegate void DAccEvents_OnStateChangeEventHandler(AccSession session, AccSessionState state, AccResult hr);

    public class AccIm
    {
        public AccIm(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public class AccImSession
    {
        private string _recipient;

        public AccImSession(string recipient) { _recipient = recipient; }

        public void SendIm(AccIm im)
        {
            lock (AccSession.Sent)
                AccSession.Sent.Add(_recipient + ": " + im.Text);
        }
    }

    public class AccSession
    {
        /// <summary>Every IM sent, as "recipient: text".</summary>
        public static readonly List<string> Sent = new List<string>();

        public event DAccEvents_OnStateChangeEventHandler OnStateChange;

        public AccSessionState State { get; private set; }
        public string Identity { get; set; }

        public void SignOn(string password)
        {
            SetState(AccSessionState.ACC_STATE_CONNECTED);
        }

        public void SignOff()
        {
            SetState(AccSessionState.ACC_STATE_DISCONNECTED);
        }

        public AccImSession CreateImSession(string userName, AccImSessionType type)
        {
            return new AccImSession(userName);
        }

        public AccIm CreateIm(string text, string mimeType)
        {
            return new AccIm(text);
        }

        private void SetState(AccSessionState state)
        {
            State = state;
            if (OnStateChange != null)
                OnStateChange(this, state, AccResult.ACC_S_OK);
        }
    }
}
