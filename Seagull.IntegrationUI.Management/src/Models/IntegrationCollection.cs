/*
 * Keeps the integrations of one integration file as a bindable list and sends Start and Stop to
 * every member in turn. A selection that was never set reads as the first item. CanStart and
 * CanStop are true when at least one item allows the action.
 */
using System;
using System.Linq;

using Caliburn.Micro;
using Ninject;

namespace Seagull.IntegrationUI.Management.Models
{
    using Framework.Extensions;
    using Framework.Logging;
    using Framework.Utility;
    using Models.Interfaces;

    public class IntegrationCollection : BindableCollection<Integration>, IModelCollection
	{
		#region Fields

		private static Log _log = new Log();
 		private Integration _activeItem;
		
		#endregion

		#region Construction

		[Inject]
		public IntegrationCollection()
		{
		}

		#endregion Construction

		#region Properties

		public Integration ActiveItem
		{
			get
			{
				// An empty list yields null even if a selection was stored earlier, so a stale
				// ActiveItem never shows once the list is emptied.
				if (this.Count == 0) return null;

				if (this._activeItem == null)
					return this[0];


				return this._activeItem;
			}
			set
			{
				this._activeItem = value;

				NotifyOfPropertyChange(PropertyUtility.GetPropertyName(() => ActiveItem));
			}
		}

        public bool CanStart
        {
            get { return this.Any(item => item.CanStart); }
        }

        public bool CanStop
        {
            get { return this.Any(item => item.CanStop); }
        }

        /// <summary>
        /// IntegrationServiceClient sets both of these after it fills the list, including when no
        /// integrations were added.
        /// </summary>
        public IntegrationServiceClient ServiceClient { get; set; }
        public Guid IntegrationFileGUID { get; set; }

        #endregion

        #region Methods

        public void Start()
        {
            foreach (Integration item in this)
            {
                item.Start();
            }
        }

        public void Stop()
        {
            foreach (Integration item in this)
            {
                item.Stop();
            }
        }

        #endregion
    }
}
