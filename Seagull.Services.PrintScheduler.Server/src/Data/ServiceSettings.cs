using System;
using System.Configuration;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Configuration;
using Seagull.Framework.Serialization;
using System.Data.Entity;

namespace Seagull.Services.PrintScheduler.Server.Data
{
	/// <summary>
	/// This class represents the settings that the print scheduler service needs to start up.
	/// </summary>
	[Serializable]
	[XmlRoot("PrintSchedulerServiceSettings")]
	public class ServiceSettings
	{
		#region Private Variables

		private ConfigServiceSettings _configSettings;

		#endregion

		#region Constructor

        /// <summary>
        /// Default Constructor
        /// </summary>
		public ServiceSettings()
		{
			// The section is read from the app configuration file; if it is absent, GetSection
			// returns null and the built-in defaults below are used.
			_configSettings = (ConfigServiceSettings)ConfigurationManager.GetSection("PrintSchedulerServiceSettings");

			if (_configSettings != null)
			{
				// Each settings object is built from its matching configuration element, so values
				// in the file override the class defaults.
				this.Cache = new PrintSchedulerServiceCacheSettings(_configSettings.Cache);
				this.Recovery = new PrintSchedulerServiceRecoverySettings(_configSettings.Recovery);
				this.PrintEngine = new PrintSchedulerServicePrintEngineSettings(_configSettings.PrintEngine);
			}
			else
			{
				this.Cache = new PrintSchedulerServiceCacheSettings();
				this.Recovery = new PrintSchedulerServiceRecoverySettings();
				this.PrintEngine = new PrintSchedulerServicePrintEngineSettings();
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Cache Settings
		/// </summary>
		[XmlElement]
		public PrintSchedulerServiceCacheSettings Cache { get; set; }

		/// <summary>
		/// Recovery Service Settings
		/// </summary>
		[XmlElement]
		public PrintSchedulerServiceRecoverySettings Recovery { get; set; }

		/// <summary>
		/// Print Engine Settings
		/// </summary>
		[XmlElement]
		public PrintSchedulerServicePrintEngineSettings PrintEngine { get; set; }

		/// <summary>
		/// Returns the Configuration File Settings
		/// </summary>
		public ConfigServiceSettings ConfigurationSettings
		{
			get
			{
				// This is null when the configuration file has no PrintSchedulerServiceSettings
				// section.
				return _configSettings;
			}
		}

		/// <summary>
		/// Retrieves a Value from the database
		/// </summary>
		public static object GetDbValue(Expression<Func<ServiceSettingsEntity, object>> property, object defaultValue)
		{
			using (var context = new PrintSchedulerDbContext())
			{
				// The database is created on first use, so reading a setting on a fresh install
				// returns the default instead of failing on a missing database.
				context.Database.CreateIfNotExists();

				// Only the row with ServiceSettingsID 1 is ever read, so the table is treated as
				// holding a single settings record; any other rows are ignored.
				var settings = context.Settings.Where(table => table.ServiceSettingsID == 1).FirstOrDefault();

				if (settings == null)
				{
					// With no settings row yet, the caller's default is returned unchanged; no row
					// is created by a read.
					return defaultValue;
				}
				else
				{
					// The entity is already tracked after the query, so attaching it changes
					// nothing here; the entry below reads the value that was loaded from the
					// database.
					context.Settings.Attach(settings);

					var entity = context.Entry(settings);

					return entity.Property(property).CurrentValue;
				}
			}
		}

		/// <summary>
		/// Sets the value of the setting to the database
		/// </summary>
		public static void SetDbValue(Expression<Func<ServiceSettingsEntity, object>> property, object value)
		{
			using (var context = new PrintSchedulerDbContext())
			{
				context.Database.CreateIfNotExists();

				var settings = context.Settings.Where(table => table.ServiceSettingsID == 1).FirstOrDefault();

				if (settings == null)
				{
					// A new row takes its key and other columns from the entity defaults, and only
					// the one selected property is set before it is added.
					settings = new ServiceSettingsEntity();

					var entity = context.Entry(settings);

					entity.Property(property).CurrentValue = value;

					context.Settings.Add(settings);
				}
				else
				{
					context.Settings.Attach(settings);

					var entity = context.Entry(settings);

					entity.Property(property).CurrentValue = value;
					// Marking the property modified makes SaveChanges write this column even if
					// the new value equals the loaded one; only this column is updated.
					entity.Property(property).IsModified = true;
				}

				// One SaveChanges call per setting, so changing several settings needs several
				// calls, each with its own context and round trip.
				context.SaveChanges();
			}
		}

		/// <summary>
		/// Returns this instance as XML.
		/// </summary>
		/// <returns>The XML representation of this instance.</returns>
		public string ToXml()
		{
			return Serializer.ToString(this);
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Creates a new ServiceSettings instance from XML.
		/// </summary>
		/// <param name="xml">The XML representing a ServiceSettings</param>
		/// <returns>The ServiceSettings instance corresponding to the XML.</returns>
		public static ServiceSettings FromXML(string xml)
		{
			// Null and empty input are rejected here rather than being passed to the deserializer.
			if (string.IsNullOrEmpty(xml))
				throw new ArgumentException("The xml string must not be empty or null.");

			// Deserializing runs the default constructor first, so configuration-file values apply
			// to any element missing from the XML.
			return Serializer.FromString<ServiceSettings>(xml);
		}

		#endregion
	}

    /// <summary>
    /// Defines a Configuration Element type to add custom Cache Service settings to App.Config/Web.Config files.
    /// </summary>
    public class ConfigServiceCacheSettings : ConfigurationElement
    {
        #region Constants

        private const string OpenDocumentLimitString = "OpenDocumentLimit";
        private const string OpenDocumentIdleTimeString = "OpenDocumentIdleTime";
        private const string OpenDocumentRefreshTimeString = "OpenDocumentRefreshTime";

        #endregion

        #region Public Properties

        /// <summary>
        /// Defines the maximum number of open documents in cache at once. Use 0 to allow unlimited cached documents.
        /// </summary>
        [IntegerValidator(MinValue = 0)]
        [ConfigurationProperty(OpenDocumentLimitString, DefaultValue = "0", IsRequired = false)]
        public int OpenDocumentLimit
        {
            get
            {
                // The value comes back already validated as 0 or more, so 0 (unlimited) is the
                // smallest value a caller sees.
                return (int)this[OpenDocumentLimitString];
            }

            set
            {
                this[OpenDocumentLimitString] = value;
            }
        }


        /// <summary>
        /// Defines the maximum amount of time (in seconds) a document can remain in the cache, unused, before it is unceremoniously 
        /// removed from the cache. A value of 0 allow cached documents to remain in cache indefinitely.
        /// </summary>
        [IntegerValidator(MinValue = 0)]
        [ConfigurationProperty(OpenDocumentIdleTimeString, DefaultValue = "0", IsRequired = false)]
        public int OpenDocumentIdleTime
        {
            get
            {
                return (int)this[OpenDocumentIdleTimeString];
            }

            set
            {
                this[OpenDocumentIdleTimeString] = value;
            }
        }

        /// <summary>
        /// Define the amount of time (in seconds) a document should exist in the cache before it is resent to the Print Engine.
        /// Use -1 to allow the document to remain in the cache without a refresh cycle, or 0 to not cache the document at all
        /// which will result in documents getting resent to the Print Engine every time.
        /// </summary>
        [IntegerValidator(MinValue = -1)]
        [ConfigurationProperty(OpenDocumentRefreshTimeString, DefaultValue = "-1", IsRequired = false)]
        public int OpenDocumentRefreshTime
        {
            get
            {
                // The value is -1 or greater: -1 means no refresh cycle and 0 means the document
                // is never cached.
                return (int)this[OpenDocumentRefreshTimeString];
            }

            set
            {
                this[OpenDocumentRefreshTimeString] = value;
            }
        }

        #endregion
    }
};
