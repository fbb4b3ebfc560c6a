using System.Globalization;
using System.Resources;

namespace Seagull.BtSystem.BtStringResources
{
    /// <summary>
    /// The System Database service's strings, kept in BtStrings.resx.
    /// </summary>
    public static class BtStrings
    {
        private static readonly ResourceManager _resources =
            new ResourceManager("Seagull.BtSystem.BtStringResources.BtStrings", typeof(BtStrings).Assembly);

        /// <summary>The culture the strings are read in; null reads them in the thread's UI culture.</summary>
        public static CultureInfo Culture { get; set; }

        public static string IDS_AN_ERROR_OCCURRED_WHILE_CHANGING_SERVER_CONFIGURATION { get { return _resources.GetString("IDS_AN_ERROR_OCCURRED_WHILE_CHANGING_SERVER_CONFIGURATION", Culture); } }
        public static string IDS_AN_ERROR_OCCURRED_WHILE_LOADING_THE_JOB_QUEUE { get { return _resources.GetString("IDS_AN_ERROR_OCCURRED_WHILE_LOADING_THE_JOB_QUEUE", Culture); } }
        public static string IDS_AN_ERROR_OCCURRED_WHILE_SAVING_THE_JOB_QUEUE { get { return _resources.GetString("IDS_AN_ERROR_OCCURRED_WHILE_SAVING_THE_JOB_QUEUE", Culture); } }
        public static string IDS_ARCHIVED_AND_DELETED { get { return _resources.GetString("IDS_ARCHIVED_AND_DELETED", Culture); } }
        public static string IDS_ARCHIVE_DELETE_RECORDS { get { return _resources.GetString("IDS_ARCHIVE_DELETE_RECORDS", Culture); } }
        public static string IDS_A_MESSAGE_COULD_NOT_BE_LOGGED_DUE_TO_THE_FOLLOWING_ERROR { get { return _resources.GetString("IDS_A_MESSAGE_COULD_NOT_BE_LOGGED_DUE_TO_THE_FOLLOWING_ERROR", Culture); } }
        public static string IDS_BACKUP { get { return _resources.GetString("IDS_BACKUP", Culture); } }
        public static string IDS_BACKUP_SUCCESS { get { return _resources.GetString("IDS_BACKUP_SUCCESS", Culture); } }
        public static string IDS_BARTENDER { get { return _resources.GetString("IDS_BARTENDER", Culture); } }
        public static string IDS_CANNOT_CONNECT_TO { get { return _resources.GetString("IDS_CANNOT_CONNECT_TO", Culture); } }
        public static string IDS_CANNOT_CREATE_TEMPORARY_FORMAT_FILE { get { return _resources.GetString("IDS_CANNOT_CREATE_TEMPORARY_FORMAT_FILE", Culture); } }
        public static string IDS_CANNOT_FIND_CONFIG_PATH { get { return _resources.GetString("IDS_CANNOT_FIND_CONFIG_PATH", Culture); } }
        public static string IDS_CANNOT_FIND_JOB_ITEM { get { return _resources.GetString("IDS_CANNOT_FIND_JOB_ITEM", Culture); } }
        public static string IDS_CANNOT_LOG_XML_MESSAGE { get { return _resources.GetString("IDS_CANNOT_LOG_XML_MESSAGE", Culture); } }
        public static string IDS_COULDNT_SAVE_XML_REQUEST { get { return _resources.GetString("IDS_COULDNT_SAVE_XML_REQUEST", Culture); } }
        public static string IDS_DATASERVICE_NAME { get { return _resources.GetString("IDS_DATASERVICE_NAME", Culture); } }
        public static string IDS_DAYS { get { return _resources.GetString("IDS_DAYS", Culture); } }
        public static string IDS_DB_DEADLOCK { get { return _resources.GetString("IDS_DB_DEADLOCK", Culture); } }
        public static string IDS_DELETED { get { return _resources.GetString("IDS_DELETED", Culture); } }
        public static string IDS_DELETE_OLDER_COMPLETE { get { return _resources.GetString("IDS_DELETE_OLDER_COMPLETE", Culture); } }
        public static string IDS_DELETE_RECORDS { get { return _resources.GetString("IDS_DELETE_RECORDS", Culture); } }
        public static string IDS_DETAILS { get { return _resources.GetString("IDS_DETAILS", Culture); } }
        public static string IDS_ENTERPRISE_AUTOMATION_EXCEPTION { get { return _resources.GetString("IDS_ENTERPRISE_AUTOMATION_EXCEPTION", Culture); } }
        public static string IDS_ERR_MAINTENANCE_RUNNING { get { return _resources.GetString("IDS_ERR_MAINTENANCE_RUNNING", Culture); } }
        public static string IDS_INSUFFICIENT_BARTENDER { get { return _resources.GetString("IDS_INSUFFICIENT_BARTENDER", Culture); } }
        public static string IDS_JOB_ITEM_ERROR { get { return _resources.GetString("IDS_JOB_ITEM_ERROR", Culture); } }
        public static string IDS_MAINTENANCETASKFAIL { get { return _resources.GetString("IDS_MAINTENANCETASKFAIL", Culture); } }
        public static string IDS_MAINTENANCE_COMPLETE { get { return _resources.GetString("IDS_MAINTENANCE_COMPLETE", Culture); } }
        public static string IDS_MAINTENANCE_DETAIL_MSG { get { return _resources.GetString("IDS_MAINTENANCE_DETAIL_MSG", Culture); } }
        public static string IDS_MAINTENANCE_OPERATION_STATUS_FAIL_ERROR_TIMESTAMP { get { return _resources.GetString("IDS_MAINTENANCE_OPERATION_STATUS_FAIL_ERROR_TIMESTAMP", Culture); } }
        public static string IDS_MAINTENANCE_STARTED { get { return _resources.GetString("IDS_MAINTENANCE_STARTED", Culture); } }
        public static string IDS_MONTHS { get { return _resources.GetString("IDS_MONTHS", Culture); } }
        public static string IDS_NOTIFIER_PORT_CONNECTED { get { return _resources.GetString("IDS_NOTIFIER_PORT_CONNECTED", Culture); } }
        public static string IDS_NOTIFIER_PORT_USED { get { return _resources.GetString("IDS_NOTIFIER_PORT_USED", Culture); } }
        public static string IDS_NOT_ENOUGH_DISK_SPACE_TO_CACHE_INCOMING_MESSAGES { get { return _resources.GetString("IDS_NOT_ENOUGH_DISK_SPACE_TO_CACHE_INCOMING_MESSAGES", Culture); } }
        public static string IDS_NO_CHECKSUMS_RECEIVED { get { return _resources.GetString("IDS_NO_CHECKSUMS_RECEIVED", Culture); } }
        public static string IDS_NULL_BACKUP_FILE { get { return _resources.GetString("IDS_NULL_BACKUP_FILE", Culture); } }
        public static string IDS_PURGE { get { return _resources.GetString("IDS_PURGE", Culture); } }
        public static string IDS_PURGE_COMPLETE { get { return _resources.GetString("IDS_PURGE_COMPLETE", Culture); } }
        public static string IDS_REQUEST_ABORTED { get { return _resources.GetString("IDS_REQUEST_ABORTED", Culture); } }
        public static string IDS_REQUEST_COMPLETE_ERROR { get { return _resources.GetString("IDS_REQUEST_COMPLETE_ERROR", Culture); } }
        public static string IDS_REQUEST_FAILED { get { return _resources.GetString("IDS_REQUEST_FAILED", Culture); } }
        public static string IDS_REQUEST_TIMED_OUT { get { return _resources.GetString("IDS_REQUEST_TIMED_OUT", Culture); } }
        public static string IDS_RESTORE_DB { get { return _resources.GetString("IDS_RESTORE_DB", Culture); } }
        public static string IDS_RESTORE_SUCCESS { get { return _resources.GetString("IDS_RESTORE_SUCCESS", Culture); } }
        public static string IDS_START_ENGINES_ERROR { get { return _resources.GetString("IDS_START_ENGINES_ERROR", Culture); } }
        public static string IDS_STOP_ENGINES_ERROR { get { return _resources.GetString("IDS_STOP_ENGINES_ERROR", Culture); } }
        public static string IDS_UNKNOWN { get { return _resources.GetString("IDS_UNKNOWN", Culture); } }
        public static string IDS_WEEKS { get { return _resources.GetString("IDS_WEEKS", Culture); } }
        public static string IDS_SYSTEM_DATABASE_DB_NAME { get { return _resources.GetString("IDS_SYSTEM_DATABASE_DB_NAME", Culture); } }
        public static string IDS_CANT_OPEN_ACCDB_WITH_JET { get { return _resources.GetString("IDS_CANT_OPEN_ACCDB_WITH_JET", Culture); } }
        public static string IDS_BACKUP_FILE_EXTENSION { get { return _resources.GetString("IDS_BACKUP_FILE_EXTENSION"); } }
        public static string IDS_BACKUP_FILE_MASK { get { return _resources.GetString("IDS_BACKUP_FILE_MASK"); } }
        public static string IDS_CONNECTED { get { return _resources.GetString("IDS_CONNECTED"); } }
        public static string IDS_INVALID_PATH_OR_FILENAME { get { return _resources.GetString("IDS_INVALID_PATH_OR_FILENAME"); } }
        public static string IDS_NOTCONNECTED { get { return _resources.GetString("IDS_NOTCONNECTED"); } }
        public static string IDS_RESTORE { get { return _resources.GetString("IDS_RESTORE"); } }
        public static string IDS_XML_FILE_EXTENSION { get { return _resources.GetString("IDS_XML_FILE_EXTENSION"); } }
        public static string IDS_XML_FILE_MASK { get { return _resources.GetString("IDS_XML_FILE_MASK"); } }
    }
}
