/*
 * Keeps one process-wide cache of print job names and their numeric IDs on top of StringIdCache,
 * and supplies the two conversions the base needs. FindId builds a search entity from the name and
 * asks the base Find to match on the item's key. ItemToEntity and CopyItem translate between
 * StringKeyInfo items and BtPrintJobNamesEntity rows.
 */
using System;

using Seagull.BtSystem.DataAccess;


namespace Seagull.BtSystem.Server
{
	class PrintJobNamesCache : StringIdCache
	{
		#region PUBLIC INTERFACE
		public static PrintJobNamesCache Instance
		{
			get { return m_Instance; }
		}

		public int FindId(String sName, Seagull.BtSystem.DataAccess.EntityConnection connection)
		{
            StringKeyInfo item = new StringKeyInfo(sName);

			BtPrintJobNamesEntity iSearch = EntityFactory.CreateEntity<BtPrintJobNamesEntity>(connection);
            ItemToEntity(item, sName, iSearch);
			StringKeyInfo result = base.Find<BtPrintJobNamesEntity>(new Predicate<StringKeyInfo>(item.MatchKey),
																iSearch);
			// int.MinValue marks a name that was not found, so callers must test for it rather
			// than for zero or -1.
			return result != null ? result.ID : int.MinValue;
		}
		#endregion

		#region ABSTRACT OVERRIDE
        protected override void ItemToEntity(StringKeyInfo item, string sText, IDataEntity iEntity)
		{
            BtPrintJobNamesEntity iEntityHm = iEntity as BtPrintJobNamesEntity;
            // An entity of any other type is left untouched, so the search goes ahead without a
            // key or name set.
            if (iEntityHm == null)
				return;
            iEntityHm.SecondaryKey = item.Key;
            iEntityHm.FlagSelectedForSubKey(true);
            iEntityHm.Name = sText;
        }
		/// <summary>
		/// Returns null for a null entity or one of another type, so such rows yield no cache item.
		/// </summary>
		protected override StringKeyInfo CopyItem(IDataEntity iEntity)
		{
			if (iEntity == null)
				return null;
			BtPrintJobNamesEntity iEntityHm = iEntity as BtPrintJobNamesEntity;
			if (iEntityHm == null)
				return null;
			return new StringKeyInfo(iEntityHm.PrintJobNameID, iEntityHm.Name);
		}
		#endregion
		
		#region LIFETIME MANAGEMENT
		private PrintJobNamesCache(ECacheLoadMethod loadMethod)
			: base(loadMethod)
		{
			m_capacity = 50;
		}
		#endregion
		#region PRIVATE INSTANCE
		/// <summary>
		/// Built during type initialization with LoadAtInitialization; the private constructor
		/// keeps this the only instance.
		/// </summary>
		static readonly private PrintJobNamesCache m_Instance = new PrintJobNamesCache(ECacheLoadMethod.LoadAtInitialization);
		#endregion
	}
}
