using System;
using System.Collections.Concurrent;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Seagull.Framework.Services.Client
{
    /// <summary>
    /// Keeps one channel factory per endpoint configuration name, binding, address and
    /// impersonation level, and makes new channels from it. A faulted or closed factory is
    /// replaced.
    /// </summary>
    public static class WcfClientChannelFactoryCache<T>
    {
        private static readonly ConcurrentDictionary<Tuple<string, Binding, EndpointAddress, TokenImpersonationLevel>, ChannelFactory<T>> Factories =
            new ConcurrentDictionary<Tuple<string, Binding, EndpointAddress, TokenImpersonationLevel>, ChannelFactory<T>>();

        /// <summary>
        /// With a binding the factory uses it and the endpoint; otherwise it reads the client
        /// endpoint named endPointConfigurationName from the config file ("*" when no name is
        /// given: the one endpoint for the contract), at the given address if there is one.
        /// </summary>
        public static T GetChannel(string endPointConfigurationName, Binding binding, EndpointAddress endpoint, TokenImpersonationLevel impersonationLevel)
        {
            var key = Tuple.Create(endPointConfigurationName, binding, endpoint, impersonationLevel);
            ChannelFactory<T> factory = Factories.GetOrAdd(key, k => CreateFactory(k));
            if (factory.State == CommunicationState.Faulted || factory.State == CommunicationState.Closed)
            {
                factory.Abort();
                factory = CreateFactory(key);
                Factories[key] = factory;
            }
            return factory.CreateChannel();
        }

        private static ChannelFactory<T> CreateFactory(Tuple<string, Binding, EndpointAddress, TokenImpersonationLevel> key)
        {
            ChannelFactory<T> factory;
            if (key.Item2 != null)
            {
                factory = new ChannelFactory<T>(key.Item2, key.Item3);
            }
            else if (key.Item3 != null)
            {
                factory = new ChannelFactory<T>(key.Item1 ?? "*", key.Item3);
            }
            else
            {
                factory = new ChannelFactory<T>(key.Item1 ?? "*");
            }
            factory.Credentials.Windows.AllowedImpersonationLevel = key.Item4;
            return factory;
        }
    }
}
