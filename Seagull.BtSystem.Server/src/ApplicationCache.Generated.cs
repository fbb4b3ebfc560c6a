using System;

using Seagull.BtSystem;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.SecurityProviders;
using Seagull.BtSystem.Diagnostics;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// A cache to improve performance that holds IDs and Application Info. The contents
    /// of the cache are generated automatically as the Applications table is found to be
    /// missing the requested Application.
    /// </summary>
    internal class ApplicationCache : EntitySourcedCache<ApplicationInfo>
    {
        /// <summary>
        /// The single instance is built by the static constructor below with LoadAtStartUp, so
        /// Instance is never null once the type is in use.
        /// </summary>
        static readonly ApplicationCache m_Instance = null; // Singleton
        public static ApplicationCache Instance { get { return m_Instance; } }
        static ApplicationCache()
        {
            m_Instance = new ApplicationCache(ECacheLoadMethod.LoadAtStartUp);
        }
        private ApplicationCache(ECacheLoadMethod loadMethod)
            : base(loadMethod)
        {
        }

        #region Overridable to retrieve StringKeyInfo from DataEntity
        /// <summary>
        /// Returns null for a null entity or any entity that is not an ApplicationsEntity. ID is
        /// set separately because the constructor does not take it.
        /// </summary>
        protected override ApplicationInfo CopyItem(IDataEntity iEntity)
        {
            if (iEntity == null)
                return null;
            if (!(iEntity is ApplicationsEntity))
                return null;
            ApplicationsEntity entity = (ApplicationsEntity) iEntity;
            ApplicationInfo itemInfo = new ApplicationInfo(entity.Name, entity.Version, entity.VersionId, entity.VersionMajor, entity.VersionMinor, entity.VersionBuild);
            itemInfo.ID = entity.ApplicationID;
            return itemInfo;
        }
        #endregion //Overridables

        /// <summary>
        /// EntitySourcedCache method that finds an id for a given key.
        /// </summary>
        /// <remarks>
        /// Returns int.MinValue if no matching application is found.
        /// </remarks>
        public int FindId(String appName, String appVersion, int appVersionId, int appVersionMajor, int appVersionMinor, int appVersionBuild, EntityConnection connection)
        {
            // Target only supplies the MatchAll predicate. The entity below carries the same six
            // values, so the predicate and the entity passed to Find describe the same
            // application.
            ApplicationInfo target = new ApplicationInfo(appName, appVersion, appVersionId, appVersionMajor, appVersionMinor, appVersionBuild);
            ApplicationsEntity entity = EntityFactory.CreateEntity<ApplicationsEntity>(connection);
            entity.Name = appName;
            entity.Version = appVersion;
            entity.VersionId = appVersionId;
            entity.VersionMajor = appVersionMajor;
            entity.VersionMinor = appVersionMinor;
            entity.VersionBuild = appVersionBuild;

            // Requests no table lock.
            ApplicationInfo item = this.Find<ApplicationsEntity>(target.MatchAll, entity, ETableLockType.None);
            if (item != null)
                return item.ID;

            // Same sentinel as ApplicationInfo's unassigned ID, so callers test for int.MinValue.
            return int.MinValue;// invalid id
        }

    }
}
