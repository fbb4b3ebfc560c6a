/*
 * Holds the credentials for a repository connection: a user name, a password kept as an
 * EncryptedString, and a public key file path, all initialised to non-null empty values.
 */
using System.Xml.Serialization;
using Seagull.Framework.Encryption;
using Seagull.Repository.Annotations;

namespace Seagull.Repository
{
    public class AuthorizationSettings
    {
        public AuthorizationSettings()
        {
            UserName = string.Empty;
            Password = new EncryptedString();
            PublicKeyFile = string.Empty;
        }

        public string UserName { get; set; }

        public EncryptedString Password { get; set; }

        public string PublicKeyFile { get; set; }
    }
}
