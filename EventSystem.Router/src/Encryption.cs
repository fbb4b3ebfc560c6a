using System;
using System.Security.Cryptography;
using System.Text;

namespace EventSystem.Router
{
    /// <summary>
    ///   Passwords in the channel XML are stored protected for this machine (base-64 of the
    ///   data-protection API's output on the UTF-8 text); an empty value stays empty.
    /// </summary>
    public static class Encryption
    {
        public static string Decrypt(string encryptedText)
        {
            if (String.IsNullOrEmpty(encryptedText))
                return String.Empty;
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), null, DataProtectionScope.LocalMachine);
            return Encoding.UTF8.GetString(data);
        }
    }
}
