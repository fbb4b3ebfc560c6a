/*
 * Maps one row of the Settings table with log retention settings: whether circular logging is on,
 * and the age beyond which log records are removed, stored as ticks.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seagull.Services.Integration.Server.Logging.Data
{
    [Table("Settings")]
    public class SettingsEntity
    {
        [Key]
        public long MessageSettingsID { get; set; }
        public bool CircularLogEnabled { get; set; }
        public long RemoveLogRecordsOlderThanTicks { get; set; }

        /// <summary>
        /// This is not a column; it converts to and from the stored ticks, e.g. one hour is
        /// 36,000,000,000 ticks.
        /// </summary>
        [NotMapped]
        public TimeSpan RemoveLogRecordsOlderThan
        {
            get { return TimeSpan.FromTicks(RemoveLogRecordsOlderThanTicks); }
            set { RemoveLogRecordsOlderThanTicks = value.Ticks; }
        }
    }
}
