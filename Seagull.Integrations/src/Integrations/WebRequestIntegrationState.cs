/*
 * Bundles the action context, the web request integration settings, a service name, an
 * HttpListener, a count of executing requests and a lock object into one object whose public
 * fields callers read and change directly.
 */
using Seagull.Framework.Text;
using Seagull.Framework.Contracts;
using System.Xml.Serialization;
using System.ServiceModel;
using System.ServiceProcess;
using System.Net;
using Seagull.Framework.Script.Runtime;
using Seagull.Librarian.DataService;
using Seagull.Framework.Execution;
using Seagull.Framework.Logging;
using Seagull.Framework.Infrastructure.Execution;
using Seagull.Framework.Reflection;
using Seagull.Framework.ComponentModel;
using Seagull.Framework.Serialization;
using Seagull.Framework.Infrastructure.Diagnostics;
using Seagull.Framework.Integration.Service;
using Seagull.Integrations.Script;

namespace Seagull.Integrations.Integrations
{
    internal class WebRequestIntegrationState
    {
        public ActionContext ActionContext;
        public WebRequestIntegration Properties;
        public string ServiceName;
        public HttpListener Listener;
        public int ExecutingRequestCount;
        public object LockObj = new object();
        
        /// <summary>
        /// ServiceName and Listener stay null until a caller assigns them. The constructor sets
        /// only the context, the settings and a request count of zero.
        /// </summary>
        public WebRequestIntegrationState(ActionContext actionContext, WebRequestIntegration properties)
        {
            ActionContext = actionContext;
            Properties = properties;
            ExecutingRequestCount = 0;
        }
        
    }
}
