/*
 * Holds an ordered, bindable list of integration actions and tracks one of them as the current
 * item for the UI. The active item falls back to the first entry when none has been chosen, and
 * assigning an item that is not in the list clears the selection. The collection also carries its
 * integration and integration file identifiers and a service client reference. It can build a
 * message record stamped with the current user, machine and time.
 */
namespace Seagull.IntegrationUI.Management.Models
{
    using System;
    using System.Linq;
    using Seagull.IntegrationUI.Management.Models.Interfaces;
    using Caliburn.Micro;
    using System.Linq.Expressions;
    using Seagull.Framework.Utility;
    using Seagull.Framework.Logging;
    using Seagull.IntegrationUI.Messaging;
    using Seagull.Services.Integration.Management;
    using System.Security.Principal;
    using System.Windows;

    public class IntegrationActionCollection : BindableCollection<IntegrationAction>, IModelCollection
    {
        #region Private Members

        /// <summary>
        /// Explicit selection; null means no choice has been made, or the last assignment was not a
        /// member of the list.
        /// </summary>
        private IntegrationAction _activeItem;
        private static Log _log = new Log();


        #endregion

        #region Constructors

        public IntegrationActionCollection()
            : base()
        {
        }

        #endregion

        #region Properties

        #region IModelCollection implementation

        public IntegrationAction ActiveItem
        {
            get 
            {
                // An empty list has no active item, even if a selection is still stored in the
                // field.
                if (this.Count == 0)
                {
                    return (null);
                }
                else
                {
                    return (this._activeItem == null ? this[0] : this._activeItem); 
                }
            }
            set 
            { 
                // Membership is checked with Contains, so assigning null or an item from another
                // collection stores null. The getter then returns the first entry.
                this._activeItem = this.Contains(value) ? value : null ;
                this.NotifyOfPropertyChange(PropertyUtility.GetPropertyName<IntegrationAction>(() => this.ActiveItem )); 
            }
        }

        public IntegrationServiceClient ServiceClient { get; set; }

        #endregion

        #region IModelCollection implementation

        public Guid IntegrationGUID { get; set; }

        #endregion

        #region Public Properties

        public Guid IntegrationFileGUID { get; set; }

        #endregion

        #endregion
      
        #region Methods

        /// <summary>
        /// Creates a new Integration Message
        /// </summary>
        /// <param name="level">Logging level</param>
        /// <param name="messageText">Message string</param>
        /// <param name="GUID">Integration Action GUID</param>
        /// <param name="name">Integration Action Name</param>
        /// <returns>Integration Message</returns>
        private IntegrationMessage CreateIntegrationMessage(IntegrationMessageSeverityLevel level, string messageText, Guid GUID, string name)
        {
            IntegrationMessage message = new IntegrationMessage();

            message.SeverityLevel = level;
            message.ActionGUID = GUID;
            message.ActionName = name;
            message.Source = "Integration Service UI";
            message.Message = messageText;
            // User and machine identify who raised the message. The timestamp is in local-time
            // ticks, not UTC.
            message.User = WindowsIdentity.GetCurrent().Name;
            message.MachineName = Environment.MachineName;
            message.MessageTimestampTicks = DateTime.Now.Ticks;
            message.Message = messageText;

            return (message);
        }

        #endregion
    }
}
