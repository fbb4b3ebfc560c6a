/*
 * View model for a fixed-size dialog that asks for a name and saves a shared database connection
 * file under it. ShowDialog takes the target folder, connection string and type, then opens the
 * window with this model. Ok writes the file. The entered name goes back through the ref parameter
 * only when the dialog closes with true.
 */
using System.Windows;
using Caliburn.Micro;
using TorraTia.ConnectionDialog.Utility;
using TorraTia.Properties;
using Seagull.Data.Core;
using Seagull.Data.SharedConnections;
using Seagull.Wpf.Mvvm;
using Seagull.WizardFramework;
using System.Linq.Expressions;
using Msg = System.Windows.MessageBox;
using Seagull.Framework.Logging;

namespace TorraTia.ConnectionDialog.Dialogs.ViewModels
{
  internal class CreateNamedDatabaseConnectionViewModel : ParentedNotifierScreenBase
  {
    private static Log _log = new Log();
    private string _databaseConnectionsPath;
    private string _connectionString;
    private ConnectionType _connectionType;
    private string _connectionName;
    public CreateNamedDatabaseConnectionViewModel()
    {
      DisplayName = Resources.CreateNamedDatabaseConnection;
      NeedsParenting = true;
    }

    public string ConnectionName
    {
      get { return _connectionName; }
      set
      {
        // CanOk guards the Ok action, so it is re-announced whenever SetProperty reports a change
        // of name; a blank or whitespace-only name disables Ok.
        if (SetProperty(ref _connectionName, value, () => ConnectionName))
          NotifyOfPropertyChange(() => CanOk);
      }
    }

    public bool CanOk { get { return !string.IsNullOrWhiteSpace(ConnectionName); } }
    
    public bool ShowDialog(Caliburn.Micro.Screen parent, string databaseConnectionsPath, ref string connectionName, string connectionString, ConnectionType connectionType)
    {
      if (string.IsNullOrWhiteSpace(databaseConnectionsPath))
      {
        _log.Assert("unexpected empty path");
        return false;
      }
      // An empty incoming name is logged and the field starts blank, which keeps Ok disabled until
      // the user types one.
      if (string.IsNullOrWhiteSpace(connectionName))
      {
        _log.Assert("unexpected empty connection name");
        ConnectionName = "";
      }
      else
      {
        ConnectionName = connectionName;
      }

      _databaseConnectionsPath = databaseConnectionsPath;
      _connectionType = connectionType;
      _connectionString = connectionString;
      Parent = parent;
      
      var settings = new ShowDialog(this);

      settings.Settings.ResizeMode = ResizeMode.NoResize;
      
      var result = settings.Show();
      if (result.HasValue && result.Value)
        connectionName = ConnectionName;
      return result.HasValue && result.Value;
    }

    public void Ok()
    {
      // The dialog closes with true only when the file was written; if writing fails, it stays
      // open with the name unchanged.
      if (SharedConnectionManager.CreateOrUpdateSharedConnectionFile(_databaseConnectionsPath, ConnectionName, _connectionType.ToString(), _connectionString, false))
        TryClose(true);
    }
  }
}
