/*
 * Remotable store of named binary values kept in SystemDataEntity rows. Each call opens its own
 * connection and looks the row up by Name with HoldLocks. Writes stamp ModifiedTime in ticks, and
 * GetLastWriteTime turns those ticks back into a DateTime. A valid DataID is the test for whether
 * a row exists.
 */
using System;
using System.Runtime.Remoting.Lifetime;

using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
	public class SystemData : MarshalByRefObject, ISystemData
	{
		#region InitializeLifetimeService
		
		public override Object InitializeLifetimeService()
		{
			// The lease runs 30 s from creation, and each call extends it to at least 30 s.
			ILease ls = (ILease)base.InitializeLifetimeService();
			ls.InitialLeaseTime = TimeSpan.FromSeconds(30.0);
			ls.RenewOnCallTime = TimeSpan.FromSeconds(30.0);
			return ls;
		}

		#endregion InitializeLifetimeService

		#region ISystemData impl

		public byte[] GetData(string name, object data)
		{
			byte[] result = null;

			using (EntityConnection conn = EntityFactory.CreateConnection(false))
			{
				conn.Open();

				SystemDataEntity dataEntity = EntityFactory.CreateEntity<SystemDataEntity>(conn);

				dataEntity.Name = name;
				dataEntity.Find(false, true, ETableLockType.HoldLocks);

				// The result is whatever Value holds after the lookup by Name.
				result = dataEntity.Value;
			}

			return result;
		}

		public bool SaveData(string name, byte[] value, object data)
		{
			bool result = false;

			using (EntityConnection conn = EntityFactory.CreateConnection(false))
			{
				conn.Open();
				conn.BeginTransaction();

				SystemDataEntity dataEntity = EntityFactory.CreateEntity<SystemDataEntity>(conn);

				dataEntity.Name = name;
				// The lookup runs inside the transaction begun above, with HoldLocks.
				dataEntity.Find(true, true, ETableLockType.HoldLocks);

				// Name is assigned again after Find so that the saved row carries the requested
				// name whatever Find loaded.
				dataEntity.Name = name;
				dataEntity.Value = value;
				dataEntity.ModifiedTime = DateTime.Now.Ticks;

				// A valid DataID means the row exists and is updated; otherwise Save creates it.
				// The result is true when the entity ends up with a valid DataID.
				if (Utils.IsValidID(dataEntity.DataID))
				{
					dataEntity.Update(true, true);
				}
				else
				{
					dataEntity.Save();
				}

				result = Utils.IsValidID(dataEntity.DataID);
			}

			return result;
		}

		public bool CanConnect(ref string errMsg, object data)
		{
			// dont keep recreating these objects unnecessarily
			if (!ServiceProperties.Instance.HasRealConfig)
			{ 
				return false;
			}

			try
			{
				using (EntityConnection conn = EntityFactory.CreateConnection(false))
				{
					conn.Open();
				}

				return true;
			}
			catch (Exception ex)
			{
				// Only the top-level exception message is returned; inner exceptions are dropped.
				errMsg = ex.Message;
				return false;
			}
		}

		public DateTime GetLastWriteTime(string name)
		{
			// Tick 0, DateTime.MinValue, is returned when no row with this name exists.
			DateTime result = new DateTime(0);

			using (EntityConnection conn = EntityFactory.CreateConnection(false))
			{
				conn.Open();
				conn.BeginTransaction();

				SystemDataEntity dataEntity = EntityFactory.CreateEntity<SystemDataEntity>(conn);

				dataEntity.Name = name;
				dataEntity.Find(true, true, ETableLockType.HoldLocks);

				if (Utils.IsValidID(dataEntity.DataID))
				{
					result = new DateTime(dataEntity.ModifiedTime);
				}
			}

			return result;
		}

		#endregion ISystemData impl
	}
}
