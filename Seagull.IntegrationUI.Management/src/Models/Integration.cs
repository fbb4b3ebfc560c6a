namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// An integration of an integration file: the root action, with its actions, that is started and
    /// stopped on the service.
    /// </summary>
    public class Integration : IntegrationAction
    {
        private IntegrationActionCollection _actionCollection = new IntegrationActionCollection();

        public IntegrationActionCollection ActionCollection
        {
            get { return _actionCollection; }
            set { SetProperty(ref _actionCollection, value, () => ActionCollection); }
        }

        /// <summary>
        /// A stopped, canceled or faulted integration that is enabled can be started.
        /// </summary>
        public bool CanStart
        {
            get
            {
                return IsEnabled && ServiceClient != null
                    && (Status == IntegrationActionStatus.Stopped || Status == IntegrationActionStatus.Canceled || Status == IntegrationActionStatus.Faulted);
            }
        }

        /// <summary>
        /// A running integration, or one waiting for its trigger, can be stopped.
        /// </summary>
        public bool CanStop
        {
            get
            {
                return IsEnabled && ServiceClient != null
                    && (Status == IntegrationActionStatus.Running || Status == IntegrationActionStatus.WaitingToRun);
            }
        }

        public void Start()
        {
            if (!CanStart)
                return;

            ServiceClient.StartIntegration(IntegrationFileGUID, GUID);
            Status = IntegrationActionStatus.WaitingToRun;
        }

        public void Stop()
        {
            if (!CanStop)
                return;

            ServiceClient.StopIntegration(IntegrationFileGUID, GUID);
            Status = IntegrationActionStatus.Stopped;
        }
    }
}
