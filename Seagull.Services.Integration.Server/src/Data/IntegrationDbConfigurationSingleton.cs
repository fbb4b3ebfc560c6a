using System;
using System.Data.Entity;
using System.Configuration;
using System.ServiceModel;
using System.IO;
using Seagull.Services.Integration.Contracts;
using System.ServiceModel.Configuration;
using Seagull.Services.Integration.Contracts.Management;

namespace Seagull.Services.Integration.Server.Data
{
	public sealed class IntegrationDbConfigurationSingleton
	{

    /// <summary>
    /// The static initializer creates the single instance once per AppDomain; the constructor is
    /// private so no other instance can be made.
    /// </summary>
    static readonly IntegrationDbConfigurationSingleton _instance = new IntegrationDbConfigurationSingleton();
		
    const string _seagullFolder = "Seagull";
    const string _servicesFolder = "Services";
    const string _dataFolder = "Data";
    static string _dbFileTemplate = "IntegrationDb{0}.db"; //Instance name is to be substituted to create a complete file name

    IntegrationDbConfigurationSingleton()
    {
    }

    public static IntegrationDbConfigurationSingleton Instance
    {
      get { return _instance; }
    }

    public string DatabaseFilePath
    {
      get
      {
        // Each folder level is created before the next is combined, so the full Data path exists
        // before the file name is appended.
        string result = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        result = Path.Combine(result, _seagullFolder);
        CreateDirectoryIfNeeded(result);
        result = Path.Combine(result, _servicesFolder);
        CreateDirectoryIfNeeded(result);
        result = Path.Combine(result, _dataFolder);
        CreateDirectoryIfNeeded(result);

        // An empty instance name yields "IntegrationDb.db", which is shared by every instance
        // whose config has no matching endpoint.
        string instanceName = FindInstanceName();
        var fileName = string.Format(_dbFileTemplate, instanceName);
        result = Path.Combine(result, fileName);

        return result;
      }
    }

    public string ConnectionString
    {
      get
      {
        // A SQLite file; GUIDs are kept as text, so the logging SQL can compare them with strings.
        return "Data Source=" + DatabaseFilePath + ";Enlist=False;BinaryGUID=False";
      }
    }

    /// <summary>
    /// Returns the port of the first IIntegrationService endpoint in brackets, e.g. port 8080 gives
    /// "[8080]" and the file "IntegrationDb[8080].db". Any config error gives an empty string.
    /// </summary>
    private string FindInstanceName()
    {
      try
      {
				System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
				ServiceModelSectionGroup sectionGroup = ServiceModelSectionGroup.GetSectionGroup(configuration);

				if(sectionGroup != null && sectionGroup.Services != null)
				{
					foreach(ServiceElement sElement in sectionGroup.Services.Services)
						foreach(ServiceEndpointElement endpoint in sElement.Endpoints)
							if(endpoint.Contract == typeof(IIntegrationService).FullName && endpoint.Address != null)
							{
								return "[" + endpoint.Address.Port.ToString() + "]";
							}
				}
				return String.Empty;
      }
      catch
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Failures are swallowed, so a folder that cannot be created surfaces later when the database
    /// file is opened.
    /// </summary>
    private void CreateDirectoryIfNeeded(string folder)
    {
      try
      {
        if (false == Directory.Exists(folder))
          Directory.CreateDirectory(folder);
      }
      catch
      {
      }
    }

	}
}
