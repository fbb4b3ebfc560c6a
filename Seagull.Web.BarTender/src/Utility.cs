namespace Seagull.Web.BarTender
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Printing;
  using System.IO;
  using System.Linq;
  using System.Security.Cryptography;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Web;
  using System.Web.Security;
  using System.Windows.Forms;
  using Microsoft.Win32;
  using Seagull.Repository;
  using Seagull.Services.PrintScheduler;
  using Seagull.Web.BarTender.Admin;
  using Seagull.Web.BarTender.Database;
  using Seagull.Web.BarTender.PrintPortal;

  public static class Utility
  {
    private static Random _random = new Random();
    private static bool? _documentCachingEnabled = null;
    private static bool? _librarianInstalled = null;
    private static object _generateServerPrintersListLock = new object();
    private static List<PrinterInfo> _serverPrintersList;
    private static List<string> _fontsList;
    private static List<string> _defaultHiddenSegmentValues = new List<string> 
    { 
      "web.config",
      "bin",
      "app_code",
      "app_globalresources",
      "app_localresources",
      "app_webReferences",
      "app_data",
      "app_browsers"
    };

    public static string SanitizeRepositoryPathString(string path)
    {
      return SanitizeRepositoryPathString(path, false);
    }

    /// <summary>
    /// Ensures that a given local path string is properly formatted.
    /// </summary>
    /// <param name="path"></param>
    /// <param name="isFullPath"></param>
    /// <returns></returns>
    public static string SanitizeRepositoryPathString(string path, bool isFullPath)
    {
      if (string.IsNullOrEmpty(path))
      {
        return string.Empty;
      }

      if (path.StartsWith("lib:/", System.StringComparison.InvariantCultureIgnoreCase) && 
        !path.StartsWith("lib://", System.StringComparison.InvariantCultureIgnoreCase))
      {
        path = path.Replace(":/", "://");
      }

      if (path.ToLowerInvariant() == "lib://".ToLowerInvariant())
      {
        return path;
      }

      const char dirSeparatorChar1 = '/';
      const char dirSeparatorChar2 = '\\';

      if (isFullPath && path.StartsWith(@"\\"))
      {
        // This is a UNC path. Do not trim it. UNC paths are only used internally for lib:/// repositories, so this should be a safe check. 
        return path.TrimEnd(dirSeparatorChar1, dirSeparatorChar2).Replace(dirSeparatorChar1, dirSeparatorChar2);
      }

      // remove any leading/trailing folder separators (a full path keeps its leading one: the root of a Unix path)
      string sanitizedPath = path != System.IO.Path.GetPathRoot(path) ? (isFullPath ? path.TrimEnd(dirSeparatorChar1, dirSeparatorChar2) : path.Trim(dirSeparatorChar1, dirSeparatorChar2)) : path;

      // Use the appropropriate slash based on the input
      if (!isFullPath || sanitizedPath.ToLowerInvariant().StartsWith("lib://".ToLowerInvariant()))
      {
        return sanitizedPath.Replace(dirSeparatorChar2, dirSeparatorChar1); // Convert to unix style slashes
      }

      return sanitizedPath.Replace(dirSeparatorChar1, System.IO.Path.DirectorySeparatorChar).Replace(dirSeparatorChar2, System.IO.Path.DirectorySeparatorChar); // Convert to this host's slashes
    }

    public static string MD5Sum(string inputText)
    {
      StringBuilder Sb = new StringBuilder();

      using (HashAlgorithm hash = MD5.Create())
      {
        Byte[] result = hash.ComputeHash(Encoding.UTF8.GetBytes(inputText));

        foreach (Byte b in result)
        {
          Sb.Append(b.ToString("X2"));
        }
      }

      return Sb.ToString(); // Return the hexadecimal string. 
    }

    public static string SHA256Encode(string inputText)
    {
      StringBuilder Sb = new StringBuilder();

      using (HashAlgorithm hash = SHA256.Create())
      {
        Byte[] result = hash.ComputeHash(Encoding.UTF8.GetBytes(inputText));

        foreach (Byte b in result)
        {
          Sb.Append(b.ToString("X2"));
        }
      }

      return Sb.ToString(); // Return the hexadecimal string. 
    }

    public static int GetRandom(int min, int max)
    {
      lock (_random)
      {
        return _random.Next(min, max);
      }
    }

    /// <summary>
    /// Escape single quotes and backslashes in the source string
    /// </summary>
    /// <param name="source">string to be escaped</param>
    /// <returns></returns>
    public static string EscapeSQLString(string source)
    {
      if (source == null)
      {
        return string.Empty;
      }
      return source.Replace("\\", "\\\\").Replace("'", "\\'");
    }
    public static string FormatTempDirectoryPath()
    {
      // use system date time and UTC time format since the time gets calculated on the local machine.
      // if the server is in a different time zone, then the times will be off
      return DateTime.UtcNow.ToString("yyyy-dd-M--HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture) + "_" + HttpContext.Current.Session.SessionID;
    }

    public static void CleanupTempDirectory(string basePath, int numberOfMinutes)
    {
      Log.Trace("Cleaning temp files from {0} older than {1} minutes", new object[] { basePath, numberOfMinutes });

      string[] directories = Directory.GetDirectories(basePath);
      for (int index = 0; index < directories.Length; index++)
      {
        if (directories[index].Contains('_'))
        {
          string timeString = directories[index].Replace(basePath, "").TrimStart(new char[] { '\\', '/' });
          timeString = timeString.Substring(0, timeString.IndexOf('_'));

          DateTime tempDirTime = DateTime.UtcNow;

          if (!DateTime.TryParseExact(timeString, "yyyy-dd-M--HH-mm-ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out tempDirTime))
          {
            Log.Info("Couldn't parse {0} into a datetime. Skipping folder.", new object[] { timeString });
            continue;
          }
          else
          {
            TimeSpan span = DateTime.UtcNow.Subtract(tempDirTime);
            if (span.TotalMinutes > numberOfMinutes)
            {
              try
              {
                Log.Trace("Deleting temp directory {0}", new object[] { directories[index] });
                Directory.Delete(directories[index], true);
              }
              catch (Exception ex)
              {
                Log.Exception(ex, "Failed to delete temp directory {0}", new object[] { directories[index] });
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns a list of server printers. To filter the
    /// printers down to those that are not blacklisted (according to the settings), use filterBlackListedModels = true.
    /// Usually this parameter should always be set to true unless it's for the purpose of printer settings management in the admin UI.
    /// The caller should always filter the printers using this function instead of filtering using the blacklist settings directly.
    /// This way, we have a consolidated way to get the filtered set of printers and we do not duplicate code. 
    /// We use a lock just in case multiple threads try to access new PrinterInfo.GetAllPrinters() call.
    /// </summary>
    /// <returns></returns>
    public static List<PrinterInfo> GetServerPrintersList(bool filterBlackListedModels)
    {
      // generate the list of server printers only when it is missing or the number of installed printers has changed
      if (_serverPrintersList == null || ShouldRefreshPrintersList())
      {
        lock (_generateServerPrintersListLock)
        {
          if (_serverPrintersList == null || ShouldRefreshPrintersList()) // check to see if the list needs to be refreshed a second time in case we had multiple requests reach this point.
          {
            Log.Trace("Generating server printer information now...");
            _serverPrintersList = PrinterInfo.GetAllServerPrinters(); // this function takes time, so the results are cached
            Log.Trace("Done generating server printer information.");
          }
        }
      }

      if (!filterBlackListedModels)
      {
        return _serverPrintersList; // don't filter out the blacklisted printer models, so that we return the entire list of models for the blacklist UI.
      }

      AdminSettingsFactory adminSettingsFactory = new AdminSettingsFactory();
      AdminSettings adminSettings = adminSettingsFactory.CurrentSettings;
      return _serverPrintersList.Where(printerInfo => !adminSettings.PrinterModelsBlackList.Contains(printerInfo.ModelName)).ToList();
    }

    private static bool ShouldRefreshPrintersList()
    {
      if (_serverPrintersList == null)
      {
        return true;
      }

      PrinterSettings.StringCollection installedPrinters = PrinterSettings.InstalledPrinters;

      if (installedPrinters != null && installedPrinters.Count != _serverPrintersList.Count)
      {
        return true; // printers count have changed.
      }

      return false;
    }

    /// <summary>
    /// Returns the server default printer object, filtered by blacklisted models and server availability
    /// </summary>
    /// <returns></returns>
    public static PrinterInfo FindDefaultPrinter()
    {
      string defaultPrinterName = string.Empty;

      // Get the default printer of the authenticated Windows user - http://support.microsoft.com/kb/536477
      using (new CurrentUserImpersonator())
      {
        defaultPrinterName = PrinterInfo.GetDefaultPrinterName();
      }

      // check against server printers from PrintDocument.PrinterSettings.InstalledPrinters collection - this represents the printers that the user account running BarTener printer client has.
      if (!string.IsNullOrEmpty(defaultPrinterName))
      {
        foreach (string printerName in PrinterSettings.InstalledPrinters)
        {
          if (printerName == defaultPrinterName)
          {
            PrinterInfo printer = new PrinterInfo(printerName, PrinterSource.Server);
            Log.Trace("Found server printer {0} from InstalledPrinters collection, matching authenticated user's default printer", printer.DisplayName);
            return printer;
          }
        }
      }

      // If the above fails, get the default printer of the user account on which BarTender Print Portal service is running
      string defaultDocPrinterName = PrinterInfo.GetDefaultPrinterName();
      if (!string.IsNullOrEmpty(defaultDocPrinterName))
      {
        PrinterInfo printer = new PrinterInfo(defaultDocPrinterName, PrinterSource.Server);
        Log.Trace("Found default server printer {0} from InstalledPrinters collection, not matching authenticated user's default printer", printer.DisplayName);
        return printer;
      }
      // If all of the above fail, select the first printer installed on this machine
      else if (PrinterSettings.InstalledPrinters.Count > 0)
      {
        string printerName = PrinterSettings.InstalledPrinters[0];
        Log.Info("Could not find default server printer during initialization. PrinterSettings does not define a default printer. Using the first printer from Printer Settings {0}", PrinterSettings.InstalledPrinters[0]);
        return new PrinterInfo(printerName, PrinterSource.Server);
      }

      // Return null if there are absolutely no printers
      Log.Error("Could not find default server printer during initialization. PrinterSettings does not return any printers");
      return null;
    }

    /// <summary>
    /// Returns a list of server fonts
    /// </summary>
    /// <returns></returns>
    public static IEnumerable<string> GetServerFontsList()
    {
      if (_fontsList != null)
      {
        return _fontsList;
      }

      List<string> fontsList = new List<string>();
      FontFamily[] fontFamilies = FontFamily.Families;
      foreach (var font in fontFamilies)
      {
        fontsList.Add(font.Name);
      }
      _fontsList = fontsList;
      return _fontsList;
    }

    /// <summary>
    /// Ensures the given value is within a specified range. 
    /// If the value is within range, then the result is the given value.
    /// If the value is greater than the range, then the result is the max of the range.
    /// If the value is less than the range, then the result is the min of the range.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="Value"></param>
    /// <param name="Max"></param>
    /// <param name="Min"></param>
    /// <returns></returns>
    public static T Clamp<T>(T Value, T Max, T Min) where T : IComparable<T>
    {
      if (Value.CompareTo(Max) > 0)
        return Max;
      if (Value.CompareTo(Min) < 0)
        return Min;
      return Value;
    }

    public static bool IsDocumentCachingEnabled()
    {
      if (_documentCachingEnabled.HasValue)
      {
        return _documentCachingEnabled.Value;
      }

      try
      {
        PrintSchedulerServiceManager manager = new PrintSchedulerServiceManager();
        manager.Settings.Load();
        _documentCachingEnabled = manager.Settings.Cache.OpenDocumentLimit > 0;
      }
      catch (Exception ex)
      {
        Log.Exception(ex, "Failed to retrieve document caching settings from print scheduler service");

        // log but failsafe - return false (print service may not be running)
        return false;
      }

      return _documentCachingEnabled.Value;
    }

    /// <summary>
    /// The inner exception returned by the EFProvider may sometimes be missing some relevant messages, so this function
    /// recursively appends all inner exception messages to the output.
    /// </summary>
    /// <param name="exception">The exception to parse</param>
    /// <returns>A string with all the exception messages</returns>
    public static string FlattenInnerExceptionMessages(Exception exception)
    {
      if (exception == null)
      {
        return string.Empty;
      }

      StringBuilder results = new StringBuilder(exception.Message);
      Exception currentInnerException = exception.InnerException;
      while (currentInnerException != null)
      {
        results.Append(" ");
        results.Append(currentInnerException.Message);
        currentInnerException = currentInnerException.InnerException;
      }

      return results.ToString();
    }

    /// <summary>
    /// Determines if Librarian is installed, this just checks if the executable exists 
    /// since there is no programatic API to check the install state.
    /// </summary>
    /// <returns>True if Librarian.exe exists</returns>
    public static bool IsLibrarianInstalled()
    {
      if (_librarianInstalled.HasValue)
      {
        return _librarianInstalled.Value;
      }

      try
      {
        string installDir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Seagull Scientific\BarTender", "Last Execution Directory", string.Empty);
        if (!string.IsNullOrEmpty(installDir))
        {
          _librarianInstalled = File.Exists(System.IO.Path.Combine(installDir, "Librarian.exe"));
        }
      }
      catch (Exception e)
      {
        Log.Exception(e, "Exception checking for existence of Librarian");
      }

      if (!_librarianInstalled.HasValue)
      {
        return false;
      }
      return _librarianInstalled.Value;
    }

    /// <summary>
    /// Utility to convert a string that may contain wildcards (* and ?) into a System.Text.RegularExpressions.Regex class
    /// </summary>
    /// <param name="wildcardExpression"></param>
    /// <returns></returns>
    public static Regex RegexFromWildcardString(string wildcardExpression)
    {
      return Utility.RegexFromWildcardString(wildcardExpression, true);
    }

    /// <summary>
    /// Utility to convert a string that may contain wildcards (* and ?) into a System.Text.RegularExpressions.Regex class
    /// </summary>
    /// <param name="wildcardExpression"></param>
    /// <param name="ignoreCase"></param>
    /// <returns></returns>
    public static Regex RegexFromWildcardString(string wildcardExpression, bool ignoreCase)
    {
      if (string.IsNullOrEmpty(wildcardExpression))
      {
        return null;
      }

      Regex result = null;
      try
      {
        result = new Regex(Regex.Escape(wildcardExpression).Replace(@"\*", ".*").Replace(@"\?", "."), ignoreCase ? System.Text.RegularExpressions.RegexOptions.IgnoreCase : RegexOptions.None);
      }
      catch (Exception e)
      {
        Log.Exception(e, "Failed to convert wildcard expression {0} to regex", new object[] { wildcardExpression });
      }
      return result;
    }


    public static List<string> GetHiddenSegmentsList()
    {
      return _defaultHiddenSegmentValues;
    }
  }
}
