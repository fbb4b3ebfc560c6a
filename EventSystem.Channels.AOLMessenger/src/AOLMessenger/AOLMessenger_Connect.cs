using System;
using System.Diagnostics;
using AccCoreLib;
using EventSystem.Router;

namespace EventSystem.Channels.AOLMessenger
{
    internal partial class AOLMessenger
    {
        /// <summary>
        /// Runs on the STA thread that AOLConnection starts: creates the session, signs on and runs
        /// the message loop until SendMessage signs off and exits the thread. A failure is kept in
        /// ChannelException for AOLConnection to throw.
        /// </summary>
        public void Connect()
        {
            // Mono's Application.ExitThread posts its quit to the thread that first used WinForms,
            // so this loop may outlive SignOff; as a background thread it does not hold the
            // process at exit.
            System.Threading.Thread.CurrentThread.IsBackground = true;
            try
            {
                // The handle lets the sending loop marshal back to this thread with BeginInvoke.
                CreateHandle();
                object session;
                try
                {
                    AccCreateSession(typeof(AccSession).GUID, out session);
                }
                catch (DllNotFoundException)
                {
                    // Without acccore.dll the session class of the interop library is created.
                    session = new AccSession();
                }
                s = (AccSession)session;
                s.OnStateChange += s_OnStateChange;
                s.Identity = _messengerUser;
                s.SignOn(_messengerPassword);
                System.Windows.Forms.Application.Run();
            }
            catch (Exception e)
            {
                exception = new ChannelsConnectionException("AIM", e.Message, ChannelsConnectionException.Status.UnknownChannelState);
                Trace.TraceError("AOLMessenger.Connect   Exception message: {0}\n", e.Message);
            }
        }
    }
}
