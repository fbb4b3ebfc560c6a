namespace Seagull.Framework.Services.Host
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.ServiceProcess;
    using Seagull.Framework.Logging;

    /// <summary>
    /// A service that a WcfWindowsServiceBase starts and stops with the Windows service.
    /// </summary>
    public interface IWcfService
    {
        void Start();

        void Stop();
    }

    /// <summary>
    /// Windows service that hosts the added WCF services: starts them in the order they were added
    /// and stops them in the same order.
    /// </summary>
    public class WcfWindowsServiceBase : ServiceBase
    {
        private readonly List<IWcfService> _services = new List<IWcfService>();
        private readonly Log _log = new Log();

        /// <summary>
        /// The service name defaults to the program's assembly name.
        /// </summary>
        public WcfWindowsServiceBase()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            ServiceName = entry != null ? entry.GetName().Name : GetType().Name;
        }

        public void AddWcfService(IWcfService service)
        {
            _services.Add(service);
        }

        /// <summary>
        /// A service that fails to start fails the whole Windows service.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            foreach (IWcfService service in _services)
            {
                service.Start();
            }
        }

        /// <summary>
        /// A service that fails to stop is logged, and the others are still stopped.
        /// </summary>
        protected override void OnStop()
        {
            foreach (IWcfService service in _services)
            {
                try
                {
                    service.Stop();
                }
                catch (Exception ex)
                {
                    _log.Error("{0} failed to stop: {1}", service.GetType().Name, ex.Message);
                }
            }
        }
    }
}
