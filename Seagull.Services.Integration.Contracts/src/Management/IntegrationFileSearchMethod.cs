using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// ByName is 0, so an unset search method searches by name.
    /// </summary>
    [DataContract]
    public enum IntegrationFileSearchMethod
    {
        [EnumMember]
        ByName = 0,
        
        [EnumMember]
        ByGUID = 1,
        // The names the integration service client uses.
        Name = ByName,
        GUID = ByGUID
    }
}
