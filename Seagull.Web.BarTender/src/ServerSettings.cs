using System;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using Microsoft.Win32;
using Seagull.Forms;

namespace Seagull.Web.BarTender
{
	/// <summary>
	/// Settings held in App_Data/Config.xml. The getters reload the file whenever its write time is
	/// later than the last successful read.
	/// </summary>
	public static class ServerSettings
	{
		private static string _configPath = string.Empty;
		private static object _saveLock = new object();
		/// <summary>
		/// Only advanced after a parse that found the root element. A file that fails to parse is
		/// retried on every getter call.
		/// </summary>
		private static DateTime _lastReadTime = DateTime.Now;

		private static string _versionString = string.Empty;
		private static bool _demoMode = false;
		private static bool _enableDetailedExceptionLogging = false;
		private static bool _integrationServicePassthroughEnabled = false;
		private static string _integrationServiceHostName = string.Empty;
		private static int _integrationServicePortNumber = 0;
		
				
		/// <summary>
		/// Gets the demo mode setting in the server settings.
		/// </summary>
		/// <value>
		///   <c>true</c> if [demo mode]; otherwise, <c>false</c>.
		/// </value>
		public static bool DemoMode
		{
			get
			{
				if (IsUpdateRequired())
				{
					InitializeValues();
				}
				
				return _demoMode;
			}
		}


		/// <summary>
		/// Gets or sets the version string of the legacy web apps.
		/// </summary>
		/// <value>
		/// The version string.
		/// </value>
		public static string VersionString
		{
			// Unlike the other getters, this does not check the file for changes.
			get
			{
				return _versionString;
			}

			set
			{
				// Setting the value rewrites the whole file from the current fields.
				lock (_saveLock)
				{
					_versionString = value;
					Save();
				}
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether [integration service passthrough enabled].
		/// </summary>
		/// <value>
		///   <c>true</c> if [integration service passthrough enabled]; otherwise, <c>false</c>.
		/// </value>

		public static bool IntegrationServicePassthroughEnabled
		{
			get
			{
				if (IsUpdateRequired())
				{
					InitializeValues();
				}
				return _integrationServicePassthroughEnabled;
			}

		}

		/// <summary>
		/// Gets the integration service hostname.
		/// </summary>
		/// <value>
		/// The integration service hostname.
		/// </value>
		public static string IntegrationServiceHostName
		{
			get
			{
				if (IsUpdateRequired())
				{
					InitializeValues();
				}
				return _integrationServiceHostName;
			}

		}

		/// <summary>
		/// Gets the integration service port number.
		/// </summary>
		/// <value>
		/// The integration service port number.
		/// </value>
		public static int IntegrationServicePortNumber
		{
			get
			{
				if (IsUpdateRequired())
				{
					InitializeValues();
				}

				return _integrationServicePortNumber;
			}

		}

		/// <summary>
		/// Gets a value indicating whether [enable detailed exception logging].
		/// </summary>
		/// <value>
		///   <c>true</c> if [enable detailed exception logging]; otherwise, <c>false</c>.
		/// </value>
		public static bool EnableDetailedExceptionLogging
		{
			get
			{
				if (IsUpdateRequired())
				{
					InitializeValues();
				}

				return _enableDetailedExceptionLogging;
			}
		}
		
		/// <summary>
		/// Initializes the <see cref="ServerSettings"/> class.
		/// </summary>
		static ServerSettings()
		{
			// Before init anything we need to find the path to the configuration files.
			if (string.IsNullOrEmpty(_configPath))
			{
				var basePath = string.Empty;

				// The HttpContext is null when this is the Integration Service and thus we get 
				// the basepath of the APP differently
				if (HttpContext.Current != null)
				{
					// MapPath is the same in both branches. The fallback covers hosts with no
					// current request, such as the Integration Service.
					basePath = HttpContext.Current.Server.MapPath("~/App_Data/");
				}
				else
				{
					basePath = HostingEnvironment.MapPath("~/App_Data/");
				}

				// A failure to create the folder is only logged; the later file writes then fail
				// and are logged too.
				if (!Directory.Exists(basePath))
				{
					// Seeing issues where the App_Data folder isnt present on some machines in the release build.
					try
					{
						Directory.CreateDirectory(basePath);
					}
					catch (Exception ex)
					{
						Log.Exception(ex, "Failed to create base path for server settings.");
					}
				}

				_configPath = Path.Combine(basePath, "Config.xml");
				
				// Verify the default file structure exists. If we dont then we create the settings file with
				// default settings.
				if (File.Exists(_configPath) == false)
				{
					// Creates a default file only if it is missing, so existing settings are never
					// overwritten.
					CreateDefaultServerSettings();
				}
			}

			InitializeValues();

			// Only an empty version is filled from the registry, and it is then persisted through
			// the setter.
			if (string.IsNullOrEmpty(VersionString))
			{
				string versionString = string.Empty;
				try
				{
					versionString = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Seagull Scientific\BarTender\Licensing", "Version", string.Empty);
				}
				catch(Exception ex)
				{
					Log.Exception(ex, "Failed to get version information from registry.");
				}

				if (string.IsNullOrEmpty(versionString) == false)
				{
					// Let save this to file for the next time it is requested.
					VersionString = versionString;
				}
				else
				{
					Log.Error("Failed to get version information from registry");
				}
			}
		}

		/// <summary>
		/// Creates the default server settings file in the app config path if none currently exists.
		/// </summary>
		private static void CreateDefaultServerSettings()
		{
			if(File.Exists(_configPath))
			{
				return;
			}

			Log.Info("Server settings config file does not exist. Regenerating now.");

			// Assemble our default XML document.
			var doc = new XDocument(new XElement("WebAppsServerSettings",
			                                   new XElement("VersionString", null),
			                                   new XElement("DemoMode", false),
			                                   new XElement("IntegrationServicePassthrough",
			                                                new XAttribute("Enabled", true),
			                                                new XAttribute("Hostname", "localhost"),
			                                                new XAttribute("PortNumber", "80")),
											   new XElement("EnableDetailedExceptionLogging", false)));

			try
			{
				doc.Save(_configPath);
				Log.Info("Done regenerating and saving default server settings config file.");
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to generate and save default server settings config file.");
			}
		}

		/// <summary>
		/// Saves this instance.
		/// </summary>
		/// <returns></returns>
		public static bool Save()
		{
			try
			{
				var integrationServiceNode =
					new XElement("IntegrationServicePassthrough",
					  new XAttribute("Enabled", _integrationServicePassthroughEnabled),
					  new XAttribute("Hostname", _integrationServiceHostName),
					  new XAttribute("PortNumber", _integrationServicePortNumber));

				var doc = new XDocument(new XElement("WebAppsServerSettings",
				                                     new XElement("VersionString", _versionString),
				                                     new XElement("DemoMode", _demoMode),
				                                     new XElement("EnableDetailedExceptionLogging", _enableDetailedExceptionLogging),
				                                     integrationServiceNode));

				doc.Save(_configPath);

				// Update timestamp so we know to reparse.
				File.SetLastWriteTime(_configPath, DateTime.Now);

				return true;
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to save server settings");
			}

			return false;
		}
		
		/// <summary>
		/// Initializes the values.
		/// </summary>
		private static void InitializeValues()
		{
			// Missing path or missing file leaves the current field values unchanged.
			if (string.IsNullOrEmpty(_configPath))
			{
				return;
			}

			if (File.Exists(_configPath) == false)
			{
				return;
			}

			try
			{
				var doc = XDocument.Load(_configPath);

				var settingsElement = doc.Element("WebAppsServerSettings");
				if (settingsElement != null)
				{
					var versionElement = settingsElement.Element("VersionString");
					if (versionElement != null)
					{
						_versionString = versionElement.Value;
					}

					var demoModeElement = settingsElement.Element("DemoMode");

					if (demoModeElement != null)
					{
						bool demoMode = false;
						// Values that are not valid booleans keep the previous setting.
						if (bool.TryParse(demoModeElement.Value, out demoMode))
						{
							_demoMode = demoMode;
						}
					}

					var enableDetailedExceptionLoggingElement = settingsElement.Element("EnableDetailedExceptionLogging");
					if (enableDetailedExceptionLoggingElement != null)
					{
						bool enableDetailedExceptionLogging = false;
						if (bool.TryParse(enableDetailedExceptionLoggingElement.Value, out enableDetailedExceptionLogging))
						{
							_enableDetailedExceptionLogging = enableDetailedExceptionLogging;
						}
					}

					var integrationServicePassthroughElement = settingsElement.Element("IntegrationServicePassthrough");
					if (integrationServicePassthroughElement != null)
					{
						// When the element exists but an attribute is missing, the attribute's
						// fallback (false, empty string, or 0) replaces any earlier value.
						_integrationServicePassthroughEnabled =
							integrationServicePassthroughElement.AttributeAsBool("Enabled", false);

						_integrationServiceHostName =
							integrationServicePassthroughElement.AttributeAsString("Hostname", string.Empty);

						_integrationServicePortNumber =
							integrationServicePassthroughElement.AttributeAsInt("PortNumber", 0);
					}

					_lastReadTime = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to parse server settings");
			}
		}
		
		/// <summary>
		/// Returns false if the write time cannot be read, so callers keep using the values already
		/// in memory.
		/// </summary>
		private static bool IsUpdateRequired()
		{
			try
			{
				var lastModified = File.GetLastWriteTime(_configPath);
				return (lastModified > _lastReadTime);
			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Failed to get last write time for file {0}", _configPath);
				return false;
			}
		}
	}
}
