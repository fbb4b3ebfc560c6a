/*
 * Describes a DB2 connection: user, password, server and database are read and written through a
 * DB2ConnectionStringBuilder, so each change lands in the connection string. The descriptor also
 * supplies a DB2 schema provider and DB2 connections.
 */
using System;
using System.Data.Common;
using Seagull.Data.Core;
using IBM.Data.DB2;
using System.Windows.Controls;
using Seagull.Framework.Extensions;
using System.Windows;
using TorraTia.Properties;
using Seagull.Framework.Logging;
using TorraTia.DataAccess;

namespace TorraTia.Model
{
  public class DB2ConnectionDescriptor : ConnectionDescriptorBase
  {
    private static Log _log = new Log();
    #region private properties
    /// <summary>
    /// Assigned, together with Builder, only when the DB2 client is reported installed; the user,
    /// password, server and database properties read through it.
    /// </summary>
    private DB2ConnectionStringBuilder _db2Builder;
    #endregion

    #region overridden properties

    public override string UserName
    {
      get
      {
        return _db2Builder.UserID;
      }
      set
      {
        _db2Builder.UserID = value;
      }
    }

    public override string Password
    {
      get
      {
        return _db2Builder.Password;
      }
      set
      {
        _db2Builder.Password = value;
      }
    }

    public override string DataSource
    {
      get
      {
        return _db2Builder.Server;
      }
      set
      {
        _db2Builder.Server = value;
      }
    }

    public override string ConnectionString
    {
      get
      {
        return Builder.ConnectionString;
      }
      set
      {
        // Assigning the builder's ConnectionString replaces its keys, so user, server and the
        // other properties then reflect the new string; an equal string is left alone.
        if (Builder.ConnectionString == value)
          return;
       
        Builder.ConnectionString = value;
      }
    }
    public override string DatabaseName
    {
      get
      {
        return _db2Builder.Database;
      }
      set
      {
        if (_db2Builder.Database == value)
          return;
        _db2Builder.Database = value;
      }
    }
    #endregion

    #region constructor
    public DB2ConnectionDescriptor(string connectionString) : base(ConnectionType.DB2)
    {
      try
      {
       
        // A null string is treated as empty; with an empty string the schema provider is still
        // created but StandardLogon keeps its default.
        connectionString = connectionString ?? string.Empty;
        if (Seagull.Data.Databases.DB2DatabaseInterface.IsDB2Installed)
        {
          
          _db2Builder = new DB2ConnectionStringBuilder(connectionString);
          Builder = _db2Builder;
        }
        

        SchemaProvider = new DbSchemaProviderDB2(DB2Factory.Instance, new DescriptorFactory(new DefaultSyntaxHelper(ConnectionType.DB2, "")));
        if (string.IsNullOrEmpty(connectionString))
          return;
        // A user ID in the parsed string marks the descriptor as using standard logon.
        StandardLogon = !string.IsNullOrWhiteSpace(UserName);
      }
      catch (Exception exception)
      {
        // Failures while parsing or setting up are logged and swallowed, so construction always
        // completes.
        _log.Assert(exception.FlattenMessage());
      }
    }

    public override DbConnection CreateConnection()
    {
      // Returns null when the DB2 client is not installed; callers must handle that.
      if (!Seagull.Data.Databases.DB2DatabaseInterface.IsDB2Installed)
        return null;

      return new DB2Connection(ConnectionString);
    }
    #endregion
  }

}
