/*
 * Defines a WCF service contract with seven operations for managing storage accounts, plus the
 * request and response messages it exchanges. Most requests pick an account by name; listing
 * instead filters by account types and authentication state. Each response carries either an
 * account or a list of accounts, along with an Error flag and an ErrorMessage, so failures arrive
 * as ordinary data. Account fields are typed as StorageAccount, so each class that holds one names
 * the concrete account types with KnownType.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using Seagull.Services.StorageSite.Accounts;

namespace Seagull.Services.StorageSite.Contracts
{
    [ServiceContract]
    public interface ICloudAccountStorageService
    {
        [OperationContract]
        CloudAccountResponse GetCloudAccountAccessToken(CloudAccountRequest request);

        [OperationContract]
        CloudAccountResponse AddCloudAccount(AddCloudAccountRequest request);

        [OperationContract]
        CloudAccountResponse RemoveCloudAccount(CloudAccountRequest request);

        [OperationContract]
        CloudAccountResponse UnAuthorizeCloudAccount(CloudAccountRequest request);

        [OperationContract]
        CloudAccountResponse GetCloudAccount(CloudAccountRequest request);

        [OperationContract]
        CloudAccountCollectionResponse GetCloudAccounts(GetStorageAccountsRequest request);

        [OperationContract]
        CloudAccountResponse RenameCloudAccount(RenameCloudAccountRequest request);
    }

    /// <summary>
    /// The DataContractSerializer can only send the subtypes listed here in Accounts, so a new
    /// account class must be added to every such list.
    /// </summary>
    [KnownType(typeof(FtpStorageAccount))]
    [KnownType(typeof(CloudStorageAccount))]
    [KnownType(typeof(SFtpStorageAccount))]
    [KnownType(typeof(WebDavStorageAccount))]
    [DataContract]
    public class CloudAccountCollectionResponse
    {
        [DataMember]
        public List<StorageAccount> Accounts { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public bool Error { get; set; }
    }

    [KnownType(typeof(SFtpStorageAccount))]
    [KnownType(typeof(WebDavStorageAccount))]
    [KnownType(typeof(CloudStorageAccount))]
    [KnownType(typeof(FtpStorageAccount))]
    [DataContract]
    public class AddCloudAccountRequest
    {
        /// <summary>
        /// IsRequired makes deserialization fail when a message omits CloudAccount, before the
        /// service method runs.
        /// </summary>
        [DataMember(IsRequired = true)]
        public StorageAccount CloudAccount { get;  set; }
    }

    [DataContract]
    public class GetStorageAccountsRequest
    {
        [DataMember]
        public List<AccountType> AccountTypes { get; set; }

        /// <summary>
        /// Nullable, so a client can leave this unset, which is distinct from sending false.
        /// </summary>
        [DataMember]
        public bool? IsAuthenticated { get; set; }
    }

    [DataContract]
    public class RenameCloudAccountRequest
    {
        [DataMember]
        public string OldAccountName { get; set; }


        [DataMember]
        public string NewAccountName { get; set; }
    }

    [KnownType(typeof(FtpStorageAccount))]
    [KnownType(typeof(WebDavStorageAccount))]
    [KnownType(typeof(SFtpStorageAccount))]
    [KnownType(typeof(CloudStorageAccount))]
    [DataContract]
    public class CloudAccountResponse
    {
        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public bool Error { get; set; }

        [DataMember]
        public StorageAccount CloudAccount { get; set; }
    }

    [DataContract]
    public class CloudAccountRequest
    {
        [DataMember(IsRequired = true)]
        public string AccountName { get;   set; }
    }

    [DataContract]
    public enum AccountType
    {
        /// <summary>
        /// Unknown comes first and so takes the value 0, which is also the enum's default.
        /// </summary>
        [EnumMember]
        Unknown,
        [EnumMember]
        Dropbox,
        [EnumMember]
        FTP,
        [EnumMember]
        SFTP,
        // Names the storage service uses; same values, not in the data contract.
        Cloud = Dropbox,
        Ftp = FTP,
        SFtp = SFTP,
    }
}
