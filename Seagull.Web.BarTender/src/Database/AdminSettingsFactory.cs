using System;
using System.Linq;
using System.Xml.Linq;

namespace Seagull.Web.BarTender.Database
{
	/// <summary>
	/// A class to handle serialization / deserialization of the Admin Settings to an from the database.
	/// Values read will be cached in a static space so more than one admin settings item can be fetched and used in memory by the
	/// applications without additional reads.  A call to Save will reset the static space so that the latest settings are read again.
	/// </summary>
	public class AdminSettingsFactory
	{
		/// <summary>
		/// Cached across all instances and threads; it only changes inside the lock in
		/// GetAdminSettingsFromDatabase.
		/// </summary>
		private static AdminSettings _adminSettings;
		/// <summary>
		/// Only set once a non-empty settings XML has been parsed, so missing or empty settings are
		/// read from the database again on every construction.
		/// </summary>
		private static volatile bool _hasRead = false;

        private static object _databaseLock = new object();

		public AdminSettings CurrentSettings
		{
			get;
			private set;
		}

		public AdminSettingsFactory()
		{
            // Reuse the cached settings until Save clears the flag.
            if (_hasRead)
            {
                // This will get the static that we are to cache.
                CurrentSettings = _adminSettings;
                return;
            }

			CurrentSettings = GetAdminSettingsFromDatabase();
		}


		/// <summary>
		/// True only when settings exist and their type is not NoAuthentication. Each call builds a
		/// factory, so it may query the database.
		/// </summary>
		public static bool IsAuthenticationCurrentlyEnabled
		{
			get
			{
				var adminSettingsFactory = new AdminSettingsFactory();
				var currentAdminSettings = adminSettingsFactory.CurrentSettings;
				if (currentAdminSettings != null)
				{
					return (currentAdminSettings.AuthenticationType != AuthenticationType.NoAuthentication);
				}

				return false;
			}
		}

		/// <summary>
		/// Never returns null. A missing row, empty XML or any failure gives a default
		/// AdminSettings instead.
		/// </summary>
		private AdminSettings GetAdminSettingsFromDatabase()
		{
            // Shared with Save, so a read never overlaps a write.
            lock (_databaseLock)
            {
                var adminSettings = (AdminSettings)null;
                Log.Trace("Initializing settings");

                try
                {
                    using (var dbContext = new BarTenderSystemDatabaseContext())
                    {
                        adminSettings = dbContext.PrintPortalSettings.FirstOrDefault();

                        // A row with empty XML is returned as read, without parsing, and is not
                        // cached.
                        if (adminSettings != null && ((string.IsNullOrEmpty(adminSettings.SettingsXML)) == false))
                        {
                            var parsedXml = XElement.Parse(adminSettings.SettingsXML);
                            adminSettings = new AdminSettings(parsedXml);
                            _adminSettings = adminSettings;
                            _hasRead = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "Error getting initial settings values from the database.");
                }

                // Errors are logged rather than thrown, so callers always get an object.
                if (adminSettings == null)
                {
                    adminSettings = new AdminSettings();
                }

                return adminSettings;
            }
		}

		/// <summary>
		/// Returns false on any failure and leaves the cache alone. On success the next new factory
		/// reads the stored values again.
		/// </summary>
		public bool Save(AdminSettings newAdminSettings)
		{
			lock (_databaseLock)
			{
				try
				{
					using (var dbContext = new BarTenderSystemDatabaseContext())
					{
						// The table is treated as a single row. Only the first record is ever
						// updated.
						var settingsInDateBase = dbContext.PrintPortalSettings.FirstOrDefault();

						if (settingsInDateBase != null)
						{
							// We will try to find the existing record in the database and update the values in that to persist.
							settingsInDateBase.SettingsXML = newAdminSettings.ExportToXML();
						}
						else
						{
							// We have not yet saved the main collection so we need to create it.
							CurrentSettings.SettingsXML = newAdminSettings.ExportToXML();

							// Adds this factory's own CurrentSettings entity as the new row,
							// carrying the new XML.
							dbContext.PrintPortalSettings.Add(CurrentSettings);
						}

						dbContext.SaveChanges();

						// Clearing the flag makes the next factory reload from the database
						// instead of using the stale cache.
						_hasRead = false;

						return true;
					}
				}
				catch (Exception ex)
				{
					Log.Exception(ex, "Error saving general settings to database.");
				}

				return false;
			}
		}
    }
}
