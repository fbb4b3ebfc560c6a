using System;
using System.Configuration;
using System.IO;

namespace Seagull.Librarian.LocationSetup
{
    /// <summary>
    /// Knows where an application keeps a named kind of file, e.g. ("BarTender", "Database
    /// Connections") gives the folder of the named database connection files.
    /// </summary>
    public abstract class LocationManager
    {
        public abstract string GetLocation(string applicationName, string locationName);
    }

    /// <summary>
    /// Takes a location from the application setting "applicationName:locationName" when the
    /// configuration has one, else the folder applicationName\locationName under the common
    /// application data folder.
    /// </summary>
    public class DotNetLocationManager : LocationManager
    {
        public override string GetLocation(string applicationName, string locationName)
        {
            string configured = ConfigurationManager.AppSettings[applicationName + ":" + locationName];
            if (!string.IsNullOrWhiteSpace(configured))
                return configured;

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), applicationName, locationName);
        }
    }
}
