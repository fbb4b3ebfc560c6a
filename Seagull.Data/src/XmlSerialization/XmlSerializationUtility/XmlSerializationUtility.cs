/*
 * Resolves a connection name to DatabaseConnectionData. Names that start with '@' are looked up
 * only in the supplied list. Other names are loaded from name + ".xml" in the given folder, or in
 * the folder the location manager reports when none is given. The file read is retried on IO
 * errors, and the result is named after the file. Failures return null, with errorCode and
 * errorMessage describing the cause.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Librarian.LocationSetup;

namespace Seagull.Data.XmlSerialization.XmlSerializationUtility
{
  public static class XmlSerializationUtility
  {
    public static DatabaseConnectionData GetDatabaseConnectionData(string connectionName, List<DatabaseConnectionData> databaseConnections, string databaseConnectionsPath, out DatabaseErrorCode errorCode, out string errorMessage)
    {
      // Starts as InternalError, so every early null return that sets no specific code reports
      // InternalError.
      errorCode = DatabaseErrorCode.InternalError;
      errorMessage = "";

      if (String.IsNullOrWhiteSpace(connectionName))
      {
        new Log().Assert("connection name is empty");
        return null;
      }

      if (databaseConnections == null)
      {
        new Log().Assert("null databaseConnections parameter");
        return null;
      }

      // If connection name starts with '@', then look first in database connections passed into this function.
      if (connectionName[0] == '@')
      {
        // The match is exact and includes the '@'. If no name matches, the method returns null and
        // errorCode stays InternalError; the folder is never searched.
        var connectionData = databaseConnections.Find(data => connectionName == data.Name);
        if (connectionData != null)
        {
          errorCode = DatabaseErrorCode.Success;
        }
        return connectionData;
      }

      // If database connections path is empty, then call to .NET library for path.
      if (String.IsNullOrWhiteSpace(databaseConnectionsPath))
      {
        databaseConnectionsPath = new DotNetLocationManager().GetLocation("BarTender", "Database Connections");
        if (String.IsNullOrWhiteSpace(databaseConnectionsPath))
        {
          new Log().Assert("empty database connections path");
          return null;
        }
      }

      string xmlFile;
      try
      {
        // Path.Combine and File.Exists sit in the try because path errors can throw; such errors
        // leave errorCode at InternalError and fill errorMessage.
        xmlFile = Path.Combine(databaseConnectionsPath, connectionName + ".xml");
        if (!File.Exists(xmlFile))
        {
          errorCode = DatabaseErrorCode.DatabaseConnectionFileNotFound;
          return null;
        }
      }
      catch (Exception exception)
      {
        errorMessage = exception.FlattenMessage();
        return null;
      }

      // If parsing fails, errorCode stays InternalError and the helper supplies errorMessage.
      var databaseConnectionData = GetDatabaseConnectionDataFromXMLFile(xmlFile, ref errorMessage);
      if (databaseConnectionData == null)
      {
        return null;
      }

      errorCode = DatabaseErrorCode.Success;
      return databaseConnectionData;
    }

    public static DatabaseConnectionData GetDatabaseConnectionDataFromXMLFile(string xmlFile, ref string errorMessage)
    {
      // Serialize into object.
      const int retryMax = 5;
      var serializer = new XmlSerializer(typeof(DatabaseConnectionData));
      DatabaseConnectionData databaseConnectionData = null;
      int retryCount;
      // Allows up to five attempts, 250 ms apart. For example, IO errors on attempts one to four
      // each sleep and retry, while an IO error on the fifth returns null with its message. Any
      // other exception fails at once.
      for (retryCount = 0; retryCount < retryMax; retryCount++)
      {
        try
        {
          var xml = File.ReadAllText(xmlFile);
          databaseConnectionData = serializer.Deserialize(new StringReader(xml)) as DatabaseConnectionData;
          break;
        }
        catch (IOException ioException)
        {
          if (retryCount == retryMax - 1)
          {
            errorMessage = ioException.FlattenMessage();
            return null;
          }
          // File may have been in use by another process, so try again.
          Thread.Sleep(250);
        }
        catch (Exception exception)
        {
          errorMessage = exception.FlattenMessage();
          return null;
        }
      }

      // The as-cast gives null if the deserialized object is not a DatabaseConnectionData; in that
      // case errorMessage is left unchanged.
      if (databaseConnectionData == null)
      {
        new Log().Assert("error getting database connection data from xml");
        return null;
      }

      // Fill in name from XML file. It is not in the serialized file. It is assumed to match the file name.
      databaseConnectionData.Name = Path.GetFileNameWithoutExtension(xmlFile);
      return databaseConnectionData;
    }
  }
}
