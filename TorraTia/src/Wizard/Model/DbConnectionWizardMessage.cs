/*
 * Message pairing the Caliburn.Micro screen that sent it with a DbConnectionWizardMessageType;
 * both values are set by the constructor and read-only outside the class.
 */
using Caliburn.Micro;

namespace TorraTia.Wizard.Model
{
    public class DbConnectionWizardMessage
    {
        public IScreen Sender { get; private set; }
        public DbConnectionWizardMessageType MessageType { get; private set; }

        public DbConnectionWizardMessage(IScreen sender, DbConnectionWizardMessageType messageType)
        {
            Sender = sender;
            MessageType = messageType;
        }
    }
}
