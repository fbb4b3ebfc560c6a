/*
 * Runs the messenger session on its own thread and passes outgoing messages to it through a
 * one-slot buffer. Callers put a "recipient|text" command into the slot; a thread-pool delegate
 * waits for it, then marshals it onto the control's thread, where it is sent through the session,
 * and that send schedules the next wait. The cycle starts when the session reports it is
 * connected. Stopping wakes a waiting take with a null command, which reaches the control's thread
 * and makes it sign off and leave its message loop; a disconnect records why in an exception
 * handed to later senders.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AccCoreLib;
using EventSystem.Router;

namespace EventSystem.Channels.AOLMessenger
{
    internal partial class AOLMessenger : System.Windows.Forms.Control
    {
        private static object sendingLock = new object();
        private AccSession s;

        private bool Active;

        //thread safe class to get messages
        private AOLMessage aMessege = new AOLMessage();

        private ChannelsConnectionException exception;

        /// <summary>
        /// A single-slot hand-off guarded by its own monitor: SetMessage waits while the slot is
        /// full and GetMessage waits while it is empty, and each pulses the other after changing
        /// it. Each side waits for at most one pulse before going on.
        /// </summary>
        class AOLMessage
        {
            //use a flag to pulse
            bool availableMessage = false;

            //and stop
            bool stop = false;

            //message to send
            string message = string.Empty;

            public void Stop()
            {
                lock (this)
                {                    
                    stop = true;
                    // Wakes a reader or writer blocked in Wait so that it sees the stop flag.
                    Monitor.Pulse(this);
                }
            }

            public string GetMessage()
            {
                lock (this)
                {                    
                    if (availableMessage == false)
                    {
                        // A failed or interrupted wait is only traced, and the method then carries
                        // on as if pulsed.
                        try
                        {
                            Monitor.Wait(this);
                        }
                        catch (SynchronizationLockException e)
                        {
                            Trace.TraceError(e.Message);
                        }
                        catch (ThreadInterruptedException e)
                        {
                            Trace.TraceError(e.Message);
                        }
                    }
                    if (!stop)
                    {
                        availableMessage = false;
                        // Frees a writer waiting in SetMessage for the slot to empty.
                        Monitor.Pulse(this);
                        return message;
                    }
                }

                // This is reached only after stop was set, and stop is never cleared, so a stopped
                // slot yields null.
                if (stop == false)
                    return message;
                else
                    return null;
            }

            public void SetMessage(string msg)
            {
                lock (this)
                {                    
                    if (availableMessage == true)
                    {
                        try
                        {
                            Monitor.Wait(this);
                        }
                        catch (SynchronizationLockException e)
                        {
                            Trace.TraceError(e.Message);
                        }
                        catch (ThreadInterruptedException e)
                        {
                            Trace.TraceError(e.Message);
                        }
                    }

                    // Once stopped, the message is dropped without error.
                    if (stop == false)
                    {
                        message = msg;
                        availableMessage = true;
                        Monitor.Pulse(this);
                    }
                }
            }
        }

        /// <summary>
        /// PreserveSig = false turns a failing HRESULT into a .NET exception, and the session
        /// object comes back through the out parameter.
        /// </summary>
        [DllImport("acccore.dll", EntryPoint = "#111", PreserveSig = false)]
        private static extern void AccCreateSession(
            [MarshalAs(UnmanagedType.LPStruct)]System.Guid riid, 
            [MarshalAs(UnmanagedType.IDispatch)] out object session);

        #region used in sending messages
        /// <summary>
        /// Carries the "recipient|text" command from the pool thread to SendMessage.
        /// </summary>
        class InputEvent : EventArgs
        {
            private readonly string command;
            public InputEvent(string incommand)
            {
                command = incommand;
            }
            public string Command
            {
                get { return command; }
            }
        }

        delegate void InputHandler(object o, InputEvent e);
        #endregion

        string _messengerUser = string.Empty;
        string _messengerPassword = string.Empty;

        public AOLMessenger(string user, string password)
        {            
            _messengerUser = user;
            _messengerPassword = password;
            exception = null;            
            Active = false;            
        }

        public bool isConnected
        {
            get { return Active; }
        }

        public ChannelsConnectionException ChannelException
        {
            get { return exception; }
        }


        /// <summary>
        /// Sends a message to the specified recipient.  
        /// </summary>
        public void SendIM(string recipient, string msg)
        {
            // The recipient is everything before the first '|', so the text may contain '|' but
            // the recipient may not.
            string commandToAdd = recipient + "|" + msg;

            // While inactive, the exception recorded by the last disconnect is rethrown so callers
            // learn why; while active, SetMessage may block until the previous command is taken.
            if (Active)
            {
                aMessege.SetMessage(commandToAdd);
            }
            else
            {
                if (exception != null)
                    throw exception;
                else
                    throw new ChannelsConnectionException("AOL", "AOL messenger is not active", ChannelsConnectionException.Status.UnknownChannelState);
            }
        }

        public void Stop()
        {
            if (Active)
            {
                // Clearing Active first makes the null command from the stopped slot take the
                // sign-off branch of SendMessage.
                Active = false;
                aMessege.Stop();                
            }
        }

        private void WaitForMessage()
        {            
            MethodInvoker sendTest = new MethodInvoker(GetMessage);
            // Delegate BeginInvoke runs GetMessage on a thread-pool thread, so the blocking wait
            // does not hold up the control's thread.
            sendTest.BeginInvoke(null, null);
        }

        private void GetMessage()
        {
            if (Active)
            {                
                InputEvent e = new InputEvent(aMessege.GetMessage());
                
                object[] args = new object[2];
                args[0] = this;
                args[1] = e;
                // Control.BeginInvoke queues the send on the thread that owns the control; the
                // array matches InputHandler's two parameters.
                this.BeginInvoke(new InputHandler(SendMessage), args);
            }
        }

        private void SendMessage(object o, InputEvent e)
        {
            if (Active)
            {
                // If the session is not connected the command is dropped, but the wait cycle is
                // still re-armed below.
                if (s != null && s.State == AccSessionState.ACC_STATE_CONNECTED)
                {
                    lock (sendingLock)
                    {
                        string command = e.Command;
                        string[] splitCommand = command.Split(new char[] { '|' }, 2);
                        var imSession = s.CreateImSession(splitCommand[0], AccImSessionType.ACC_IM_SESSION_TYPE_CHAT);
                        var im = s.CreateIm(splitCommand[1], null);                        
                        imSession.SendIm(im);                        
                    }
                }
                WaitForMessage();
            }
            else
            {
                // Reached with the null command after Stop; ExitThread ends the message loop of
                // this thread.
                s.SignOff();
                System.Windows.Forms.Application.ExitThread();
                Trace.TraceInformation("EXITING AOLMessenger thread");
            }
        }

        /// <summary>
        /// Occurs when the state of the session object changes.
        /// </summary>
        private void s_OnStateChange(AccSession session, AccSessionState state, AccResult hr)
        {
            //If we are connected to AOL, set session object
            if (state == AccSessionState.ACC_STATE_CONNECTED)
            {
                Trace.TraceInformation("Connected to AOL");
                Active = true;
                // Starts the first wait; each completed send starts the next.
                WaitForMessage();
            }
            else if (state == AccSessionState.ACC_STATE_DISCONNECTED)
            {
                Active = false;
                // The result code picks the exception that later SendIM and connect attempts
                // rethrow; states other than connected and disconnected change nothing.
                switch (hr)
                {
                    // The wait time passed is 10 × 60 × 1000 = 600000 ms.
                    case AccResult.ACC_E_IMSERVICE_TEMPBLOCKED: exception = new ChannelConnectionWaitException("AIM", "You have connected and disconnected to quickly.  You will not be able to log in for 10 minutes.  Please do not try to or this wait time will be even longer.", 10 * 60 * 1000);
                        break;
                    case AccResult.ACC_E_INVALID_SCREENNAME: exception = new ChannelsConnectionException("AIM", "Invalid screen name", ChannelsConnectionException.Status.InvalidUser);
                        break;
                    case AccResult.ACC_E_IMSERVICE_INVALID_LOGIN: exception = new ChannelsConnectionException("AIM", "Ivalid password.", ChannelsConnectionException.Status.InvalidPassword);
                        break;
                    case AccResult.ACC_E_APIVERSION_OUTOFDATE: exception = new ChannelsConnectionException("AIM", "Your client has expired.  You will need to upgrade it before you can use this channel", ChannelsConnectionException.Status.ClientExpired);
                        break;
                    default: exception = new ChannelsConnectionException("AIM", string.Format("An unknown error has occurred: {0}.", hr.ToString()), ChannelsConnectionException.Status.UnknownChannelState);
                        break;
                }
                // No message is taken from the slot any more, so a sender waiting for it gives up.
                aMessege.Stop();
            }
        }
    }
}
