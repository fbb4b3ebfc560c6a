/*
 * Keeps one switchboard conversation per contact mail address and blocks callers until that
 * conversation is usable. OpenConversation creates a conversation, waits for its session, invites
 * the contact and waits for the join, sleeping on _dictionaryLock while the switchboard event
 * handlers pulse that same lock. SessionClosed and ContactLeft drop the entry, so the next call
 * builds a fresh conversation.
 */
#region

using System;
using System.Collections.Generic;
using System.Threading;
using MSNPSharp;

#endregion

namespace EventSystem.Channels.WindowsMessenger
{
    internal class WindowsMessengerConversationManager
    {
        /// <summary>
        /// Static, so every manager instance shares one lock and one wait/pulse channel.
        /// </summary>
        private static object _dictionaryLock = new object();
        private static object _contactJoinedSignal = new object();
        private Dictionary<string, Conversation> _conversations;
        /// <summary>
        /// Switchboards whose SessionEstablished event has fired; OpenConversation polls this to
        /// know the session is ready.
        /// </summary>
        private List<SBMessageHandler> _establishedSwitchboards = new List<SBMessageHandler>();
        private Messenger _messenger;

        public WindowsMessengerConversationManager(Messenger messenger)
        {
            _messenger = messenger;

            _conversations = new Dictionary<string, Conversation>();
        }

        /// <summary>
        /// A new conversation waits up to 5 seconds for its session; any conversation with no
        /// contacts then invites the contact and waits up to 30 seconds for a join. Timeouts are
        /// not reported, so callers check Switchboard.Contacts, as WindowsMessenger.SendMessage
        /// does.
        /// </summary>
        public Conversation OpenConversation(Contact contact)
        {
            Conversation returnValue;
            var key = contact.Mail;

            lock (_dictionaryLock)
            {
                if (!_conversations.TryGetValue(key, out returnValue))
                {
                    returnValue = _messenger.CreateConversation();
                    returnValue.Switchboard.ContactLeft += Switchboard_ContactLeft;
                    returnValue.Switchboard.ContactJoined += Switchboard_ContactJoined;
                    returnValue.Switchboard.SessionEstablished += Switchboard_SessionEstablished;
                    returnValue.Switchboard.SessionClosed += Switchboard_SessionClosed;
                    _conversations.Add(key, returnValue);
                    // Wait until the session has been established before starting invite
                    var sessionDeadline = DateTime.UtcNow.AddMilliseconds(5000);
                    // Monitor.Wait releases _dictionaryLock so the event handlers can take it and
                    // pulse; the loop rechecks the condition because PulseAll wakes waiters for
                    // any switchboard.
                    while (!_establishedSwitchboards.Contains(returnValue.Switchboard))
                    {
                        var remaining = sessionDeadline - DateTime.UtcNow;
                        // The remaining time is recomputed on each pass; Wait returning false
                        // means the timeout elapsed, and the loop exits without error.
                        if (remaining <= TimeSpan.Zero || !Monitor.Wait(_dictionaryLock, remaining)) break;
                    }
                }
                if (returnValue.Switchboard.Contacts.Count < 1)
                {
                    returnValue.Invite(contact);
                    // Wait until the invited contact has joined the switchboard
                    var joinDeadline = DateTime.UtcNow.AddMilliseconds(30000);
                    while (returnValue.Switchboard.Contacts.Count < 1)
                    {
                        var remaining = joinDeadline - DateTime.UtcNow;
                        if (remaining <= TimeSpan.Zero || !Monitor.Wait(_dictionaryLock, remaining)) break;
                    }
                }
            }

            return returnValue;
        }

        private void Switchboard_SessionClosed(object sender, EventArgs e)
        {
            var switchBoardSender = sender as SBMessageHandler;
            CloseConversation(switchBoardSender);
        }

        private void Switchboard_SessionEstablished(object sender, EventArgs e)
        {
            lock (_dictionaryLock)
            {
                var switchBoardSender = sender as SBMessageHandler;
                if (switchBoardSender != null && !_establishedSwitchboards.Contains(switchBoardSender))
                {
                    _establishedSwitchboards.Add(switchBoardSender);
                }
                // PulseAll rather than Pulse, since several callers may be waiting on different
                // switchboards and each must recheck its own condition.
                Monitor.PulseAll(_dictionaryLock);
            }
        }

        private void Switchboard_ContactJoined(object sender, ContactEventArgs e)
        {
            lock (_dictionaryLock)
            {
                Monitor.PulseAll(_dictionaryLock);
            }
        }

        private void Switchboard_ContactLeft(object sender, ContactEventArgs e)
        {
            // Dropping the conversation here means a later OpenConversation for this contact
            // creates and invites afresh instead of reusing an empty switchboard.
            CloseConversation(e.Contact.Mail);
        }

        public void CloseConversation(string contactMail)
        {
            Conversation conversationToClose = null;

            // Find the existing conversation
            lock (_dictionaryLock)
            {
                if (_conversations.ContainsKey(contactMail))
                {
                    conversationToClose = _conversations[contactMail];
                    _conversations.Remove(contactMail);
                }
            }

            // The switchboard is closed outside the lock; any exception from Close is ignored
            // because the entry is already removed.
            if (conversationToClose != null)
            {
                try
                {
                    conversationToClose.Switchboard.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Removes the conversation by switchboard identity, searching the dictionary values;
        /// unlike the public overload, it does not call Switchboard.Close.
        /// </summary>
        private void CloseConversation(SBMessageHandler switchBoard)
        {
            lock (_dictionaryLock)
            {
                _establishedSwitchboards.Remove(switchBoard);

                // Find the mail address of this conversation
                string switchBoardMail = null;

                foreach (var mail in _conversations.Keys)
                {
                    if (_conversations[mail].Switchboard == switchBoard)
                    {
                        switchBoardMail = mail;
                        break;
                    }
                }

                if (!String.IsNullOrEmpty(switchBoardMail))
                {
                    // Remove this conversation
                    _conversations.Remove(switchBoardMail);
                }
            }
        }

        public void CloseAll()
        {
            lock (_dictionaryLock)
            {
                // Only the dictionary is cleared; switchboards stay open and remain in
                // _establishedSwitchboards.
                _conversations.Clear();
            }
        }
    }
}
