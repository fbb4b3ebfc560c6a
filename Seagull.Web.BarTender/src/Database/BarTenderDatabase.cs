using System;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Seagull.BarTender;
using Seagull.BarTender.SystemDatabase;
using Seagull.Web.BarTender.PrintPortal;
using Seagull.Web.BarTender.Properties;

namespace Seagull.Web.BarTender.Database
{
	/// <summary>
	/// Default keeps the configured connection string. The other two types rewrite its credential
	/// parts.
	/// </summary>
	public class SystemDatabaseConnectionOptions
	{
		public enum AuthenticationTypes
		{
			Default,
			WindowsAuthentication,
			SqlAuthentication
		};

		public AuthenticationTypes AuthenticationType { get; set; }

		public string SqlUserName { get; set; }
		public string SqlPassword { get; set; }

		public SystemDatabaseConnectionOptions()
		{
			AuthenticationType = AuthenticationTypes.Default;
			SqlUserName = string.Empty;
			SqlPassword = string.Empty;
		}

		public SystemDatabaseConnectionOptions(string sqlUserName, string sqlPassword)
		{
			AuthenticationType = AuthenticationTypes.SqlAuthentication;
			SqlUserName = sqlUserName;
			SqlPassword = sqlPassword;
		}
	}

	public class BarTenderSystemDatabaseContext : DbContext
	{
		private static string _defaultSystemDatabaseConnectionString;
		private static bool _canConnectToSystemDatabase = false;

		#region [Public Properties]

		/// <summary>
		/// Gets or sets the print portal admin settings.
		/// </summary>
		/// <value>
		/// The print portal settings.
		/// </value>
		public DbSet<AdminSettings> PrintPortalSettings { get; set; }

		/// <summary>
		/// Gets or sets the print portal users.
		/// </summary>
		/// <value>
		/// The print portal users.
		/// </value>
		public DbSet<User> PrintPortalUsers { get; set; }
		#endregion
		
		public BarTenderSystemDatabaseContext()
			: base(GetConnectionString(new SystemDatabaseConnectionOptions()))
		{
			// Lock out Entity Frameworks ability to setup the database for us.  If the database doesnt exist we
			// dont want to blow it away.
			System.Data.Entity.Database.SetInitializer<BarTenderSystemDatabaseContext>(null);
		}

		public BarTenderSystemDatabaseContext(SystemDatabaseConnectionOptions connectionOptions)
			: base(GetConnectionString(connectionOptions))
		{
			// Lock out Entity Frameworks ability to setup the database for us.  If the Database doesnt exist we
			// dont want to blow it away.
			System.Data.Entity.Database.SetInitializer<BarTenderSystemDatabaseContext>(null);
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder)
		{
			modelBuilder.Configurations.Add(new AdminSettingsMap());		
			modelBuilder.Configurations.Add(new UserMap());
		}

		public static string GetConnectionString()
		{
			return GetConnectionString(null);
		}

		/// <summary>
		/// Gets our connection string.  An optional 'connectionOptions' parameter can be passed in to try and override
		/// how we should connect to the database if a different mechanism other than the default credentials defined
		/// in the default connection string should be used.
		/// </summary>
		/// <param name="options">The <see cref="SystemDatabaseConnectionOptions"/> instance.</param>
		/// <returns></returns>
		public static string GetConnectionString(SystemDatabaseConnectionOptions options)
		{
			var currentConnectionString = GetDefaultSystemDatabaseConnectionString();
			var lowerCaseConnectionString = currentConnectionString.ToLowerInvariant();

			var userInfoPieces = currentConnectionString.Split(';');

			if (options == null)
			{
				options = new SystemDatabaseConnectionOptions();
			}

			var newConnectionString = new StringBuilder();

			switch (options.AuthenticationType)
			{
				case SystemDatabaseConnectionOptions.AuthenticationTypes.Default:
					return currentConnectionString;

				case SystemDatabaseConnectionOptions.AuthenticationTypes.WindowsAuthentication:
					// An already-integrated string needs no change.
					if (lowerCaseConnectionString.Contains("integrated security=sspi") || lowerCaseConnectionString.Contains("integrated security=true"))
					{
						// Impersonation is using Windows Authentication so we can use the specified connection string passed in.					
						return currentConnectionString;
					}

					for (var i = 0; i < userInfoPieces.Length; i++)
					{
						var pieces = userInfoPieces[i];

						// Try to create orginal connection string to impersonate the user that is currently logged in.
						// When we connect to the database using windows authentication we use 'Integrated Security=SSPI;'
						// So we will strip out SQL user id and password and add SSPI.
						if (pieces.ToLowerInvariant().StartsWith("user id"))
						{
							newConnectionString.Append("integrated security=SSPI;");
						}
						else if (pieces.ToLowerInvariant().StartsWith("password"))
						{
							// Do nothing here...  We remove the password entirely for impersonation.
						}
						else
						{
							newConnectionString.Append(pieces);

							// The separator is skipped after the last piece, so a trailing ';' in
							// the source is not doubled.
							if (i < (userInfoPieces.Length - 1))
							{
								newConnectionString.Append(";");
							}
						}
					}

					return newConnectionString.ToString();

				case SystemDatabaseConnectionOptions.AuthenticationTypes.SqlAuthentication:

					// Build a connection string that in turn can create the database.

					// If we are using a DB connection and the DB doesnt exist we are here
					// so we impersonat the user that was specified.
					for (var i = 0; i < userInfoPieces.Length; i++)
					{
						var pieces = userInfoPieces[i];

						// Replace any integrated security setting, SQL user id and password
						// with the SQL credentials that were specified.
						if (pieces.ToLowerInvariant().StartsWith("integrated security"))
						{
							newConnectionString.Append(string.Format("User Id={0};Password={1};", QuoteConnectionStringValue(options.SqlUserName), QuoteConnectionStringValue(options.SqlPassword)));
						}
						else if (pieces.ToLowerInvariant().StartsWith("user id"))
						{
							newConnectionString.Append(string.Format("User Id={0};", QuoteConnectionStringValue(options.SqlUserName)));
						}
						else if (pieces.ToLowerInvariant().StartsWith("password"))
						{
							newConnectionString.Append(string.Format("Password={0};", QuoteConnectionStringValue(options.SqlPassword)));
						}
						else
						{
							newConnectionString.Append(pieces);

							if (i < (userInfoPieces.Length - 1))
							{
								newConnectionString.Append(";");
							}
						}
					}

					return newConnectionString.ToString();
			}

			Log.Error("Unable to transform system database connection string. Unknown authentication type.");
			return currentConnectionString;
		}

		/// <summary>
		/// Wraps a connection string value in double quotes when it holds characters that the
		/// connection string syntax would otherwise interpret.
		/// </summary>
		private static string QuoteConnectionStringValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			if (value.IndexOfAny(new[] { ';', '=', '\'', '"' }) < 0 && value.Trim() == value)
			{
				return value;
			}

			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}


		/// <summary>
		/// Tests the system database access.  This will return a string with any errors that would have
		/// been encountered while trying to access the database in order to save the users state.
		/// </summary>
		/// <returns></returns>
		public static string TestSystemDatabaseAccess()
		{
			// Once a check has succeeded it is never repeated for the life of the process.
			if (_canConnectToSystemDatabase)
			{
				return string.Empty;
			}

			try
			{
				// Note: getting the instance of the database automatically validates the tables against the model.
				using (var dbContext = new BarTenderSystemDatabaseContext())
				{
					var printPortalSettings = dbContext.PrintPortalSettings.FirstOrDefault();
				}
			}
			catch (System.Data.Entity.Core.EntityException ex)
			{
				Log.Exception(ex, "Failed to access system database");
				// Returns a localized message and never throws. An empty string means access
				// works.
				var exceptionMessage = ex.InnerException == null ? ex.Message : Utility.FlattenInnerExceptionMessages(ex.InnerException);
				return string.Format(Resources.ErrorFailedAccessSystemDatabase, exceptionMessage);
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to access system database");
				return Resources.ErrorFailedAccessSystemDatabaseUnknownError;
			}

			_canConnectToSystemDatabase = true;
			return string.Empty;
		}

		/// <summary>
		/// Gets the default system database connection string (if the file is read).
		/// </summary>
		/// <returns></returns>
		private static string GetDefaultSystemDatabaseConnectionString()
		{
			// Only a non-empty value is cached. A failed or empty read is tried again on the next
			// call.
			if (string.IsNullOrEmpty(_defaultSystemDatabaseConnectionString) == false)
			{
				return _defaultSystemDatabaseConnectionString;
			}

			try
			{
				var systemDatabaseConnection = new SystemDatabaseConnection();

				_defaultSystemDatabaseConnectionString = systemDatabaseConnection.ConnectionString;
				return _defaultSystemDatabaseConnectionString;
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to get connection string from system database");
			}

			return string.Empty;
		}
	}
}
