/*
 * Holds the application-wide facts that every administration module reads: the argument map, the
 * application name, the edition, the trial flag and whether the user is an administrator. Each
 * value is set once in the constructor. The setters are private, so the values cannot change after
 * construction. Each value is stored in an AutoNotifyProperty, which is given the base's
 * NotifyOfPropertyChange, so other code can bind to the values.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Seagull.BtSystem.Support;
using Seagull.Wpf.Mvvm;


namespace Seagull.Administration.Interfaces
{
  public class AdministrationModuleContext : PropertyChangedBase
  {
    #region Fields
    /// <summary>
    /// Each wrapper is given an expression naming the public property it backs, so change
    /// notifications carry that property's name.
    /// </summary>
    private readonly AutoNotifyProperty<IDictionary<string, string[]>> _args;
    private readonly AutoNotifyProperty<string> _applicationName;
    private readonly AutoNotifyProperty<BtEdition> _barTenderEdition;
    private readonly AutoNotifyProperty<bool> _isTrial;
    private readonly AutoNotifyProperty<bool> _userIsAdministrator;

    #endregion

    #region Constructors

    /// <summary>
    /// The wrappers must be built before the property assignments below. Each private setter writes
    /// to a wrapper's Value, so assigning a property first would dereference a null field.
    /// </summary>
    public AdministrationModuleContext( IDictionary<string, string[]> args, string applicationName, BtEdition barTenderEdition, bool isTrial, bool userIsAdministrator )
    {
      _args = new AutoNotifyProperty<IDictionary<string, string[]>>( () => Args, NotifyOfPropertyChange, true );
      _applicationName = new AutoNotifyProperty<string>( () => ApplicationName, NotifyOfPropertyChange, true );
      _barTenderEdition = new AutoNotifyProperty<BtEdition>( () => BarTenderEdition, NotifyOfPropertyChange, true );
      _isTrial = new AutoNotifyProperty<bool>( () => IsTrial, NotifyOfPropertyChange, true );
      _userIsAdministrator = new AutoNotifyProperty<bool>( () => UserIsAdministrator, NotifyOfPropertyChange, true );

      Args = args;
      ApplicationName = applicationName;
      BarTenderEdition = barTenderEdition;
      IsTrial = isTrial;
      UserIsAdministrator = userIsAdministrator;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Args maps a key to an array of strings. It can be null, because the constructor does not
    /// check it.
    /// </summary>
    public IDictionary<string, string[]> Args
    {
      get { return _args.Value; }
      private set { _args.Value = value; }
    }

    public string ApplicationName
    {
      get { return _applicationName.Value; }
      private set { _applicationName.Value = value; }
    }

    public BtEdition BarTenderEdition
    {
      get { return _barTenderEdition.Value; }
      private set { _barTenderEdition.Value = value; }
    }

    public bool IsTrial
    {
      get { return _isTrial.Value; }
      private set { _isTrial.Value = value; }
    }

    public bool UserIsAdministrator
    {
      get { return _userIsAdministrator.Value; }
      private set { _userIsAdministrator.Value = value; }
    }

    #endregion
  }
}
