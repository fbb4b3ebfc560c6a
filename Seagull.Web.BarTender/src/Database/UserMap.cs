using System.Data.Entity.ModelConfiguration;
using Seagull.Web.BarTender.PrintPortal;

namespace Seagull.Web.BarTender.Database
{
	// This class maps the User class to the table defined in the system database that stores the
	// print portal users.
	public class UserMap : EntityTypeConfiguration<User>
	{
		/// <summary>
		/// Maps the users table column by column. The property UserId maps to column "UserID".
		/// </summary>
		public UserMap()
		{
			// Primary Key
			HasKey(t => t.UserId);

			// Table
			ToTable("PrintPortalUsers");

			// Properties
			Property(t => t.UserId)
				.HasColumnName("UserID");

			Property(t => t.UserName)
				.HasColumnName("UserName");

			Property(t => t.Password)
				.HasColumnName("Password");

			Property(t => t.SettingsXML)
				.HasColumnName("SettingsXML");
		}		
	}
}
