namespace Seagull.IntegrationUI.Messaging.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Caliburn.Micro;

    /// <summary>
    /// Represents either a integration file or an integration. Multiple integrations can exist in an integration file, hence the hierarchical approach to this class.
    /// </summary>
    public class HistoryFilterItem : PropertyChangedBase
    {
        private bool _isSelectable;
        private bool _isExpanded;
        private bool _isSelected;
        private ObservableCollection<HistoryFilterItem> _items = new ObservableCollection<HistoryFilterItem>();

        /// <summary>
        /// Initializes a new instance of the <see cref="HistoryFilterItem"/> class.
        /// </summary>
        public HistoryFilterItem()
        {
            // Guid.Empty means this item has no integration or file. A search for Guid.Empty
            // therefore matches an item that has no integration.
            this.IntegrationGUID = Guid.Empty;
            this.IntegrationFileGUID = Guid.Empty;
        }

        /// <summary>
        /// Gets or sets the display name of the filter item. This will be the integration file or integration name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the integration file GUID.
        /// </summary>
        /// <value>The integration file GUID.</value>
        public Guid IntegrationFileGUID { get; set; }

        /// <summary>
        /// Gets or sets the integration GUID.
        /// </summary>
        /// <value>The integration GUID.</value>
        public Guid IntegrationGUID { get; set; }

        /// <summary>
        /// Gets or sets the name of the service instance to which this integration belongs to
        /// </summary>
        /// <value>The name of the service instance.</value>
        public string ServiceInstanceName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selectable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selectable; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelectable
        {
            get
            {
                return this._isSelectable;
            }

            set
            {
                this._isSelectable = value;
                base.NotifyOfPropertyChange(() => this.IsSelectable);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is expanded.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is expanded; otherwise, <c>false</c>.
        /// </value>
        public bool IsExpanded
        {
            get
            {
                return this._isExpanded;
            }

            set
            {
                this._isExpanded = value;
                base.NotifyOfPropertyChange(() => this.IsExpanded);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get
            {
                return this._isSelected;
            }

            set
            {
                this._isSelected = value;
                base.NotifyOfPropertyChange(() => this.IsSelected);
            }
        }

        /// <summary>
        /// Gets the integrations.
        /// </summary>
        /// <value>
        /// The integrations.
        /// </value>
        public ObservableCollection<HistoryFilterItem> Items
        {
            get
            {
                return this._items;
            }

            set
            {
                this._items = value;
                this.NotifyOfPropertyChange(() => this.Items);
            }
        }

        public HistoryFilterItem FindItem(Guid integrationGUID)
        {
            // The item itself is checked first, then only its direct children, not deeper
            // descendants.
            if (integrationGUID == this.IntegrationGUID)
            {
                return this;
            }

            return this.Items.Where(x => x.IntegrationGUID == integrationGUID).FirstOrDefault();
        }

        public HistoryFilterItem FindFirstIntegration()
        {
            // Returns the first child, not this item, so a file with no integrations returns null
            // and the caller moves on to the next file.
            return this.Items.FirstOrDefault();
        }
    }
}
