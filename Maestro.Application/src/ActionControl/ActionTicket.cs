/*
 * Read-only bundle of one queued action: the computer name, the callback to run and an opaque
 * context object, which ActionController passes to the callback unchanged on a pool thread.
 */
namespace Maestro.Application.ActionControl
{
    internal class ActionTicket
    {
        private  string _computerName;
        private  object _contextInfo;
        
        private ActionCallback _actionCallback;

        /// <summary>
        /// No argument is checked; a null callback fails only when ActionStart invokes it, where
        /// the exception is traced and the ticket still counts as completed.
        /// </summary>
        internal ActionTicket(string computerName, ActionCallback actionCallback, object contextInfo)
        {
            _computerName = computerName;
            _actionCallback = actionCallback;
            _contextInfo = contextInfo;
        }

        internal string ComputerName
        {
            get
            {
                return _computerName;
            }
        }

        internal ActionCallback CallbackMethod 
        {
            get 
            {
                return _actionCallback;
            }
        }

        internal object ContextInfo
        {
            get
            {
                return _contextInfo;
            }
        }
    }
}
