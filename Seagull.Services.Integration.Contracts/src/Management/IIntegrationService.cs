/*
 * Declares the WCF management contract for integrations. Clients add, find, list and remove
 * integration files, list integrations in several ways, and query actions and their status points.
 * Integrations are started and stopped, and integration or action events can be played back from
 * state XML. Service settings can be read and written, and the service account name read. Most
 * operations take a request object and return a response object.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Seagull.Services.Integration.Contracts.Management
{
    [ServiceContract]
    public interface IIntegrationService
    {
        [OperationContract]
        AddIntegrationFileResponse AddIntegrationFile(AddIntegrationFileRequest request);

        [OperationContract]
        RemoveIntegrationFileResponse RemoveIntegrationFile(RemoveIntegrationFileRequest request);

        /// <summary>
        /// Takes no arguments and returns nothing, so callers cannot learn from the reply which
        /// files were removed.
        /// </summary>
        [OperationContract]
        void RemoveAllIntegrationFiles();

        [OperationContract]
        IntegrationFileCollectionResponse GetIntegrationFileCollection(IntegrationFileCollectionRequest request);

        [OperationContract]
        FindIntegrationFileResponse FindIntegrationFile(FindIntegrationFileRequest request);

        [OperationContract]
        List<IntegrationContract> GetIntegrationCollection();

        /// <summary>
        /// The integration file is passed as a whole contract object, not as a request type or
        /// GUID.
        /// </summary>
        [OperationContract]
        List<IntegrationContract> GetIntegrationCollectionByIntegrationFile(IntegrationFileContract document);

        /// <summary>
        /// Filters with an IntegrationCollectionFilter value such as All, Running, Stopped or
        /// Errors.
        /// </summary>
        [OperationContract]
        List<IntegrationContract> GetIntegrationCollectionByFilter(IntegrationCollectionFilter filter);

        /// <summary>
        /// Returns a list, not a single item, even though it is looked up by one GUID.
        /// </summary>
        [OperationContract]
        List<IntegrationContract> GetIntegrationCollectionByGUID(Guid guid);

        [OperationContract]
        GetActionCollectionResponse GetActionCollection(GetActionCollectionRequest request);

        [OperationContract]
        IntegrationActionStatusPointResponse GetIntegrationActionStatusPointByGUID(IntegrationActionStatusPointRequest request);

        [OperationContract]
        IntegrationActionStatusPointCollectionResponse GetIntegrationActionStatusPointCollectionByGUID(IntegrationActionStatusPointCollectionRequest request);

        [OperationContract]
        StartIntegrationResponse StartIntegration(StartIntegrationRequest request);

        [OperationContract]
        StopIntegrationResponse StopIntegration(StopIntegrationRequest request);

        [OperationContract]
        PlaybackIntegrationEventResponse PlaybackIntegrationEvent(PlaybackIntegrationEventRequest request);

        [OperationContract]
        PlaybackActionEventResponse PlaybackActionEvent(PlaybackActionEventRequest request);
        
        /// <summary>
        /// The property is not an operation itself; each accessor carries OperationContract, so
        /// reading and writing the settings are two separate calls.
        /// </summary>
        ServiceSettingsContract ServiceSettings
        {
            [OperationContract]
            get;
            [OperationContract]
            set;
        }

        /// <summary>
        /// Returns a bool, unlike the parameterless void Ping of ILoggingService.
        /// </summary>
        [OperationContract]
        bool Ping();

        /// <summary>
        /// Only the getter is exposed, so clients can read the account name but cannot set it.
        /// </summary>
        string ServiceAccountName
        {
            [OperationContract]
            get;
        }
    }
}
