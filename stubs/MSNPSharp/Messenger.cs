// Stand-in for the MSNPSharp library (Windows Live Messenger client), which NuGet does not serve and whose
// network is shut down. Only the members the Messenger channel (part 033) calls. Signing in succeeds at
// once; the account's contact list is Messenger.Contacts (all online); every message sent is recorded in
// Messenger.Sent as "receiver: text".
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using MSNPSharp.Core;

namespace MSNPSharp
{
    public enum PresenceStatus { Offline, Online }

    public class Credentials
    {
        public Credentials(string account, string password, string clientID, string clientCode)
        {
        }
    }

    public class Contact
    {
        public string Mail { get; set; }
        public PresenceStatus Status { get; set; }
    }

    public class ContactEventArgs : EventArgs
    {
        public ContactEventArgs(Contact contact) { Contact = contact; }
        public Contact Contact { get; private set; }
    }

    public class ExceptionEventArgs : EventArgs
    {
    }

    public class SignedOffEventArgs : EventArgs
    {
    }

    public class Owner
    {
        public PresenceStatus Status { get; set; }
    }

    public class ContactList
    {
        public IEnumerable<Contact> All
        {
            get
            {
                List<Contact> all = new List<Contact>();
                lock (Messenger.Contacts)
                    foreach (string mail in Messenger.Contacts)
                        all.Add(new Contact { Mail = mail, Status = PresenceStatus.Online });
                return all;
            }
        }
    }

    public class TextMessage
    {
        public TextMessage(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public class MobileMessage
    {
        public string Receiver { get; set; }
        public string Text { get; set; }
        public string CallbackDeviceName { get; set; }
        public string CallbackNumber { get; set; }

        public byte[] GetBytes()
        {
            return Encoding.UTF8.GetBytes(Text);
        }
    }

    public class NSMessageProcessor
    {
        public void SendMessage(NSPayLoadMessage message)
        {
            Messenger.Record(message.Arguments[0], message.Payload);
        }
    }

    public class NSMessageHandler
    {
        private NSMessageProcessor _messageProcessor = new NSMessageProcessor();

        public event EventHandler<EventArgs> SignedIn;
        public event EventHandler<SignedOffEventArgs> SignedOff;
        public event EventHandler<ExceptionEventArgs> AuthenticationError;

        public NSMessageProcessor MessageProcessor
        {
            get { return _messageProcessor; }
        }

        internal void RaiseSignedIn(object sender)
        {
            // Like the network, the answer comes on another thread.
            ThreadPool.QueueUserWorkItem(delegate { if (SignedIn != null) SignedIn(sender, EventArgs.Empty); });
        }

        internal void RaiseSignedOff(object sender)
        {
            if (SignedOff != null)
                SignedOff(sender, new SignedOffEventArgs());
        }
    }

    public class SBMessageHandler
    {
        private List<Contact> _contacts = new List<Contact>();

        public event EventHandler<ContactEventArgs> ContactJoined;
        public event EventHandler<ContactEventArgs> ContactLeft;
        public event EventHandler<EventArgs> SessionEstablished;
        public event EventHandler<EventArgs> SessionClosed;

        public List<Contact> Contacts
        {
            get { return _contacts; }
        }

        public void SendTextMessage(TextMessage message)
        {
            foreach (Contact contact in _contacts)
                Messenger.Record(contact.Mail, message.Text);
        }

        public void Close()
        {
            _contacts.Clear();
            if (SessionClosed != null)
                SessionClosed(this, EventArgs.Empty);
        }

        internal void Establish()
        {
            ThreadPool.QueueUserWorkItem(delegate { if (SessionEstablished != null) SessionEstablished(this, EventArgs.Empty); });
        }

        internal void Join(Contact contact)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                _contacts.Add(contact);
                if (ContactJoined != null)
                    ContactJoined(this, new ContactEventArgs(contact));
            });
        }
    }

    public class Conversation
    {
        private SBMessageHandler _switchboard = new SBMessageHandler();

        public SBMessageHandler Switchboard
        {
            get { return _switchboard; }
        }

        public void Invite(Contact contact)
        {
            _switchboard.Join(contact);
        }
    }

    public class Messenger
    {
        /// <summary>The signed-in account's contacts (mail addresses), all online.</summary>
        public static readonly List<string> Contacts = new List<string>();

        /// <summary>Every message sent, as "receiver: text".</summary>
        public static readonly List<string> Sent = new List<string>();

        private NSMessageHandler _nameserver = new NSMessageHandler();
        private ContactList _contactList = new ContactList();
        private Owner _owner = new Owner();

        public Credentials Credentials { get; set; }
        public bool Connected { get; private set; }

        public NSMessageHandler Nameserver
        {
            get { return _nameserver; }
        }

        public ContactList ContactList
        {
            get { return _contactList; }
        }

        public Owner Owner
        {
            get { return _owner; }
        }

        public void Connect()
        {
            Connected = true;
            _nameserver.RaiseSignedIn(this);
        }

        public void Disconnect()
        {
            Connected = false;
            _nameserver.RaiseSignedOff(this);
        }

        public Conversation CreateConversation()
        {
            Conversation conversation = new Conversation();
            conversation.Switchboard.Establish();
            return conversation;
        }

        internal static void Record(string receiver, string text)
        {
            lock (Sent)
                Sent.Add(receiver + ": " + text);
        }
    }
}

namespace MSNPSharp.Core
{
    public class NSPayLoadMessage
    {
        public NSPayLoadMessage(string command, string[] arguments, string payload)
        {
            Arguments = arguments;
            Payload = payload;
        }

        public string[] Arguments { get; private set; }
        public string Payload { get; private set; }
    }
}
