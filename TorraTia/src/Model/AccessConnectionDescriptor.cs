/*
 * Describes an Access database connection. The constructor attaches an Access schema provider
 * built from the factory named by ProviderFactoryName and a descriptor factory using Access
 * syntax. The user name and password properties each read and write their own key in the
 * connection string builder.
 */
namespace TorraTia.Model
{
    using System.ComponentModel.DataAnnotations;
    using System.Data.Common;

    using TorraTia.DataAccess;
    using Seagull.Data.Core;
    using Seagull.Framework.Logging;
    using Seagull.Framework.UI;

    public class AccessConnectionDescriptor : ACEorJetConnectionDescriptor
    {
        public AccessConnectionDescriptor(string connectionString)
            : base(ConnectionType.Access, connectionString)
        {
            this.SchemaProvider = new DbSchemaProviderAccess(DbProviderFactories.GetFactory(ProviderFactoryName), new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.Access, "")));
        }



        public override string UserName
        {
            get
            {
                return this.GetStringValue("User ID");
            }
            set
            {
                // A blank or whitespace value removes the key rather than storing an empty entry,
                // so the built connection string leaves it out.
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.Builder.Remove("User ID");
                }
                else
                {
                    this.Builder["User ID"] = value;
                }
            }
        }


        public override string Password
        {
            get
            {
                // The password is kept under the Jet database password key.
                return this.GetStringValue("jet oledb:database password");
            }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.Builder.Remove("jet oledb:database password");
                }
                else
                {
                    this.Builder["jet oledb:database password"] = value;
                }
            }
        }
    }
}
