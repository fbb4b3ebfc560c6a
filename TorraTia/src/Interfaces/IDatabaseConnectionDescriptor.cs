/*
 * Describes one database connection: its type, connection string, data source, database and
 * credentials. It also exposes the provider factory, connection, schema provider and syntax helper
 * used with it. It can be compared with other descriptors, and CopyConnectionInfoFrom takes
 * settings from another one.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Seagull.Data.ClientBase;
using TorraTia.Model;
using Seagull.Data.Core;

namespace TorraTia.Interfaces
{
	public interface IDatabaseConnectionDescriptor : IEquatable<IDatabaseConnectionDescriptor>
	{
		string Name { get; set; }

		ConnectionType DbConnectionType { get; set; }

		string ConnectionString { get; set; }

		int ConnectionTimeout { get; set; }

		string DataSource { get; set; }

		string DatabaseName { get; set; }

		string QuotedDatabaseName { get; }

		string UserName { get; set; }

		string Password { get; set; }

		bool SaveUserNamePassword { get; set; }

		bool WindowsLogon { get; set; }

		bool StandardLogon { get; set; }

		bool IsShared { get; set; }

		/// <summary>
		/// DbConnectionStringBuilder is the ADO.NET key/value parser for connection strings, so
		/// connection string parts can be read by key.
		/// </summary>
		DbConnectionStringBuilder Builder { get; }

		DbProviderFactory ProviderFactory { get; }

		DbConnection Connection { get; }

		IDbSchemaProvider SchemaProvider { get; }

		ISyntaxHelper SyntaxHelper { get; }

		bool SupportsDynamicRefresh { get; set; }

		bool SupportsTypesSchema { get; set; }

		List<FieldData> LastKnownSchema { get; set; }

		/// <summary>
		/// Whether the SQL actually returns case sensitive results regardless
		/// of text loaded, also affects performance if false on certain providers
		/// </summary>
		bool CaseSensitiveQuery { get; set; }
		
		void Initialize();
		
		DbConnection CreateConnection();
		
		void CopyConnectionInfoFrom(IDatabaseConnectionDescriptor descriptor);
	}
}
