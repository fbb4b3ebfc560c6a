/*
 * Sets up a weekly Sunday purge-all maintenance plan, loads any stored settings for it from the
 * database, and then writes the plan back to the database.
 */
using System;
using Seagull.BtSystem;
using System.Data.Common;
using Seagull.BtSystem.Diagnostics;

namespace Seagull.BtSystem.Server
{
    /// <summary>
    /// A plan to purge all.
    /// </summary>
    internal class DbPurgeAllPlan : DbMaintenancePlan
    {
        #region Private fields

        private DateTime m_lastNotifyTime = DateTime.MaxValue;

        #endregion

        #region C'tor

        public DbPurgeAllPlan(int dbTimeout)
        {
            Initialize(dbTimeout);
        }

        #endregion

        #region Public methods

        public void Initialize(int dbTimeout)
        {
            m_categories.Toggle((int)EMaintenanceCategories.DbPurgeAll, true);
            this.PlanType = EMaintenanceTypes.Weekly;
            this.WeekDay = DayOfWeek.Sunday;
            this.IsOneShot = false;
            DateTime minTime = DateTime.MaxValue;

            // Copies only the fields down to whole seconds, so this is DateTime.MaxValue with its
            // fractional second dropped.
            this.LastAttemptTime = new DateTime(minTime.Year, minTime.Month, minTime.Day, minTime.Hour, minTime.Minute, minTime.Second);
            m_bDbLoaded = LoadFromDb(dbTimeout);
            // Set again after LoadFromDb so that the plan stays weekly whatever type was loaded.
            this.PlanType = EMaintenanceTypes.Weekly;

            if (m_bDbLoaded)
            {
                // Stays at DateTime.MaxValue unless the load succeeded.
                m_lastNotifyTime = DateTime.Now;                
            }

            UpdateToDb(dbTimeout);
        }

        #endregion
    }

}
