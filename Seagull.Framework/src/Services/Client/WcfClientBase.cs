namespace Seagull.Framework.Services.Client
{
    using System;
    using System.Security.Principal;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Base of the typed service clients: holds one channel to the contract, taken from the channel
    /// factory cache. Dispose closes it (or aborts it when it is faulted or cannot close).
    /// </summary>
    public abstract class WcfClientBase<T> : IDisposable
    {
        private static readonly Binding DefaultTcpBinding = new NetTcpBinding();

        /// <summary>
        /// Uses the client endpoint of this contract from the configuration.
        /// </summary>
        protected WcfClientBase()
        {
            Channel = WcfClientChannelFactoryCache<T>.GetChannel(null, null, null, TokenImpersonationLevel.Identification);
        }

        /// <summary>
        /// Uses the named client endpoint of the configuration; a non-null address replaces its
        /// address.
        /// </summary>
        protected WcfClientBase(string endpointConfigurationName, EndpointAddress remoteAddress, TokenImpersonationLevel impersonationLevel)
        {
            Channel = WcfClientChannelFactoryCache<T>.GetChannel(endpointConfigurationName, null, remoteAddress, impersonationLevel);
        }

        /// <summary>
        /// Uses the given address; a null binding means TcpBinding.
        /// </summary>
        protected WcfClientBase(EndpointAddress remoteAddress, Binding binding, TokenImpersonationLevel impersonationLevel)
        {
            Channel = WcfClientChannelFactoryCache<T>.GetChannel(null, binding ?? TcpBinding, remoteAddress, impersonationLevel);
        }

        protected WcfClientBase(EndpointAddress remoteAddress) : this(remoteAddress, null, TokenImpersonationLevel.Identification) { }

        protected WcfClientBase(string endpointConfigurationName) : this(endpointConfigurationName, null, TokenImpersonationLevel.Identification) { }

        /// <summary>
        /// The net.tcp binding the clients use when none is given.
        /// </summary>
        public static Binding TcpBinding
        {
            get { return DefaultTcpBinding; }
        }

        protected T Channel { get; private set; }

        public void Abort()
        {
            ((ICommunicationObject)Channel).Abort();
        }

        public void Dispose()
        {
            var channel = (ICommunicationObject)Channel;
            try
            {
                if (channel.State == CommunicationState.Faulted)
                {
                    Abort();
                }
                else
                {
                    channel.Close();
                }
            }
            catch (CommunicationException)
            {
                Abort();
            }
            catch (TimeoutException)
            {
                Abort();
            }
        }
    }
}
