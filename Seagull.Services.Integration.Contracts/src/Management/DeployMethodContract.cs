using System.Runtime.Serialization;

namespace Seagull.Services.Integration.Contracts.Management
{
    /// <summary>
    /// Replace is pinned to 0, so it is also the value an unset field deserializes to.
    /// </summary>
    [DataContract]
    public enum DeployMethodContract
    {
        /// <summary>Application will be overwritten. Only one version is supported at a time</summary>
        [EnumMember]
        Replace = 0,

        /// <summary>Application update the previous version. Older version will be removed. Only one version is supported at a time</summary>
        [EnumMember]
        Update,

        /// <summary>Application will be added as a new version. Multiple version may server simultaneously</summary>
        [EnumMember]
        New,
        /// <summary>A request that is queued.</summary>
        [EnumMember]
        Queued,
        /// <summary>A request that overwrites the deployed file.</summary>
        [EnumMember]
        Overwrite
    }
}
