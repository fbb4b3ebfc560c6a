/*
 * Caches each provider's DataSourceInformation schema table and answers two capability questions
 * from it: whether ORDER BY columns must appear in the select list, and which join kinds are
 * supported. For OLEDB, ODBC and UDL connections, tables are keyed by connection string; for every
 * other type they are keyed by connection type. All state is static, and reading Instance first
 * ensures the dictionaries exist. A cache miss opens the connection only if it is closed, reads
 * the collection, closes the connection again if this code opened it, and stores the table under
 * the shared lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework;

namespace Seagull.Data.Core
{
   public sealed class ProviderDataSourceInformationSingleton
   {
      /// <summary>
      /// This private constructor is the only place the two static dictionaries are created, so
      /// they stay null until Instance has run once.
      /// </summary>
      ProviderDataSourceInformationSingleton()
      {
         _dataSourceInformationSchemaDictionary = new Dictionary<ConnectionType, DataTable>();
         _dataSourceInformationSchemaDictionary2 = new Dictionary<string, DataTable>();
      }

      public static ProviderDataSourceInformationSingleton Instance
      {
         get
         {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from building two instances.
            if(_instance == null)
            {
               lock(_lock)
               {
                  if(_instance == null)
                  {
                     _instance = new ProviderDataSourceInformationSingleton();
                  }
               }
            }
            return _instance;
         }
      }

      public static DataTable
         GetDataSourceInformationSchema(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
      {
         exception = null;
         if(dbConnection == null)
         {
            var log = new Log();
            log.Assert("Missing DbConnection input parameter.");
            return null;
         }

         // Touching Instance runs the constructor on first use, which creates the dictionaries
         // read below.
         var instance = Instance;

         DataTable schemaTable;

         // The lock covers only the cache lookup. The schema read below happens outside it, so two
         // threads can both query the provider on a miss.
         lock(_lock)
         switch(connectionType)
         {
         case ConnectionType.OLEDB:
         case ConnectionType.ODBC:
         case ConnectionType.UDL:
            if(_dataSourceInformationSchemaDictionary2.TryGetValue(dbConnection.ConnectionString, out schemaTable))
            {
               return schemaTable;
            }
            break;
         default:
            if(_dataSourceInformationSchemaDictionary.TryGetValue(connectionType, out schemaTable))
            {
               return schemaTable;
            }
            break;
         }

         // When the provider does not expose the collection, null is returned and nothing is
         // cached, so the check repeats on every call.
         if (!DatabaseUtility.DoesSchemaCollectionExist(dbConnection, DbMetaDataCollectionNames.DataSourceInformation, out exception))
         {
            return null;
         }

         var closeConnection = false;

         try
         {
            // A connection the caller already opened is left open. closeConnection records whether
            // this method must close the connection on each path below.
            if(false == dbConnection.IsOpen())
            {
               dbConnection.Open();
               closeConnection = true;
            }
            schemaTable = dbConnection.GetSchema(DbMetaDataCollectionNames.DataSourceInformation);
            // A null table is returned without being cached.
            if(schemaTable == null)
            {
               var log = new Log();
               log.Assert("Unable to GetSchema(DataSourceInformation).");
               if(closeConnection)
               {
                  dbConnection.Close();
               }
               return null;
            }
            if(closeConnection)
            {
               dbConnection.Close();
            }
         }
         catch(Exception e)
         {
            // Errors are logged as assertions and give null; they are not stored in the exception
            // out parameter.
            var log = new Log();
            log.Assert(e.FlattenMessage());
            if(closeConnection)
            {
               dbConnection.Close();
            }
            return null;
         }

         // The cache is filled under the lock, and the indexer overwrites a duplicate key, so two
         // threads that miss the same key together both store a valid table.
         lock(_lock)
         switch(connectionType)
         {
         case ConnectionType.OLEDB:
         case ConnectionType.ODBC:
         case ConnectionType.UDL:
            _dataSourceInformationSchemaDictionary2[dbConnection.ConnectionString] = schemaTable;
            break;
         default:
            _dataSourceInformationSchemaDictionary[connectionType] = schemaTable;
            break;
         }
         return schemaTable;
      }

      /// <summary>
      /// Answers from the cached table, so after the first successful read the provider is not
      /// asked again for the same key.
      /// </summary>
      public static bool OrderByColumnsInSelect(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
      {
         var dataTable = GetDataSourceInformationSchema(connectionType, dbConnection, out exception);
         if (dataTable.IsNullOrEmpty())
         {
            return true;	// if we don't know, assume true
         }

         return (bool) dataTable.Rows[0][DbMetaDataColumnNames.OrderByColumnsInSelect];
      }

      public static JoinMethod GetJoinSupport(ConnectionType connectionType, DbConnection dbConnection, out Exception exception)
      {
         var dataTable = GetDataSourceInformationSchema(connectionType, dbConnection, out exception);
         if (dataTable.IsNullOrEmpty())
         {
            // No information yields Inner alone, with exception carrying whatever the schema
            // lookup reported.
            return JoinMethod.Inner;
         }

         // this is a pain in the azz as this is a bit field, but the definition of "supported" is a bit fuzzy depending
         // on vendor (they include more bits than what you might think)
         SupportedJoinOperators supportedJoinOperators;
         try
         {
            // Read through ToString and Convert.ToInt32 so that any boxed integer type converts. A
            // DBNull gives an empty string, which throws and is caught below.
            var value = dataTable.Rows[0][DbMetaDataColumnNames.SupportedJoinOperators].ToString();
            supportedJoinOperators = (SupportedJoinOperators)Convert.ToInt32(value);
         }
         catch (Exception e)
         {
            exception = e;
            var log = new Log();
            log.Assert(e.Message);
            return JoinMethod.None;
         }

         // Each provider flag is mapped to its JoinMethod bit separately, so any extra bits a
         // provider sets are dropped. For example, a value of 3 sets Inner and LeftOuter and
         // yields JoinMethod.Inner | JoinMethod.LeftOuter.
         return
            (supportedJoinOperators.HasFlag(SupportedJoinOperators.Inner) ? JoinMethod.Inner : 0) |
            (supportedJoinOperators.HasFlag(SupportedJoinOperators.LeftOuter) ? JoinMethod.LeftOuter : 0) |
            (supportedJoinOperators.HasFlag(SupportedJoinOperators.RightOuter) ? JoinMethod.RightOuter : 0) |
            (supportedJoinOperators.HasFlag(SupportedJoinOperators.FullOuter) ? JoinMethod.FullOuter : 0);
      }

      static ProviderDataSourceInformationSingleton _instance = null;
      static readonly object _lock = new object();
      /// <summary>
      /// Keyed by connection type, for every connection type other than OLEDB, ODBC and UDL.
      /// </summary>
      static Dictionary<ConnectionType, DataTable> _dataSourceInformationSchemaDictionary = null;
      /// <summary>
      /// Keyed by the full connection string for OLEDB, ODBC and UDL connections, so each distinct
      /// string gets its own entry.
      /// </summary>
      static Dictionary<string, DataTable> _dataSourceInformationSchemaDictionary2 = null;
   }
}
