/*
 * Maps one row of PrintScheduler_ServiceSettings for Entity Framework, with one property per
 * column, named as in the initializer's CREATE TABLE. Auto-properties start at 0, false or null.
 * Several integer columns start at sentinels of -1 or -2 that fall below the range the matching
 * settings getter accepts, so a row never written reads back as that getter's default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Seagull.Services.PrintScheduler.Server.Data
{
    [Table("PrintScheduler_ServiceSettings")]
    public class ServiceSettingsEntity
    {
        /// <summary>
        /// A long key over the integer PRIMARY KEY column; SQLite assigns the value when a row is
        /// inserted.
        /// </summary>
        [Key]
        public long ServiceSettingsID { get; set; }

        public Int32 PrintEngineSetting_NumberOfPrintEngines { get; set; }
        
        public String PrintEngineSetting_StartupCommand { get; set; }

        private Int32 _desktopHeap = -1;
        public Int32 PrintEngineSetting_DesktopHeap {
            get
            {
                return (_desktopHeap);
            }
            set
            {
                _desktopHeap = value;
            }
        }

        private Int32 _restartMethod = -1;
        public Int32 PrintEngineSetting_RestartMethod {
            get
            {
                return (_restartMethod);
            }
            set
            {
                _restartMethod = value;
            }
        }

        public Boolean PrintEngineSetting_Recoverable { get; set; }
        
        public String PrintEngineSetting_RecoverableQueueName { get; set; }
        
        public Boolean PrintEngineSetting_DynamicEngineScaling { get; set; }

        public Boolean PrintEngineSetting_StartOnDemand { get; set; }
        
        public Int32 PrintEngineSetting_MaxDynamicEngines { get; set; }
        
        public Int32 PrintEngineSetting_IdleShutdownTimeout { get; set; }

        /// <summary>
        /// -1 is below the 0 the cache getter accepts for the limit, so an unset value reads as the
        /// configured default; the idle time below starts at -1 for the same reason.
        /// </summary>
        private Int32 _openDocumentLimit = -1;
        public Int32 CacheSetting_OpenDocumentLimit {
            get
            {
                return (_openDocumentLimit);
            }
            set
            {
                _openDocumentLimit = value;
            }
        }
        private Int32 _openDocumentIdleTime = -1;
        public Int32 CacheSetting_OpenDocumentIdleTime {
            get
            {
                return (_openDocumentIdleTime);
            }
            set
            {
                _openDocumentIdleTime = value;
            }
        }
        /// <summary>
        /// Starts at -2, just below the -1 the cache getter accepts, so an unset row reads as the
        /// default.
        /// </summary>
        private Int32 _openDocumentRefreshTime = -2;
        public Int32 CacheSetting_OpenDocumentRefreshTime {
            get
            {
                return (_openDocumentRefreshTime);
            }
            set
            {
                _openDocumentRefreshTime = value;
            }
        }
        
        /// <summary>
        /// Starts false and, having no sentinel, cannot be told apart from a stored false by the
        /// recovery getter.
        /// </summary>
        public Boolean RecoverySetting_TerminateAndRestartUnresponsivePrintEngine { get; set; }

        /// <summary>
        /// Starts at -2 rather than -1 because -1 is a valid stored restart time that the recovery
        /// getter returns unchanged.
        /// </summary>
        private Int32 _timeBeforeRestartMilliseconds = -2;
        public Int32 RecoverySetting_TimeBeforeRestartMilliseconds {
            get
            {
                return (_timeBeforeRestartMilliseconds);
            }
            set
            {
                _timeBeforeRestartMilliseconds = value;
            }
        }
        public Boolean RecoverySetting_ResendFailedJobs { get; set; }

        private int _resendFailedJobsRetries = -1;
        public Int32 RecoverySetting_ResendFailedJobsRetries {
            get
            {
                return (_resendFailedJobsRetries);
            }
            set
            {
                _resendFailedJobsRetries = value;
            }
        }

    }
}
