/*
 * Holds a user name, domain and encrypted password that serialize to a "Credentials" XML element.
 */
namespace Seagull.Integrations
{
   using System.Xml.Serialization;
   using System;
   using Seagull.Framework;
   using Seagull.Framework.Encryption;

   [Serializable]
   [XmlRoot("Credentials")]
   public class ActionCredentials 
   {
      /// <summary>
      /// Starts with non-null values, so FullUserName and ShouldSerializePassword can read them
      /// without null checks.
      /// </summary>
      public ActionCredentials()
      {
         this.UserName = string.Empty;
         this.Password = new EncryptedString();
         this.Domain = string.Empty;
      }

      [System.ComponentModel.DefaultValue("")]
      [XmlAttribute()]
      public string Domain { get; set; }

      [XmlAttribute()]
      [System.ComponentModel.DefaultValue("")]
      public string UserName { get; set; }

      [XmlElement()]
      public EncryptedString Password { get; set; }

      /// <summary>
      /// For example, Domain "CORP" and UserName "bob" give "CORP\bob"; with an empty Domain the
      /// local machine name is used as the prefix instead.
      /// </summary>
      public string FullUserName
      {
         get
         {
            string fullUserName;

            if (!string.IsNullOrEmpty(this.Domain))
            {
               fullUserName = this.Domain + @"\";

            }
            else
            {
               fullUserName = Environment.MachineName + @"\";
            }
            
            fullUserName += this.UserName;

            return fullUserName;
         }
      }

      /// <summary>
      /// XmlSerializer calls this by naming convention and leaves out the Password element when its
      /// value is empty.
      /// </summary>
      public bool ShouldSerializePassword()
      {
         return !string.IsNullOrEmpty(this.Password.Value);
      }
   }
}
