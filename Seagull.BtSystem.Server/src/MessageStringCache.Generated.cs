using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.SecurityProviders;
using Seagull.BtSystem.Diagnostics;


namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// A cache to improve performance that holds IDs and names of Message Strings. The contents
    /// of the cache are generated automatically as the MessageStrings table is found to be
    /// missing the requested MessageString.
    /// </summary>
    internal class MessageStringCache : StringIdCache
    {
        static readonly MessageStringCache m_Instance = null; // Singleton
        public static MessageStringCache Instance { get { return m_Instance; } }

        static MessageStringCache()
        {
            m_Instance = new MessageStringCache(ECacheLoadMethod.LoadOnCacheMiss);
        }

        private MessageStringCache(ECacheLoadMethod loadMethod)
            : base(loadMethod)
        {
            m_capacity = 200;
        }

        #region Overridables to retrieve StringKeyInfo from DataEntities
        protected override StringKeyInfo CopyItem(IDataEntity iEntity)
        {
            if (!(iEntity is MessageStringsEntity))
                return null;
            MessageStringsEntity entity = (MessageStringsEntity) iEntity;
            return new StringKeyInfo(entity.StringId, entity.Text);
        }

        protected override void ItemToEntity(StringKeyInfo item, string sText, IDataEntity iEntity)
        {
            MessageStringsEntity entity = iEntity as MessageStringsEntity;
            if (entity == null)
                return;

            // assign the SubKey and enable it for the select operation
            entity.SecondaryKey = item.Key;
            entity.FlagSelectedForSubKey(true);

            // assign attribute values
            entity.Text = sText;
        }
        #endregion //Overridables
    }
}
