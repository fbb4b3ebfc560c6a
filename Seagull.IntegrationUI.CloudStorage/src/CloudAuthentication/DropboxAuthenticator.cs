using Seagull.CloudStorage;

namespace Seagull.IntegrationUI.CloudStorage.CloudAuthentication
{
    /// <summary>
    /// Specialization of the ICloudAuthenticator for DropBox
    /// </summary>
    public class DropboxAuthenticator : ICloudAuthenticator
    {
        // Used to make DropBox calls and to authenticate
        public SeagullDropboxClient _seagullDropBoxClient = new SeagullDropboxClient();
        string _accessToken = string.Empty;

        /// <summary>
        /// Access token returned from successful authentication
        /// </summary>
        public string AccessToken
        {
            get
            {
                return _accessToken;
            }
            set
            {
                _accessToken = value;
            }
        }

        /// <summary>
        /// If set this will be used in the display for the account and updated upon a 
        /// successful authentication event
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Authenticate
        /// </summary>
        /// <returns></returns>
        public bool Authenticate(bool checkCRL, bool checkOCSP)
        {
            // The certificate revocation options must be set on the client before Authenticate is
            // called.
            _seagullDropBoxClient.CheckCLR = checkCRL;
            _seagullDropBoxClient.CheckOCSP = checkOCSP;
            // The current token is passed in and replaced by the client's result; success is
            // judged only by a non-blank token.
            _accessToken = _seagullDropBoxClient.Authenticate(_accessToken);
            DisplayName = _seagullDropBoxClient.DisplayName;
            return !string.IsNullOrWhiteSpace(_accessToken);
        }

    }
}
