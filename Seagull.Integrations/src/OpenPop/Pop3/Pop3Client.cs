// Stands in for the parts of the embedded OpenPop.NET copy (a POP3 client and MIME library, not served
// by NuGet) that the tree lacks: the POP3 client and its commands. The work is done by MailKit.
using System;
using System.Threading;
using MailKit.Net.Pop3;
using MailKit.Security;
using OpenPop.Mime;
using OpenPop.Pop3.Exceptions;

namespace OpenPop.Pop3
{
    /// <summary>The POP3 commands the integration sends outside a message exchange.</summary>
    public enum Pop3Command
    {
        /// <summary>NOOP: keeps the session open.</summary>
        State,
        /// <summary>QUIT: ends the session, deleting the messages marked for deletion.</summary>
        QuitAndUpdate
    }

    /// <summary>A POP3 mailbox session; message numbers start at 1.</summary>
    public class Pop3Client : Disposable
    {
        private MailKit.Net.Pop3.Pop3Client _client = new MailKit.Net.Pop3.Pop3Client();
        private CancellationTokenSource _cancel = new CancellationTokenSource();

        public void Connect(string hostname, int port, bool useSsl, int receiveTimeout)
        {
            _cancel = new CancellationTokenSource();
            if (_client.IsConnected)
                DisconnectStreams();
            _client.Timeout = receiveTimeout > 0 ? receiveTimeout : Timeout.Infinite;
            Run(() => _client.Connect(hostname, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None, _cancel.Token));
        }

        public void Authenticate(string username, string password)
        {
            Run(() => _client.Authenticate(username, password, _cancel.Token));
        }

        public int GetMessageCount()
        {
            int count = 0;
            Run(() => count = _client.GetMessageCount(_cancel.Token));
            return count;
        }

        public Message GetMessage(int messageNumber)
        {
            MimeKit.MimeMessage message = null;
            Run(() => message = _client.GetMessage(messageNumber - 1, _cancel.Token));
            return new Message(message);
        }

        public void DeleteMessage(int messageNumber)
        {
            Run(() => _client.DeleteMessage(messageNumber - 1, _cancel.Token));
        }

        public void SendCommand(Pop3Command command)
        {
            if (command == Pop3Command.State)
                Run(() => _client.NoOp(_cancel.Token));
            else
                Run(() => _client.Disconnect(true, _cancel.Token));
        }

        /// <summary>Aborts the exchange under way (the caller's timeout or cancel).</summary>
        public void CancelProcess()
        {
            _cancel.Cancel();
        }

        /// <summary>Drops the connection without QUIT, so marked messages stay in the mailbox.</summary>
        public void DisconnectStreams()
        {
            try
            {
                if (_client.IsConnected)
                    _client.Disconnect(false);
            }
            catch (Exception)
            {
            }
            _client.Dispose();
            _client = new MailKit.Net.Pop3.Pop3Client();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _client.Dispose();
        }

        private static void Run(Action exchange)
        {
            try
            {
                exchange();
            }
            catch (Pop3CommandException ex)
            {
                throw new PopServerException(ex.StatusText ?? ex.Message, ex);
            }
            catch (Pop3ProtocolException ex)
            {
                throw new PopServerException(ex.Message, ex);
            }
        }
    }
}
