/*
 * Models printers and the printer-selection data shown on the print portal. PrinterInfo describes
 * one printer; server printers have their port, location, driver and default flag filled from the
 * WMI Win32_Printer class. PrinterManagerData combines the admin settings, the current user's
 * settings and printer lists into the set of printers allowed by the enabled print sources and the
 * model blacklist. PrinterPortInfo is a named port whose Value holds a JSON form of it for the
 * client. PrinterInfo.UpdateValueAndClientName must run after a printer's fields are final,
 * because it snapshots them into Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Properties;
using System.Management;
using System.Web.Script.Serialization;
using Newtonsoft.Json;

namespace Seagull.Web.BarTender.PrintPortal
{
	public class PrinterInfo : ICloneable
	{
		public string DisplayName { get; set; }
		public string Source { get; set; }
		public bool UserDefined { get; set; }

		/// <summary>
		/// Client type: Java, NetFramework, Zatar
		/// </summary>
		public string ClientPrintType { get; set; }

		/// <summary>
		/// Printer Name
		/// </summary>
		public string PrinterName { get; set; }

		/// <summary>
		/// Server Printer Name
		/// </summary>
		public string ServerPrinterName { get; set; }

		/// <summary>
		/// Server Printer Driver Name
		/// </summary>
		public string ServerPrinterModelName { get; set; }

		/// <summary>
		/// Printer Model
		/// </summary>
		public string ModelName { get; set; }

		/// <summary>
		/// Set to <c>true</c>, if this printer was selected as default.
		///</summary>
		public bool IsDefault { get; set; }

		/// <summary>
		/// Printer's location  
		///</summary>
		public string Location { get; set; }

		/// <summary>
		/// 'Auto', if it were detected automatically, otherwise port's type name
		///</summary>
		public string PortType { get; set; }

		/// <summary>
		/// Port's value, for example, COM1 or LPT1
		/// </summary>
		public string PortValue { get; set; }

		[ScriptIgnore]
		public string NameForClientList { get; set; }
		[ScriptIgnore]
		public string Value { get; set; }

		public PrinterInfo()
		{
		}

		/// <summary>
		/// Serializes the current field values into Value and builds the list label. Both outputs
		/// are ScriptIgnore, so neither is written into the JSON. Example: PrinterName "Zebra" and
		/// ModelName "ZDesigner" give "Zebra (&lt;Resources.Model text&gt;: ZDesigner)". An empty
		/// or null ModelName gives just "Zebra".
		/// </summary>
		public void UpdateValueAndClientName()
		{
			Value = new JavaScriptSerializer().Serialize(this);
			NameForClientList = string.IsNullOrEmpty(ModelName)
				? PrinterName
				: string.Format("{0} ({1}: {2})", PrinterName, Resources.Model, ModelName);
		}

		/// <summary>
		/// Defaults are set first, so a failed WMI lookup still leaves a usable printer with empty
		/// strings and PortType "auto". Any PrinterSource not listed in the switch leaves Source
		/// null.
		/// </summary>
		public PrinterInfo(string printerName, PrinterSource printSource)
		{
			DisplayName = printerName;
			PrinterName = printerName;
			ClientPrintType = string.Empty;
			ModelName = string.Empty;
			Location = string.Empty;
			IsDefault = false;
			PortType = "auto";
			PortValue = string.Empty;
			UserDefined = false;

			switch (printSource)
			{
				case PrinterSource.Server:
					// The WMI lookup must come before the copy on the next lines, so
					// ServerPrinterModelName receives the driver name that was just read, not the
					// empty default.
					GetPrinterInformationFromWMI(printerName);
					ServerPrinterName = printerName;
					ServerPrinterModelName = ModelName;
					Source = "server";
					break;
				case PrinterSource.Client:
					Source = "client";
					break;
				case PrinterSource.PDF:
					Source = "pdf";
					break;
				case PrinterSource.Zatar:
					Source = "zatar";
					break;
			}

			// Runs last so the serialized Value includes Source and every field filled from WMI.
			UpdateValueAndClientName();
		}

		/// <summary>
		/// Get information about the printer from Windows Management Instrumentation.
		///</summary>
		private void GetPrinterInformationFromWMI(string printerName)
		{
			// The name is passed through Utility.EscapeSQLString before being placed inside the
			// quoted WQL literal of the WHERE clause.
			string searchQuery = string.Format("SELECT Name,PortName,Location,DriverName,Default FROM Win32_Printer WHERE Name='{0}'", Utility.EscapeSQLString(printerName));

			// Any exception, including one from the WMI query or from a missing HttpContext during
			// encoding, is logged. The fields keep whatever values were set before the failure.
			try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(searchQuery);
				ManagementObjectCollection searcherCollection = searcher.Get();
				foreach (ManagementObject printer in searcherCollection)
				{
					if (printer.Properties["PortName"] != null && printer.Properties["PortName"].Value != null)
					{
						// Port, location and driver are HTML-encoded through the current request's
						// server utility before they are stored. This needs a live HttpContext.
						PortValue = System.Web.HttpContext.Current.Server.HtmlEncode(printer.Properties["PortName"].Value.ToString());
					}
					else
					{
						PortValue = string.Empty;
					}
					if (printer.Properties["Location"] != null && printer.Properties["Location"].Value != null)
					{
						Location = System.Web.HttpContext.Current.Server.HtmlEncode(printer.Properties["Location"].Value.ToString());
					}
					else
					{
						Location = string.Empty;
					}

					if (printer.Properties["DriverName"] != null && printer.Properties["DriverName"].Value != null)
					{
						ModelName = System.Web.HttpContext.Current.Server.HtmlEncode(printer.Properties["DriverName"].Value.ToString());
					}
					else
					{
						ModelName = string.Empty;
					}

					// Both branches break, so only the first matching WMI object is used even if
					// the query returns several.
					if (printer.Properties["Default"] != null && printer.Properties["Default"].Value != null)
					{
						IsDefault = (bool)printer.Properties["Default"].Value;
						break;
					}
					else
					{
						IsDefault = false;
						break;
					}
				}

			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Error retrieving printer information. PrinterName={0}", PrinterName);
			}
		}

		/// <summary>
		/// Builds every printer straight from one WMI query, rather than going through the Server
		/// constructor, which would run a separate query per printer. Unlike the constructor path,
		/// the values are stored as WMI returns them, without HTML encoding. A printer with no Name
		/// gets an empty-string name rather than being skipped.
		/// </summary>
		public static List<PrinterInfo> GetAllServerPrinters()
		{
			List<PrinterInfo> printersList = new List<PrinterInfo>();
			string searchQuery = "SELECT Name,PortName,Location,DriverName,Default FROM Win32_Printer";
			
			try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(searchQuery);
				ManagementObjectCollection searcherCollection = searcher.Get();
				foreach (ManagementObject printer in searcherCollection)
				{
					string printerName;
					if (printer.Properties["Name"] != null && printer.Properties["Name"].Value != null)
					{
						printerName = printer.Properties["Name"].Value.ToString();
					}
					else
					{
						printerName = string.Empty;
					}

					string portValue;
					if (printer.Properties["PortName"] != null && printer.Properties["PortName"].Value != null)
					{
						portValue = printer.Properties["PortName"].Value.ToString();
					}
					else
					{
						portValue = string.Empty;
					}

					string location;
					if (printer.Properties["Location"] != null && printer.Properties["Location"].Value != null)
					{
						location = printer.Properties["Location"].Value.ToString();
					}
					else
					{
						location = string.Empty;
					}

					string driverName;
					if (printer.Properties["DriverName"] != null && printer.Properties["DriverName"].Value != null)
					{
						driverName = printer.Properties["DriverName"].Value.ToString();
					}
					else
					{
						driverName = string.Empty;
					}

					bool isDefault;
					if (printer.Properties["Default"] != null && printer.Properties["Default"].Value != null)
					{
						isDefault = (bool)printer.Properties["Default"].Value;
					}
					else
					{
						isDefault = false;
					}
					var pi = new PrinterInfo();
					pi.DisplayName = printerName;
					pi.PrinterName = printerName;
					pi.ServerPrinterName = printerName;
					pi.ClientPrintType = string.Empty;
					pi.ModelName = driverName;
					pi.ServerPrinterModelName = driverName;
					pi.Location = location;
					pi.IsDefault = isDefault;
					pi.PortType = "auto";
					pi.PortValue = portValue;
					pi.UserDefined = false;
					pi.Source = "server";
					// Called after all fields are assigned, so Value and NameForClientList reflect
					// the complete printer.
					pi.UpdateValueAndClientName();


					printersList.Add(pi);
				}
			}
			catch (NotImplementedException)
			{
				// No WMI here (Mono): the printers the spooler lists, with their WMI properties missing.
				foreach (string printerName in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
				{
					// Each constructor call issues its own WMI query and logs its own failure, so
					// one printer failing does not stop the rest from being added.
					printersList.Add(new PrinterInfo(printerName, PrinterSource.Server));
				}
			}
			catch (Exception ex)
			{
				// Any other failure is logged, and the caller receives the printers added before
				// it, possibly none.
				Log.Exception(ex, "Error retrieving all server printer information.");
			}

			return printersList;
		}

		/// <summary>
		/// Returns the name of the first printer whose Default property is true. If none is marked
		/// default, or the query fails, it logs and returns an empty string. A default printer with
		/// no Name property also yields an empty string.
		/// </summary>
		public static string GetDefaultPrinterName()
		{
			string searchQuery = string.Format("SELECT Name,Default FROM Win32_Printer");
			try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(searchQuery);
				ManagementObjectCollection searcherCollection = searcher.Get();
				foreach (ManagementObject printer in searcherCollection)
				{
					bool isDefault = false;

					if (printer.Properties["Default"] != null && printer.Properties["Default"].Value != null)
					{
						isDefault = (bool) printer.Properties["Default"].Value;
					}
					
					string printerName = string.Empty;

					if (printer.Properties["Name"] != null && printer.Properties["Name"].Value != null)
					{
						printerName = printer.Properties["Name"].Value.ToString();
					}

					if (isDefault)
					{
						return printerName;
					}

				}

			}
			catch (Exception ex)
			{
				Log.Exception(ex, "Error retrieving default printer name.");
			}

			Log.Info("Unable to find default printer name");
			return string.Empty;
		}

		#region ICloneable Members

		/// <summary>
		/// The copy is shallow, but every member is a string or a bool, so the copy and the
		/// original do not share anything mutable. Value and NameForClientList are copied as they
		/// are, not recomputed.
		/// </summary>
		public object Clone()
		{
			return this.MemberwiseClone();
		}

		#endregion
	}

	/// <summary>
	/// Gathers everything the printer-manager page needs. Both constructors set AdminSettings
	/// first, because Initialize and LoadPrintersList read it, and they call LoadPrintersList last.
	/// Server printers and ports are only filled by a separate call to
	/// InitalizeServerPrintersAndPortsList.
	/// </summary>
	public class PrinterManagerData
	{
		/// <summary>
		/// The explicit numbers fix the values that this enum converts to as an integer.
		/// </summary>
		public enum NewPrinterWizardPrintSources
		{
			ClientPrinter = 0,
			ServerPrinter = 1,
			ZatarPrinter = 2,
			None = 3
		}

		#region Public Properties
		public List<PrinterInfo> PrintersList { get; private set; }
		public ClientPrintModuleType ClientPrintType { get; private set; }
		public AdminSettings AdminSettings { get; private set; }
		public UserSetting UserSettings { get; private set; }
		public bool AdminOnlyMode { get; private set; }
		public bool IsAdmin { get; private set; }
		public bool AuthenticationEnabled { get; private set; }
		public string PrinterModelsBlackListJSON { get; private set; }
		public string ClientPrintCompatibleModelsJSON { get; private set; }
		public Guid CurrentUserID { get; private set; }
		public string UserDefinedPrinterConfigurationNamesJSON { get; private set; }
		public NewPrinterWizardPrintSources NewPrinterWizardDefaultPrintScource { get; private set; }
		public PrinterInfo DefaultServerPrinter { get; private set; }
		public List<PrinterInfo> ServerPrintersList { get; private set; }
		public string ServerPrintersListJson { get; private set; }
		public List<PrinterPortInfo> DefaultPortsList { get; private set; }
		#endregion

		public PrinterManagerData(ClientPrintModuleType clientPrintModuleType, bool adminOnlyMode)
		{
			ClientPrintType = clientPrintModuleType;
			PrintersList = new List<PrinterInfo>();
			DefaultPortsList = new List<PrinterPortInfo>();
			AdminOnlyMode = adminOnlyMode;
			AdminSettingsFactory asFactory = new AdminSettingsFactory();
			AdminSettings = asFactory.CurrentSettings;
			// Any authentication type other than NoAuthentication counts as enabled. While it is
			// disabled, CurrentUserID is always Guid.Empty in both constructors.
			AuthenticationEnabled = (AdminSettings.AuthenticationType != AuthenticationType.NoAuthentication);

			Initialize();

			UserProvider uProvider = new UserProvider();
			User currentUser = uProvider.CurrentUser;
			// In normal mode, a missing user becomes a non-admin with fresh default settings, so
			// LoadPrintersList always has a UserSettings to read.
			if (!adminOnlyMode)
			{
				if (currentUser != null)
				{
					IsAdmin = currentUser.IsAdmin();
					UserSettings = currentUser.Settings;
					CurrentUserID = AuthenticationEnabled ? currentUser.UserId : Guid.Empty;
				}
				else
				{
					IsAdmin = false;
					UserSettings = new UserSetting();
					CurrentUserID = Guid.Empty;
				}
			}
			else
			{
				// UserSettings stays null in admin-only mode. LoadPrintersList checks
				// AdminOnlyMode before touching UserSettings, so that null is never dereferenced
				// there.
				UserSettings = null;
				IsAdmin = true; // == true when (adminOnlyMode == true)
				CurrentUserID = (currentUser != null && AuthenticationEnabled) ? currentUser.UserId : Guid.Empty;
			}

			LoadPrintersList();
		}

		/// <summary>
		/// AdminOnlyMode is always false here. userSettings must therefore be non-null whenever the
		/// admin settings allow user-defined printer configurations, since LoadPrintersList will
		/// then iterate its printer list.
		/// </summary>
		public PrinterManagerData(AdminSettings adminSettings, UserSetting userSettings, Guid currentUserID, ClientPrintModuleType clientPrintModuleType, bool isAdmin)
		{
			AdminSettings = adminSettings;
			UserSettings = userSettings;
			AdminOnlyMode = false;
			ClientPrintType = clientPrintModuleType;
			IsAdmin = isAdmin;
			PrintersList = new List<PrinterInfo>();
			DefaultPortsList = new List<PrinterPortInfo>();
			AuthenticationEnabled = (AdminSettings.AuthenticationType != AuthenticationType.NoAuthentication);
			CurrentUserID = AuthenticationEnabled ? currentUserID : Guid.Empty;
			Initialize();
			LoadPrintersList();
		}

		/// <summary>
		/// Precomputes JSON forms of the blacklist, the compatible models and the configuration
		/// names. It picks the wizard's default source by priority: client first, then server, then
		/// Zatar, and None when no source is allowed.
		/// </summary>
		private void Initialize()
		{
			PrinterModelsBlackListJSON = new JavaScriptSerializer().Serialize(AdminSettings.PrinterModelsBlackList);
			ClientPrintCompatibleModelsJSON = JsonConvert.SerializeObject(AdminSettings.CompatibleModelsList);
			UserDefinedPrinterConfigurationNamesJSON = JsonConvert.SerializeObject(AdminSettings.UserPrinterConfigurationNames);
			if (AdminSettings.AllowClientPrinting)
			{
				NewPrinterWizardDefaultPrintScource = NewPrinterWizardPrintSources.ClientPrinter;
			}
			else if (AdminSettings.AllowServerPrinting)
			{
				NewPrinterWizardDefaultPrintScource = NewPrinterWizardPrintSources.ServerPrinter;
			}
			else if (AdminSettings.AllowZatarPrinting)
			{
				NewPrinterWizardDefaultPrintScource = NewPrinterWizardPrintSources.ZatarPrinter;
			}
			else
			{
				NewPrinterWizardDefaultPrintScource = NewPrinterWizardPrintSources.None;
			}
		}

		/// <summary>
		/// Appends to DefaultPortsList without clearing it, so each call adds the ports again. The
		/// default server printer is only re-serialized when one is found.
		/// </summary>
		public void InitalizeServerPrintersAndPortsList()
		{
			DefaultServerPrinter = Utility.FindDefaultPrinter();
			if (DefaultServerPrinter != null)
			{
				DefaultServerPrinter.UpdateValueAndClientName();
			}
			ServerPrintersList = Utility.GetServerPrintersList(true);
			ServerPrintersListJson = new JavaScriptSerializer().Serialize(ServerPrintersList);
			if (ClientPrintType == ClientPrintModuleType.JavaApplet)
			{
				if (System.Web.HttpContext.Current != null)
				{
					// Classifies the browser by user agent. Text containing "macintosh" counts as
					// macOS. Text with neither "macintosh" nor "windows" counts as Unix, so
					// "Mozilla/5.0 (X11; Linux x86_64)" gets the /dev ports. macOS gets no local
					// ports, only the TCP/IP entry added below.
					string userAgent = System.Web.HttpContext.Current.Request.UserAgent.ToLowerInvariant();

					bool isMacOS = userAgent.Contains("macintosh");
					bool isUnix = !userAgent.Contains("windows") && !isMacOS;
					bool isWindows = !isUnix && !isMacOS;

					if (isUnix)
					{
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys0", "com", "/dev/ttys0"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys1", "com", "/dev/ttys1"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys2", "com", "/dev/ttys2"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys3", "com", "/dev/ttys3"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys4", "com", "/dev/ttys4"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys5", "com", "/dev/ttys5"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys6", "com", "/dev/ttys6"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/ttys7", "com", "/dev/ttys7"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/lp0", "lpt", "/dev/lp0"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/lp1", "lpt", "/dev/lp1"));
						DefaultPortsList.Add(new PrinterPortInfo("/dev/lp2", "lpt", "/dev/lp2"));
					}
					else if (isWindows)
					{
						DefaultPortsList.Add(new PrinterPortInfo("COM1", "com", "COM1:"));
						DefaultPortsList.Add(new PrinterPortInfo("COM2", "com", "COM2:"));
						DefaultPortsList.Add(new PrinterPortInfo("COM3", "com", "COM3:"));
						DefaultPortsList.Add(new PrinterPortInfo("COM4", "com", "COM4:"));
						DefaultPortsList.Add(new PrinterPortInfo("COM5", "com", "COM5:"));
						DefaultPortsList.Add(new PrinterPortInfo("COM6", "com", "COM6:"));
						DefaultPortsList.Add(new PrinterPortInfo("COM7", "com", "COM7:"));
						DefaultPortsList.Add(new PrinterPortInfo("COM8", "com", "COM8:"));
						DefaultPortsList.Add(new PrinterPortInfo("LPT1", "lpt", "LPT1:"));
						DefaultPortsList.Add(new PrinterPortInfo("LPT2", "lpt", "LPT2:"));
						DefaultPortsList.Add(new PrinterPortInfo("LPT3", "lpt", "LPT3:"));
					}
				}
			}
			// Added for every client type and platform, with an empty port value.
			DefaultPortsList.Add(new PrinterPortInfo(Resources.TCPIPPort, "ip", string.Empty));
		}

		/// <summary>
		/// Admin printers are added first, then user printers. Duplicates are not removed. The
		/// three-part condition only restricts printers whose Source, compared case-insensitively,
		/// is "server", "client" or "zatar"; any other source, such as "pdf", always passes. A
		/// server printer needs server printing allowed and its ModelName off the blacklist. A
		/// client printer also needs a client print module other than None, and neither its
		/// ModelName nor its ServerPrinterModelName may be blacklisted. A Zatar printer is checked
		/// only on ServerPrinterModelName.
		/// </summary>
		private void LoadPrintersList()
		{
			// Add admin printers
			foreach (PrinterInfo printer in AdminSettings.PrintersList)
			{
				if (((printer.Source.ToLowerInvariant() != "server") || (AdminSettings.AllowServerPrinting
						&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ModelName)))) &&
					((printer.Source.ToLowerInvariant() != "client") || (AdminSettings.AllowClientPrinting
					&& ClientPrintType != ClientPrintModuleType.None
						&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ModelName))
						&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ServerPrinterModelName)))) &&
					((printer.Source.ToLowerInvariant() != "zatar") || (AdminSettings.AllowZatarPrinting
						&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ServerPrinterModelName)))))
				{
					PrintersList.Add(printer);
				}
			}

			// Add user printers
			if (!AdminOnlyMode && AdminSettings.AllowUserDefinedPrinterConfigurations)
			{
				// User printers go through the same source and blacklist filter, and only when
				// admin-only mode is off and user-defined configurations are allowed.
				foreach (PrinterInfo printer in UserSettings.UserPrintersList)
				{
					if (((printer.Source.ToLowerInvariant() != "server") || (AdminSettings.AllowServerPrinting
							&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ModelName)))) &&
					  ((printer.Source.ToLowerInvariant() != "client") || (AdminSettings.AllowClientPrinting
					  && ClientPrintType != ClientPrintModuleType.None
							&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ModelName))
							&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ServerPrinterModelName)))) &&
					  ((printer.Source.ToLowerInvariant() != "zatar") || (AdminSettings.AllowZatarPrinting
							&& (!AdminSettings.PrinterModelsBlackList.Contains(printer.ServerPrinterModelName)))))
					{
						PrintersList.Add(printer);
					}
				}
			}
		}
	}

	/// <summary>
	/// Value holds the JSON form of a port, to be carried by the client and later parsed back by
	/// the JSON constructor.
	/// </summary>
	public class PrinterPortInfo
	{
		public string Name { get; private set; }
		public string PortType { get; private set; }
		public string PortValue { get; private set; }
		public string Value { get; private set; }

		public PrinterPortInfo()
		{
			Name = string.Empty;
			PortType = "auto";
			PortValue = string.Empty;
			Value = string.Empty;
		}

		public PrinterPortInfo(string name, string portType, string portValue)
		{
			Name = name;
			PortType = portType;
			PortValue = portValue;
			// Example: ("COM1", "com", "COM1:") gives
			// {"Name":"COM1","PortType":"com","PortValue":"COM1:"}, which is the shape the JSON
			// constructor reads back.
			Value = new JavaScriptSerializer().Serialize(new { Name, PortType, PortValue });
		}

		/// <summary>
		/// Value keeps the raw input text unchanged. Only a null parse result falls back to the
		/// defaults; the cast below requires the JSON to be an object.
		/// </summary>
		public PrinterPortInfo(string jsonData)
		{
			Value = jsonData;
			object deserializedData = new JavaScriptSerializer().DeserializeObject(jsonData);
			if (deserializedData == null)
			{
				Name = string.Empty;
				PortType = "auto";
				PortValue = string.Empty;
				return;
			}

			var portDictionary = (Dictionary<string, object>)deserializedData;
			if (portDictionary == null)
			{
				Name = string.Empty;
				PortType = "auto";
				PortValue = string.Empty;
				return;
			}

			// Keys that are missing or null leave the matching property null, not set to the
			// "auto" or empty defaults used above.
			if (portDictionary.ContainsKey("Name") && portDictionary["Name"] != null)
			{
				Name = portDictionary["Name"].ToString();
			}
			if (portDictionary.ContainsKey("PortType") && portDictionary["PortType"] != null)
			{
				PortType = portDictionary["PortType"].ToString();
			}
			if (portDictionary.ContainsKey("PortValue") && portDictionary["PortValue"] != null)
			{
				PortValue = portDictionary["PortValue"].ToString();
			}
		}
	}
}
