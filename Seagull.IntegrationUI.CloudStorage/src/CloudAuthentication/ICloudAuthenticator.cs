/*
 * Authenticator contract: Authenticate returns a success flag, and the token and display name are
 * settable properties.
 */
namespace Seagull.IntegrationUI.CloudStorage.CloudAuthentication
{
    public interface ICloudAuthenticator
    {
        bool Authenticate(bool checkCRL, bool checkOCSP);

        string AccessToken { get; set; }

        string DisplayName { get; set; }
    }
}
