using System;
using Caliburn.Micro;
using static Seagull.Security.Licensing;


namespace Seagull.Administration.Interfaces
{
  /// <summary>
  /// Pages compare equal by Category, SortKey and PageId, so two pages sharing all three are
  /// treated as one.
  /// </summary>
  public interface IAdministrationModule : IScreen, IEquatable<IAdministrationModule>
  {
    #region Properties

    string Category { get; }
    string PageId { get; }
    string SortKey { get; }

    bool IsRoot { get; }
    BarTenderEditions Editions { get; }
    AdministrationModuleContext Context { get; set; }

    string HelpPath { get; }
    string HelpKeyword { get; }
    string PagePath { get; }
    bool CanSave { get; }
    bool HasDataChanged { get; }
    bool IsValid { get; }
    bool IsLicensed { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Save data.
    /// </summary>
    void Save();

    /// <summary>
    /// Called on the page before it is used, with no arguments; the base screen passes it to
    /// OnInitModule.
    /// </summary>
    void InitModule();

    /// <summary>
    /// Register callback for certain events that occured outside the view of the specific module.
    /// Do resource allocation here.
    /// </summary>
    void Register();

    /// <summary>
    /// Counterpart of the <see cref="Register"/> method. Release resources here.
    /// </summary>
    void Unregister();

    #endregion
  }
}
