/*
 * Builds the data for the admin settings page. The constructor takes a clone of the current admin
 * settings, collects the distinct model names of all server printers, including blacklisted ones,
 * and serializes the compatible-model list to JSON for the page script. PrinterManagerData stays
 * null until InitializePrinterManagerData is called, and that call reads ClientPrintModule, so
 * that property must be set first. A static probe reports whether the signed-in user can reach the
 * Librarian repository.
 */
using Seagull.Repository;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.PrintPortal;
using System;
using System.Web;
using System.Web.WebPages;
using System.Collections.Generic;
using System.Web.Script.Serialization;
namespace Seagull.Web.BarTender.Admin
{
  public class SettingsViewModel
  {
    public AdminSettings AdminSettings { get; set; }
    public DocumentLibraryManager LibraryManager { get; set; }
    public PrinterManagerData PrinterManagerData { get; set; }
    public List<string> ServerPrinterModels { get; set; }
    public ClientPrintModuleType ClientPrintModule { get; set; }
    public string CompatiblePrinterModelsJSON { get; set; }
    public AuthenticationTypeLogon AuthenticationTypeSettings { get; set; }
    public UserAccountBrowser UserAccountBrowser { get; private set; }

    public SettingsViewModel()
    {
      LibraryManager = new DocumentLibraryManager();
      this.UserAccountBrowser = new UserAccountBrowser();
      AuthenticationTypeSettings = new AuthenticationTypeLogon();

      AdminSettingsFactory adminSettingsFactory = new AdminSettingsFactory();
      // Edits go to the object returned by Clone, not to the factory's CurrentSettings instance.
      AdminSettings = (AdminSettings)adminSettingsFactory.CurrentSettings.Clone();

      ServerPrinterModels = new List<string>();
      try
      {
        foreach (PrinterInfo info in Utility.GetServerPrintersList(false)) // don't filter out blacklisted printer models, so that we return the entire list of models for the blacklist UI.
        {
          // Keeps one entry per model name, in the order first seen. For example, two printers of
          // the same model give one entry.
          if (!ServerPrinterModels.Contains(info.ModelName))
          {
            ServerPrinterModels.Add(info.ModelName);
          }
        }
      }
      catch (Exception ex)
      {
        // If the printer query throws, the error is logged and the list keeps whatever was added
        // before the failure, possibly nothing.
        Log.Exception(ex, "Could not obtain list of server printers");
      }

      JavaScriptSerializer jsSerializer = new JavaScriptSerializer();

      // This JSON is a snapshot taken at construction, so later changes to AdminSettings do not
      // update it.
      CompatiblePrinterModelsJSON = jsSerializer.Serialize(AdminSettings.CompatibleModelsList);
    }

    public void InitializePrinterManagerData()
    {
      PrinterManagerData = new PrinterManagerData(ClientPrintModule, true);
      PrinterManagerData.InitalizeServerPrintersAndPortsList();
    }

    public static bool DoesCurrentUserHaveLibrarianAccess()
    {
      if (!Utility.IsLibrarianInstalled())
      {
        return false;
      }

      // The probe runs as the current user, so the answer reflects that user's rights rather than
      // the service account's.
      using (new CurrentUserImpersonator())
      {
        try
        {
          // Access is tested by listing the folders under the repository root. Any exception,
          // whatever its cause, is reported as no access.
          RepositoryFolder folder = RepositoryFolder.FromPath("lib://", null);
          folder.GetFolders();
          return true;
        }
        catch
        {
          return false;
        }
      }
    }
  }
}
