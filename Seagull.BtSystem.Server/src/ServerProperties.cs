/*
 * Remotable object that reads and writes the service configuration and runs database checks for
 * callers in other application domains. Each database method impersonates the current Windows
 * identity, opens an EntityConnection, and undoes the impersonation in finally. Most failures come
 * back as values rather than exceptions: null, false, an error string, or DbAccess.ErrorMessage.
 * Configuration reads and writes go through the shared ServiceProperties singleton.
 */
using System;
using System.Runtime.Remoting.Lifetime;
using System.Security.Principal;
using System.Data.Common;
using System.Data;

using Seagull.BtSystem;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.DataAccess.Diagnostics;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
	/// <summary>
	/// Proxy class to incapsulate cross-domain tasks
	/// </summary>
	public class ServerProperties : MarshalByRefObject, IServerProperties
	{
		/// <summary>
		/// The process-wide ServiceProperties instance, so updates made here are seen by every
		/// other user of ServiceProperties.Instance.
		/// </summary>
		readonly ServiceProperties _serviceProperties = ServiceProperties.Instance;

		#region InitializeLifetimeService

		public override Object InitializeLifetimeService()
		{
			// The remoting lease runs 30 s from creation, and each call extends it to at least 30
			// s; an idle proxy loses its object after that.
			ILease ls = (ILease)base.InitializeLifetimeService();
			ls.InitialLeaseTime = TimeSpan.FromSeconds(30.0);
			ls.RenewOnCallTime = TimeSpan.FromSeconds(30.0);
			return ls;
		}

		public ILease GetLease()
		{
			return GetLifetimeService() as ILease;
		}
		#endregion InitializeLifetimeService

		#region IServerProperties

		public string GetServiceProperties(bool connectToDb, int connectionTimeout, object data)
		{
			WindowsImpersonationContext impersonation = null;

			int dbVersion = 0;

			if (connectToDb)
			{
				try
				{
					impersonation = WindowsIdentity.GetCurrent().Impersonate();

					using (EntityConnection conn = EntityFactory.CreateConnection(EntityFactory.ConnectionString, connectionTimeout, false, false))
					{
						conn.Open();
						// Any failure here, including in Open, is swallowed and leaves dbVersion
						// at 0.
						dbVersion = VersionHelper.TryCheckVersion(conn.Connection);
						conn.Close();
					}
				}
				catch
				{
				}
				finally
				{
					if (impersonation != null)
					{
						impersonation.Undo();
					}
				}
			}

			// A version of 0 becomes an empty string; for example, connectToDb false always
			// serializes an empty Version.
			_serviceProperties.DataServiceOptions.Database.Version = (dbVersion != 0) ? dbVersion.ToString() : string.Empty;

			return XmlDataService.Serialize(_serviceProperties.DataServiceOptions);

		}

		public SetPropertiesResult SetServiceProperties(string xmlNew, string xmlOld, PropertiesActions action, int connectionTimeout, object data)
		{
			try
			{
				XmlDataService newProxy = XmlDataService.Deserialize(xmlNew);
				// Only a Merge with an old snapshot diffs newProxy against it before the update;
				// otherwise the new XML is applied as given.
				if (action == PropertiesActions.Merge && xmlOld != null)
				{
					XmlDataService oldProxy = XmlDataService.Deserialize(xmlOld);
					newProxy.Diff(oldProxy);
				}
				_serviceProperties.DataServiceOptions.Update(newProxy);
				// Save runs only after Apply succeeds. If Apply returns false, the result is
				// Failed with no trace; exceptions are traced and also give Failed.
				if (_serviceProperties.Apply(true))
				{
					_serviceProperties.Save();
					return SetPropertiesResult.Success;
				}
			}
			catch (Exception ex)
			{
				Seagull.BtSystem.Diagnostics.DataServiceTrace.TraceErrorNoDb(
					MsgNum.msgnIDS_AN_ERROR_OCCURRED_WHILE_CHANGING_SERVER_CONFIGURATION,
					BtStrings.IDS_AN_ERROR_OCCURRED_WHILE_CHANGING_SERVER_CONFIGURATION, ex);
			}
			return SetPropertiesResult.Failed;
		}

		public DataTable GetDatabaseSchema(object data)
		{
			WindowsImpersonationContext impersonation = null;
			try
			{
				impersonation = WindowsIdentity.GetCurrent().Impersonate();

				using (EntityConnection conn = EntityFactory.CreateConnection(false))
				{
					conn.Open();
					// Any failure yields null instead of a schema table.
					DataTable schema = VersionHelper.GetDatabaseSchema(conn.Connection);
					conn.Close();
					return schema;
				}
			}
			catch
			{
			}
			finally
			{
				if (impersonation != null)
				{
					impersonation.Undo();
				}
			}
			return null;
		}

		public string TestConnection(object data)
		{
			WindowsImpersonationContext impersonation = null;
			try
			{
				impersonation = WindowsIdentity.GetCurrent().Impersonate();

				using (EntityConnection conn = EntityFactory.CreateConnection(false))
				{
					// Null means the connection opened; otherwise the caller receives the
					// composite exception message.
					conn.Open();
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				return Seagull.BtSystem.Diagnostics.DataServiceTrace.ExceptionCompositeMessage(ex);
			}
			finally
			{
				if (impersonation != null)
				{
					impersonation.Undo();
				}
			}
			return null;

		}

		public string TestConnection(String connectionString, bool testDbVersion, object data)
		{
			WindowsImpersonationContext impersonation = null;
			try
			{
				impersonation = WindowsIdentity.GetCurrent().Impersonate();

				using (EntityConnection conn = EntityFactory.CreateConnection(connectionString, testDbVersion))
				{
					conn.Open();
					// The test also requires that the login can switch to master, not just open
					// the given database.
					conn.ChangeDatabase("master");
					conn.Close();
				}

			}
			catch (Exception ex)
			{
				return Seagull.BtSystem.Diagnostics.DataServiceTrace.ExceptionCompositeMessage(ex);
			}
			finally
			{
				if (impersonation != null)
				{
					impersonation.Undo();
				}
			}
			return null;
		}

		public DbAccess TestDbAccess(String connectionString, bool testDbVersion, object data)
		{
			DbAccess access = new DbAccess();
			WindowsImpersonationContext impersonation = null;
			try
			{
				impersonation = WindowsIdentity.GetCurrent().Impersonate();

				// Each flag is set only after its operation returns, so the first false flag shows
				// which step threw. For example, CanInsert true with CanUpdate false means Update
				// failed, and ErrorMessage holds the reason.
				const short testValue = 1;
				using (EntityConnection conn = EntityFactory.CreateConnection(connectionString, testDbVersion))
				{
					conn.Open();
					
					TestEntity entity = EntityFactory.CreateEntity<TestEntity>(conn);
	
					// Test Insert
					entity.Value = testValue;
					entity.Id = entity.Insert(false); 
					access.CanInsert = true; 

					// Test Update
					entity.Value = testValue + 1;
					entity.Update(false, true);
					access.CanUpdate = true;
				
					// Test Select
					entity.Find(false, false, ETableLockType.HoldLocks);
					access.CanSelect = true;

					// Test Delete
					entity.Delete(false);
					access.CanDelete = true;

					conn.Close();
				}
			}
			catch(Exception ex)
			{
				access.ErrorMessage = Seagull.BtSystem.Diagnostics.DataServiceTrace.ExceptionCompositeMessage(ex);
			}
			finally
			{
				if (impersonation != null)
				{
					impersonation.Undo();
				}
			}

			return access;
		}

		public bool IsDbUpgradeRequired(string sConnectionString)
		{
			WindowsImpersonationContext impersonation = null;
			try
			{
				impersonation = WindowsIdentity.GetCurrent().Impersonate();
				// A null or empty argument falls back to the configured connection string.
				string connectionString = String.IsNullOrEmpty(sConnectionString) ? EntityFactory.ConnectionString : sConnectionString;
				using (EntityConnection conn = EntityFactory.CreateConnection(connectionString, false))
				{
					conn.Open();
					int dbVersion = 0;
					string sBtSystemBuildNumber = String.Empty;
					// Returns false when the version cannot be read or any step throws.
					if(DbSchemaVersion.GetVersion(conn.Connection, out dbVersion, out sBtSystemBuildNumber))
					{
						return DbSchemaVersion.IsUpgradeRequired(dbVersion);
					}
				}
			}
			catch
			{
			}
			finally
			{
				if (impersonation != null)
				{
					impersonation.Undo();
				}
			}
			return false;
		}

		public int ExpectedSchemaVersion()
		{
			return DbSchemaVersion.ExpectedSchemaVersion;
		}
		#endregion
	}
}
