using Seagull.Wpf.Mvvm;
using TorraTia.Interfaces;

namespace TorraTia.Components.ViewModels
{
	/// <summary>
	/// The server, database and logon of a server connection, edited on its descriptor.
	/// </summary>
	public class DbConnectionPanelViewModel : PropertyNotifierBase
	{
		private readonly IDatabaseConnectionDescriptor _connection;

		public DbConnectionPanelViewModel(IDatabaseConnectionDescriptor connection)
		{
			_connection = connection;
		}

		public string ServerNameControl
		{
			get { return _connection.DataSource; }
			set { _connection.DataSource = value; NotifyOfPropertyChange("ServerNameControl"); }
		}

		public string DatabaseNames
		{
			get { return _connection.DatabaseName; }
			set { _connection.DatabaseName = value; NotifyOfPropertyChange("DatabaseNames"); }
		}

		public string UserNameControl
		{
			get { return _connection.UserName; }
			set { _connection.UserName = value; NotifyOfPropertyChange("UserNameControl"); }
		}

		/// <summary>
		/// Set by the view from its password box.
		/// </summary>
		public string Password
		{
			get { return _connection.Password; }
			set { _connection.Password = value; NotifyOfPropertyChange("Password"); }
		}

		public bool WindowsLogon
		{
			get { return _connection.WindowsLogon; }
			set { _connection.WindowsLogon = value; NotifyOfPropertyChange("WindowsLogon"); NotifyOfPropertyChange("StandardLogon"); }
		}

		public bool StandardLogon
		{
			get { return !WindowsLogon; }
			set { WindowsLogon = !value; }
		}
	}
}
