using Seagull.Framework.Utility;
using Microsoft.Win32;
using XtremeReportControl;
using XtremeDockingPane;
using EventSystem.Configuration;

namespace Maestro.Application
{
#region ViewSettings
	/// <summary>
	/// Class responsible for managing all registry settings related
	/// to either a specific view or all views, which will
	/// automatically differentiate between registry keys of
	/// different types.
	/// 
	/// This class will automatically manage versioning of registry
	/// keys; each time a key is added, the version will change so 
	/// it's safe to add keys without worrying about installing 
	/// over an old version.
	/// </summary>
	public sealed class ViewSettings
	{
		#region ViewSettings Data
		// Registry settings beginning with this version will
		// be ignored, allowing new settings to be added in
		// without defaulting all settings from previous
		// versions.  Only change this value if you need to
		// ignore more (or less) settings in future versions
		// of Maestro.
		private const int CurrentVersion = 7;

		/// <summary>
		/// Names of the default and current views, used as the view part of the registry path.
		/// </summary>
		public const string DefaultView = "{default}";
		public const string CurrentView = "{current}";
		#endregion ViewSettings Data
	
		#region Public Methods
		// Loads a string value from the registry.  Returns true
		// if a view setting is successfully loaded, false if not.
		public static bool LoadViewString(string viewName, string keyName, out string value)
		{
			using (RegistryKey viewsKey = RegistryUtility.OpenKeyReadOnly(Storage.Registry.RootName, @"UserRoot:Views\" + viewName))
			{
				if (viewsKey != null)
				{
					// The value name carries the version suffix. Example: key "Columns" is stored
					// as "Columns.7", so values saved under other versions are never read.
					string valueName = keyName + "." + CurrentVersion;
					value = viewsKey.GetValue(valueName) as string;
					// An empty stored string is treated the same as a missing one: the method
					// returns false and value becomes null.
					if (value != null &&
						value.Length > 0)
					{					
						return true;
					}
				}
				
				value = null;
			}
            return false;
		}

		// Saves a string value into the registry.
		public static void SaveViewString(string viewName, string keyName, string value)
		{
			// CreateKey opens the key, or creates it if it does not exist, so a first save needs
			// no setup.
			using (RegistryKey viewsKey = RegistryUtility.CreateKey(Storage.Registry.RootName, @"UserRoot:Views\" + viewName))
			{
				string valueName = keyName + "." + CurrentVersion;
				viewsKey.SetValue(valueName, value);
			}
		}

		// Loads view settings into a PropExchange and returns true
		// if successful.
		public static bool LoadViewProperties(string viewName, string keyName, XtremeReportControl.PropExchange propExchange)
		{
			string str;
			if (LoadViewString(viewName, keyName, out str))
			{
				propExchange.Value = str;
				return true;
			}
			return false;
		}

		// Saves view settings to the registry from a PropExchange.
		public static void SaveViewProperties(string viewName, string keyName, XtremeReportControl.PropExchange propExchange)
		{
			// Throws if Value is null.
			string str = propExchange.Value.ToString();
			SaveViewString(viewName, keyName, str);
		}

		// Loads view settings into a PropExchange and returns true
		// if successful.
		public static bool LoadViewProperties(string viewName, string keyName, XtremeDockingPane.PropExchange propExchange)
		{
			string str;
			if (LoadViewString(viewName, keyName, out str))
			{
				propExchange.Value = str;
				return true;
			}
			return false;
		}

		// Saves view settings to the registry from a PropExchange.
		public static void SaveViewProperties(string viewName, string keyName, XtremeDockingPane.PropExchange propExchange)
		{
			string str = propExchange.Value.ToString();
			SaveViewString(viewName, keyName, str);
		}

        public static void ClearViewProperties(string viewName, string keyName)
        {
            using (RegistryKey viewKey = RegistryUtility.OpenKey(Storage.Registry.RootName, @"UserRoot:Views\" + viewName, true))
            {
                if (viewKey != null)
                {
                    string valueName = keyName + "." + CurrentVersion;
                    // The false argument means a missing value is not an error.
                    viewKey.DeleteValue(valueName, false);
                }
            }
        }

		#endregion Public Methods
	}
#endregion ViewSettings
}
