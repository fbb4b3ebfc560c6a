/*
 * Adds a validity check for credentials.
 */
using System.Xml.Serialization;
using Seagull.Framework.Encryption;
using Seagull.Framework.FileSystem;
using Seagull.Integrations;

namespace Seagull.Integrations
{
   public static class ActionCredentialsExtension
   {
      /// <summary>
      /// Null credentials, or a user name that is empty or whitespace, count as invalid.
      /// </summary>
      public static bool IsValid(this ActionCredentials credentials)
      {
         return (credentials != null) && (!string.IsNullOrWhiteSpace(credentials.UserName));
      }
   }
}
