/*
 * Base view model for an administration page. It gives each page an identity (Category, PageId,
 * SortKey), a set of allowed editions and a shared context, and it works out from these whether
 * the page is licensed. The interface methods InitModule, Register, Unregister and Save forward to
 * protected virtual hooks, so subclasses override the hooks and never the entry points. Setting
 * Context recomputes IsLicensed. Because of that, a subclass should set Editions before Context is
 * injected; if it does not, the license is judged against the old Editions. CanSave and IsValid
 * build on the validation state of ScreenWithValidation.
 */
using System;
using System.Linq.Expressions;
using Caliburn.Micro;
using Seagull.BtSystem.Support;
using Seagull.Framework.Utility;
using static Seagull.Security.Licensing;
using Seagull.Wpf.Mvvm;
using Seagull.Administration.Interfaces.ExtensionMethods;


namespace Seagull.Administration.Interfaces
{
  using System.ComponentModel;

  /// <summary>
  /// The self-referencing constraint lets ScreenWithValidation work with the concrete subclass
  /// type.
  /// </summary>
  public abstract class AdministrationModuleScreen<TViewModel> : ScreenWithValidation<TViewModel>, IAdministrationModule
    where TViewModel : AdministrationModuleScreen<TViewModel>
  {
    #region Constructors

    protected AdministrationModuleScreen() {}

    #endregion

    #region Fields

    protected bool InitializationInProgress;

    private string _category;
    private string _pageId;
    private string _sortKey;
    private bool _isRoot;
    private BarTenderEditions _editions;
    private AdministrationModuleContext _context;
    private string _helpPath;
    private string _helpKeyword;
    private bool _hasDataChanged;
    private bool _isLicensed;

    #endregion

    #region Properties

    #region IAdministrationModule Members

    public string Category
    {
      get { return _category; }
      protected set
      {
        _category = value;
        NotifyOfPropertyChange( () => Category );
      }
    }

    [Localizable( false )]
    public string PageId
    {
      get { return _pageId; }
      set
      {
        _pageId = value;
        NotifyOfPropertyChange( () => PageId );
      }
    }

    public string SortKey
    {
      get { return _sortKey; }
      protected set
      {
        _sortKey = value;
        NotifyOfPropertyChange( () => SortKey );
      }
    }

    public bool IsRoot
    {
      get { return _isRoot; }
      set
      {
        _isRoot = value;
        NotifyOfPropertyChange( () => IsRoot );
      }
    }

    public BarTenderEditions Editions
    {
      get { return _editions; }
      protected set
      {
        _editions = value;
        NotifyOfPropertyChange( () => Editions );
      }
    }

    /// <summary>
    /// Ninject sets this by property injection after construction. The setter then runs
    /// OnContextChanged, which reads _context, so the setter must store the value first.
    /// </summary>
    [Ninject.Inject]
    public AdministrationModuleContext Context
    {
      get { return _context; }
      set
      {
        _context = value;
        NotifyOfPropertyChange( () => Context );

        OnContextChanged();
      }
    }

    #endregion

    #region Data Context Information

    /// <summary>
    /// Unlike Category or PageId, this setter raises a notification only when the value actually
    /// differs.
    /// </summary>
    public virtual string HelpPath
    {
      get { return _helpPath; }
      protected set
      {
        if ( value != _helpPath )
        {
          _helpPath = value;
          NotifyOfPropertyChange( () => HelpPath );
        }
      }
    }

    [Localizable( false )]
    public virtual string HelpKeyword
    {
      get { return _helpKeyword; }
      protected set
      {
        if ( value != _helpKeyword )
        {
          _helpKeyword = value;
          NotifyOfPropertyChange( () => HelpKeyword );
        }
      }
    }

    public virtual string PagePath
    {
      get { return PageId; }
    }

    /// <summary>
    /// Both HasDataChanged and IsValid must hold. For example, an edited page that has a validation
    /// error cannot save.
    /// </summary>
    public virtual bool CanSave
    {
      get { return HasDataChanged && IsValid; }
    }

    /// <summary>
    /// The setter also notifies CanSave, because CanSave is derived from this value and bound views
    /// would otherwise keep a stale result.
    /// </summary>
    public virtual bool HasDataChanged
    {
      get { return _hasDataChanged; }
      protected set
      {
        _hasDataChanged = value;
        NotifyOfPropertyChange( () => HasDataChanged );
        NotifyOfPropertyChange( () => CanSave );
      }
    }

    /// <summary>
    /// This relies on HasErrors from ScreenWithValidation. CanSave reads IsValid, but a HasErrors
    /// change does not itself raise a CanSave notification here.
    /// </summary>
    public virtual bool IsValid
    {
      get { return !HasErrors; }
    }

    public bool IsLicensed
    {
      get { return _isLicensed; }
      set
      {
        if ( value != _isLicensed )
        {
          _isLicensed = value;
          NotifyOfPropertyChange( () => IsLicensed );
        }
      }
    }

    #endregion

    #endregion

    #region IAdministrationModule Methods

    public void InitModule()
    {
      OnInitModule();
    }

    protected virtual void OnInitModule() {}

    public void Register()
    {
      OnRegister();
    }

    protected virtual void OnRegister() {}

    public void Unregister()
    {
      OnUnregister();
    }

    protected virtual void OnUnregister() {}

    /// <summary>
    /// The flag is true only while OnSave runs, so hooks and property handlers can tell a save
    /// apart from a user edit.
    /// </summary>
    public void Save()
    {
      IsDuringSave = true;
      OnSave();
      IsDuringSave = false;
    }

    /// <summary>
    /// This default clears HasDataChanged, which also disables CanSave. An override that does not
    /// call base leaves the page marked as changed.
    /// </summary>
    protected virtual void OnSave()
    {
      HasDataChanged = false;
    }

    protected virtual void OnContextChanged()
    {
      UpdateLicenseStatus();
    }

    #endregion

    #region IEquatable<AdministrationModule> Members

    /// <summary>
    /// Modules are equal when Category, SortKey and PageId all match. Reference identity is not
    /// compared.
    /// </summary>
    public bool Equals( IAdministrationModule other )
    {
      return Category == other.Category && SortKey == other.SortKey && PageId == other.PageId;
    }

    #endregion

    #region Methods

    public override bool Equals( object obj )
    {
      IAdministrationModule other = obj as IAdministrationModule;
      return other != null && Equals( other );
    }

    /// <summary>
    /// This hash leaves out PageId. That stays consistent with Equals, because equal modules share
    /// Category and SortKey, though pages in the same category with the same sort key share a hash.
    /// </summary>
    public override int GetHashCode()
    {
      return Category.GetHashCode() ^ SortKey.GetHashCode();
    }

    /// <summary>
    /// Needs Context to be set. Licensed only when every bit of the allowed edition is in Editions;
    /// a trial maps to Trial alone, and an unmapped edition to NoBarTender, which no page allows.
    /// </summary>
    protected virtual void UpdateLicenseStatus()
    {
      BarTenderEditions licensedEdition = _context.BarTenderEdition.ToAllowedBarTenderEdition( _context.IsTrial );

      // For example, suppose Editions is Basic|Professional and the context is a Professional
      // edition that is not a trial. The AND gives Professional, which equals licensedEdition, so
      // the page is licensed; a Standard context gives false.
      IsLicensed = ( Editions & licensedEdition ) == licensedEdition;
    }

    #endregion

    #region Misc Properties

    protected bool IsDuringSave { get; set; }

    #endregion
  }
}
