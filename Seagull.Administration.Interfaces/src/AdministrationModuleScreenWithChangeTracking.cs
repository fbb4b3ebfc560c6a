/*
 * Adds IChangeTracking to an administration page. Any property notification on the page, other
 * than one for IsChanged itself, sets IsChanged to true. AcceptChanges then resets it to false.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using Seagull.Framework.Utility;


namespace Seagull.Administration.Interfaces
{
  public abstract class AdministrationModuleScreenWithChangeTracking<TViewModel> : AdministrationModuleScreen<TViewModel>, IChangeTracking where TViewModel : AdministrationModuleScreenWithChangeTracking<TViewModel>
  {
    #region Fields

    private bool _isChanged;

    #endregion

    #region AdministrationModuleScreenWithChangeTracking Members

    public virtual void AcceptChanges()
    {
      IsChanged = false;
    }

    #endregion

    #region Properties

    public bool IsChanged
    {
      get { return _isChanged; }
      protected set
      {
        _isChanged = value;
        NotifyOfPropertyChange( () => IsChanged );
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Excluding IsChanged matters: its setter calls this method, so without the check every write
    /// would set the flag back to true. ChangeTrackingSuspended lets a subclass load values without
    /// marking the page dirty.
    /// </summary>
    public override void NotifyOfPropertyChange( string propertyName )
    {
      if( propertyName != PropertyUtility.GetPropertyName( () => IsChanged ) && !ChangeTrackingSuspended )
      {
        IsChanged = true;
      }

      base.NotifyOfPropertyChange( propertyName );
    }

    protected bool ChangeTrackingSuspended { get; set; }

    #endregion
  }
}
