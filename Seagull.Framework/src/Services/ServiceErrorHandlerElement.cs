/*
 * Lets WCF configuration attach ServiceErrorHandler as a behavior extension. CreateBehavior
 * returns a new handler each time, and BehaviorType reports that handler's type.
 */
using System;
using System.ServiceModel.Configuration;

namespace Seagull.Framework.Services
{
    public class ServiceErrorHandlerElement : BehaviorExtensionElement
    {
        protected override object CreateBehavior()
        {
            return new ServiceErrorHandler();
        }

        public override Type BehaviorType
        {
            get
            {
                return typeof(ServiceErrorHandler);
            }
        }
    }
}
