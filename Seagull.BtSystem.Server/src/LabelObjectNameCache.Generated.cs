using System;

using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.SecurityProviders;
using Seagull.BtSystem.Diagnostics;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// A cache to improve performance that holds IDs and names of Label Objects (text and barcodes). The contents
    /// of the cache are generated automatically by passing a formatted Label string to the FindIndexOfLabelObject method.
    /// </summary>
    internal class LabelObjectNameCache : StringIdCache
    {
        const string cnsObjectString = "ObjectString";              // fixed name id
        const string cnsHumanReadable = "HumanReadableValue";       // fixed name id
        const string cnsHexEncoded = "HexEncodedValue";             // fixed name id

        public static readonly int cnObjectStringNameID = int.MinValue + 2;
        public static readonly int cnHumanReadableValueNameID = int.MinValue + 3;
        public static readonly int cnHexEncodedValueNameID = int.MinValue + 4;
        public static readonly int cnLastPredefinedNameID = cnHexEncodedValueNameID;

        static readonly LabelObjectNameCache m_Instance = null; // Singleton

        public static LabelObjectNameCache Instance { get { return m_Instance; } }

        static LabelObjectNameCache()
        {
            m_Instance = new LabelObjectNameCache(ECacheLoadMethod.LoadOnCacheMiss);
        }

        private LabelObjectNameCache(ECacheLoadMethod loadMethod)
            : base(loadMethod)
        {
            m_capacity = 200;
        }

        #region Overridables to retrieve StringKeyInfo from DataEntities
        protected override StringKeyInfo CopyItem(IDataEntity iEntity)
        {
            if (!(iEntity is BtObjectNamesEntity))
                return null;
            BtObjectNamesEntity entity = (BtObjectNamesEntity) iEntity;
            return new StringKeyInfo(entity.ObjectNameID, entity.Name);
        }

        protected override void ItemToEntity(StringKeyInfo item, string sText, IDataEntity iEntity)
        {
            BtObjectNamesEntity entity = iEntity as BtObjectNamesEntity;
            if (entity == null)
                return;

            if (String.IsNullOrEmpty(sText))
            {
                entity.ObjectNameID = item.ID;// uses default ID instead
                return;
            }

            // assign the SubKey and enable it for the select operation
            entity.SecondaryKey = item.Key;
            entity.FlagSelectedForSubKey(true);

            // assign attribute values
            entity.Name = sText;
        }
        #endregion //Overridables

        /// <summary>
        /// EntitySourcedCache method that finds an id for a given key.
        /// </summary>
        /// <remarks>
        /// Uses predefined ids for the fixed object names.
        /// </remarks>
        public int FindId(string sName, EntityConnection connection)
        {
            if (sName == cnsObjectString)
                return cnObjectStringNameID;
            if (sName == cnsHumanReadable)
                return cnHumanReadableValueNameID;
            if (sName == cnsHexEncoded)
                return cnHexEncodedValueNameID;

            StringKeyInfo target = new StringKeyInfo(sName);
            BtObjectNamesEntity entity = EntityFactory.CreateEntity<BtObjectNamesEntity>(connection);
            StringKeyInfo item = Find<BtObjectNamesEntity>(target.MatchKey, entity, 2, true, ETableLockType.None);
            if (item != null)
                return item.ID;

            return int.MinValue;// invalid id
        }
    }
}
