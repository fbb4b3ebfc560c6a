// Stand-in for the native licence key manager's managed wrapper (Seagull.Interop.LicenseKeyManaged). The key manager is a
// licence host that is not rebuilt: this machine holds no licence, so no key string is ever decrypted and the key it
// hands on is empty, which the engines refuse.
namespace Seagull.Interop
{
    public class LicenseKeyManaged
    {
        private string _key = string.Empty;

        /// <summary>Decrypts a licence key string; without the native key manager none is accepted.</summary>
        public bool DecryptFromString(string cipherText, string key)
        {
            _key = string.Empty;
            return false;
        }

        /// <summary>Encrypts the decrypted key again; nothing was decrypted, so nothing is encrypted.</summary>
        public string EncryptToString(string key)
        {
            return _key;
        }

        public string GetKeyString()
        {
            return _key;
        }
    }
}
