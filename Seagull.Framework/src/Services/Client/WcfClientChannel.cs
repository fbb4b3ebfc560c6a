using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Security.Principal;

namespace Seagull.Framework.Services.Client
{
    public static class WcfClientChannel
    {
        /// <summary>
        /// Returns a new channel proxy to the given contract.
        /// </summary>
        public static T GetChannel<T>()
        {
            return WcfClientChannelFactoryCache<T>.GetChannel(null, null, null, TokenImpersonationLevel.Identification);
        }

        /// <summary>
        /// Returns a new channel proxy to the given contract.
        /// </summary>
        /// <param name="endpoint">Endpoint</param>
        /// <param name="binding">Binding</param>
        /// <param name="impersonationLevel">Puts the client in proxy role by default,
        /// but the client can adjust it based on whatever rights have been delegated.</param>
        public static T GetChannel<T>(EndpointAddress endpoint, Binding binding = null, 
            TokenImpersonationLevel impersonationLevel = TokenImpersonationLevel.Identification)
        {
            return WcfClientChannelFactoryCache<T>.GetChannel(null, binding, endpoint, impersonationLevel);
        }

        /// <summary>
        /// Returns new channel factory to the given contract.
        /// </summary>
        /// <param name="endPointConfigurationName">Endpoint configuration name</param>
        /// <param name="endpoint">EndPoint configuration</param>
        /// <param name="impersonationLevel">Puts the client in proxy role by default,
        /// but the client can adjust it based on whatever rights have been delegated.</param>
        public static T GetChannel<T>(string endPointConfigurationName = null, EndpointAddress endpoint = null, TokenImpersonationLevel impersonationLevel = TokenImpersonationLevel.Identification)
        {
            return WcfClientChannelFactoryCache<T>.GetChannel(endPointConfigurationName, null, endpoint, impersonationLevel);
        }
    }

}
