/*
 * Fixed category strings that modules can assign to Category; each starts with a letter and an
 * underscore, so an ordinal string sort puts them in A to D order.
 */
namespace Seagull.Administration.Interfaces
{
  public static class AdministrationModuleCategories
  {
    #region Properties

    public static string SecurityCategory
    {
      get { return "A_Security"; }
    }

    public static string SystemDataBaseCategory
    {
      get { return "B_System Database"; }
    }

    public static string IntegrationServiceCategory
    {
      get { return "C_Integrations"; }
    }

    public static string WindowsServicesCategory
    {
      get { return "D_Services"; }
    }
    #endregion
  }
}
