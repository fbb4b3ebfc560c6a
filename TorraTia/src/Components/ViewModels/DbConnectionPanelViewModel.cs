using System;
using System.Collections.Generic;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;
using TorraTia.Interfaces;
using TorraTia.Properties;

namespace TorraTia.Components.ViewModels
{
	/// <summary>
	/// The server, database and logon of a server connection, edited on its descriptor; the connection is tested
	/// and the server's databases listed on request.
	/// </summary>
	public class DbConnectionPanelViewModel : PropertyNotifierBase
	{
		private readonly IDatabaseConnectionDescriptor _connection;
		private readonly ISchemaEngine _engine;
		private readonly INotification _notification;
		private List<string> _databaseNames;

		public DbConnectionPanelViewModel(IDatabaseConnectionDescriptor connection, ISchemaEngine engine, INotification notification)
		{
			_connection = connection;
			_engine = engine;
			_notification = notification;
		}

		public string ServerNameControl
		{
			get { return _connection.DataSource; }
			set { _connection.DataSource = value; NotifyOfPropertyChange("ServerNameControl"); }
		}

		public string DatabaseName
		{
			get { return _connection.DatabaseName; }
			set { _connection.DatabaseName = value; NotifyOfPropertyChange("DatabaseName"); }
		}

		/// <summary>
		/// The server's databases, listed once the connection has been tested.
		/// </summary>
		public List<string> DatabaseNames
		{
			get { return _databaseNames; }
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

		/// <summary>
		/// Opens the connection as given and says whether it could; when it could, lists the server's databases.
		/// </summary>
		public void TestConnection()
		{
			Exception error;
			if (!_engine.TestConnection(_connection, out error, false))
			{
				_notification.Notify(string.Format(Resources.ConnectionError, error == null ? string.Empty : error.Message), Resources.ConnectionFailed, NotificationResultOption.Ok, NotificationImage.Error);
				return;
			}
			_engine.ListDatabases(_connection, out _databaseNames, out error, false);
			NotifyOfPropertyChange("DatabaseNames");
			_notification.Notify(Resources.ConnectionPassed, Resources.ConnectionText, NotificationResultOption.Ok, NotificationImage.Information);
		}

		/// <summary>
		/// Every property of the connection (timeouts, encryption, ...) in a property grid over its connection string.
		/// </summary>
		public void AdvancedSettings()
		{
			using (var form = new System.Windows.Forms.Form { Text = Resources.AdvancedButtonText, Width = 420, Height = 480, StartPosition = System.Windows.Forms.FormStartPosition.CenterParent })
			{
				form.Controls.Add(new System.Windows.Forms.PropertyGrid { Dock = System.Windows.Forms.DockStyle.Fill, SelectedObject = _connection.Builder });
				form.ShowDialog();
			}
			Refresh();
		}
	}
}
