/*
 * Picks how a browser request will print on the client, and makes sure the Web Print Service
 * installer file exists on the server. GetClientPrintType reads the admin settings and the
 * lowercased user agent of the current HTTP request, so it needs HttpContext.Current.
 * ExtractWebPrintServiceInstaller writes the embedded installer to the content folder only when
 * the file is missing.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Win32Exception = System.ComponentModel.Win32Exception;
using System.Management;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Admin;

namespace Seagull.Web.BarTender
{
  public static class WebPrintServiceSupport
  {
    /// <summary>
    /// Matched by substring against the lowercased user agent, so these markers must stay lowercase
    /// to match.
    /// </summary>
    public static string ANDROID_APPLICATION_USERAGENT_ID = @"printportal_android_application";
    public static string IOS_APPLICATION_USERAGENT_ID = @"printportal_ios_application";
    private static object _updateClientPrintInstallLock = new object();

    /// <summary>
    /// Gets the client printing support based on the AdminSettings and the state of the management service
    /// </summary>
    /// <returns></returns>
    public static ClientPrintModuleType GetClientPrintType(AdminSettings adminSettings)
    {
      // When client printing is off, no user-agent test runs and the answer is always None.
      if (!adminSettings.AllowClientPrinting)
      {
        return ClientPrintModuleType.None;
      }

      // A missing request or user agent becomes an empty string, which matches no marker and falls
      // through to the Java applet setting.
      string userAgent = HttpContext.Current.Request != null && HttpContext.Current.Request.UserAgent != null ? HttpContext.Current.Request.UserAgent.ToLowerInvariant() : string.Empty;
      // The app markers are tested before "mobile", so an app whose user agent also says mobile
      // still gets its app type.
      if (userAgent.Contains(ANDROID_APPLICATION_USERAGENT_ID))
      {
        Log.Trace("Useragent={0}. ClientPrintType={1}", new object[]{userAgent, "android"});
        return ClientPrintModuleType.AndroidApplication;
      }
      else if (userAgent.Contains(IOS_APPLICATION_USERAGENT_ID))
      {
        Log.Trace("Useragent={0}. ClientPrintType={1}", new object[]{userAgent, "ios"});
        return ClientPrintModuleType.IOSApplication;
      }
      else if(userAgent.Contains("mobile"))
      {
        Log.Trace("Useragent={0}. ClientPrintType={1}", new object[]{userAgent, "none"});
        // Other mobile browsers get None even when Java applet printing is enabled.
        return ClientPrintModuleType.None;
      }
      // Basic Windows
      else if(userAgent.Contains("windows") && adminSettings.EnableWebPrintService)
      {
        Log.Trace("Useragent={0}. ClientPrintType={1}", new object[]{userAgent, "WebPrintService"});
        // A Windows agent with the web print service disabled falls through to the Java check.
        // Example: a Windows desktop browser with EnableWebPrintService false and EnableJavaApplet
        // true gets JavaApplet.
        return ClientPrintModuleType.WebPrintSerivce;
      }
      else if (adminSettings.EnableJavaApplet)
      {
        Log.Trace("Useragent={0}. ClientPrintType={1}", new object[]{userAgent, "java"});
        return ClientPrintModuleType.JavaApplet;
      }
      else
      {
        Log.Trace("Useragent={0}. ClientPrintType={1}", new object[]{userAgent, "none"});
        return ClientPrintModuleType.None;
      }
    }

    public static void ExtractWebPrintServiceInstaller()
    {
      // save the installer out to temp if needed
      string installerPath = HttpContext.Current.Server.MapPath("~/Content/ClientComponents/BarTenderWebPrintService.exe");
      // An existing file is left as it is. Only a missing file is replaced from resources.
      if (string.IsNullOrEmpty(installerPath))
      {
        return;
      }

      if (!File.Exists(installerPath))
      {
        Log.Trace("BarTenderWebPrintService installer could not be found at {0}", installerPath);

        try
        {
          // extract the installer and save it out if needed
          Log.Trace("Extracting BarTenderWebPrintService installer from project resources.");
          // The installer bytes come from the assembly's embedded resources.
          System.IO.File.WriteAllBytes(installerPath, Properties.Resources.BarTenderWebPrintServiceBootStrapper);
          Log.Trace("Successfully extracted BarTenderWebPrintService installer from project resources.");
        }
        catch (Exception exception)
        {
          // Write failures are logged and swallowed, so the caller cannot tell whether the file
          // now exists.
          Log.Exception(exception, "BarTenderWebPrintService installer could not be extracted to {0}", new object[]{installerPath});
        }
      }
    }
  }
}
