/*
 * Declares a WCF contract with one operation that runs an action from a request sent by HTTP POST.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace Seagull.Services.Integration.Contracts
{
    [ServiceContract]
    public interface IIntegrationAutomationService
    {
        [OperationContract]
        [WebInvoke(UriTemplate = "", Method = "POST")]
        ExecuteActionResponse ExecuteAction(ExecuteActionRequest request);
    }
}
