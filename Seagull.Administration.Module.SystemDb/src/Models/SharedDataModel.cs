using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Module.SystemDb.Messages;

namespace Seagull.Administration.Module.SystemDb.Models
{
    /// <summary>
    /// Unsaved changes of the setup and maintenance pages, so that a task on another page can save them first.
    /// </summary>
    public class SharedDataModel
    {
        private readonly IEventAggregator _eventAggregator;

        [Inject]
        public SharedDataModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public bool SetupDataChanged { get; set; }

        public bool MaintenanceDataChanged { get; set; }

        public bool DataHasChanged
        {
            get { return SetupDataChanged || MaintenanceDataChanged; }
        }

        /// <summary>
        /// Asks the setup and maintenance pages to save their changes.
        /// </summary>
        public void SaveData()
        {
            if (SetupDataChanged)
            {
                _eventAggregator.Publish(new SaveSetupDataMessage());
            }
            if (MaintenanceDataChanged)
            {
                _eventAggregator.Publish(new SaveMaintenanceDataMessage());
            }
        }
    }
}
