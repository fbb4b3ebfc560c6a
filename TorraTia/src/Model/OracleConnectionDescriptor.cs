  /*
   * Describes an Oracle connection by wrapping an OracleConnectionStringBuilder held in the
   * inherited Builder. The user, password and data source properties read and write keys of that
   * builder, and setting one to a blank value removes the key. The constructor creates the builder
   * and a schema provider, then sets StandardLogon from whether a user ID is present. DatabaseName
   * is backed by the data source, and CreateConnection builds a connection from whatever string
   * the builder currently holds.
   */
  using System;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using TorraTia.DataAccess;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace TorraTia.Model
{
	public class OracleConnectionDescriptor : ConnectionDescriptorBase
	{
		private static Log _log = new Log();

		public override string UserName
		{
			get { return GetStringValue("User ID"); }
			set
			{
				// Removing the key instead of storing a blank keeps an empty "User ID=" entry out
				// of the resulting connection string.
				if (string.IsNullOrWhiteSpace(value))
					Builder.Remove("User ID");
				else
					Builder["User ID"] = value;
			}
		}

		public override string Password
		{
			get { return GetStringValue("Password"); }
			set
			{
				if (string.IsNullOrWhiteSpace(value))
					Builder.Remove("Password");
				else
					Builder["Password"] = value;
			}
		}

		public override string DataSource
		{
			get { return GetStringValue("Data Source"); }
			set
			{
				if (string.IsNullOrWhiteSpace(value))
					Builder.Remove("Data Source");
				else
					Builder["Data Source"] = value;
			}
		}
		
		public override string ConnectionString
		{
			get { return Builder.ConnectionString; }
			set
			{
				// Assigning identical text is skipped, so the builder is only re-parsed when the
				// string actually changes.
				if (Builder.ConnectionString == value)
					return;
				Builder.ConnectionString = value;
			}
		}

		public OracleConnectionDescriptor(string connectionString) : base(ConnectionType.Oracle)
		{
			try
			{
				// Null is turned into an empty string so that the builder can still be created.
				connectionString = connectionString ?? string.Empty;
				Builder = new OracleConnectionStringBuilder(connectionString);
				var factory = new OracleClientFactory();
				SchemaProvider = new DbSchemaProviderOracle(factory, new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.Oracle, "")));
				// An empty string leaves StandardLogon at its default. Otherwise it is true only
				// when a User ID is present.
				if (string.IsNullOrEmpty(connectionString))
					return;
				StandardLogon = !string.IsNullOrWhiteSpace(UserName);
			}
			catch (Exception ex)
			{
				// A bad connection string is logged rather than thrown; the descriptor then gets an
				// empty builder and may be left without a schema provider.
				_log.Assert(ex.FlattenMessage());
				if (Builder == null)
					Builder = new OracleConnectionStringBuilder(string.Empty);
			}
		}

		public override string DatabaseName
		{
			get
			{
				// Data Source is preferred. base.DatabaseName is used only when it is blank, and
				// the result is never null.
				if (Builder.ContainsKey("Data Source") && !string.IsNullOrWhiteSpace(GetStringValue("Data Source")))
					return Builder["Data Source"] as string;
				if (!string.IsNullOrWhiteSpace(base.DatabaseName))
					return base.DatabaseName;
				return string.Empty;
			}
			set
			{
				// Both values are written. A blank value removes Data Source, so the getter then
				// falls back to base.DatabaseName.
				base.DatabaseName = value;
				DataSource = value;
			}
		}

		public override DbConnection CreateConnection()
		{
			// The connection is returned unopened, and the caller is responsible for opening and
			// disposing it.
			return new OracleConnection(ConnectionString);
		}
	}
}
