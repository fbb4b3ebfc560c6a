/*
 * Drives the wizard page where the user picks a data source type. On initialization it builds one
 * option per type, preselects the type already stored in the shared connection options, and
 * listens to each option's selection changes to keep one current option and the Next button state
 * in step. When the wizard asks for the next page, the selected type is written back to the
 * connection options and mapped to its connection page. Access, Excel and OLE DB map to a
 * driver-not-found page instead when ACE/Jet support is missing.
 */
#region Directives
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Caliburn.Micro;
using TorraTia.Interfaces;
using TorraTia.Wizard.Model;
using TorraTia.Utility;
using Seagull.Data.Core;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.Wpf.Mvvm;
using Seagull.Data.Databases;
#endregion


namespace TorraTia.ViewModels
{
	/// <summary>
	/// Enables the user to choose the type of connection (Excel, Access, SQL Server, ...)
	/// and will switch to a different wizard page depending on the selected ConnectionType, should the user click the Next button.
	/// </summary>
	internal class DbConnectionTypePageViewModel : DbWizardPageViewModelBase<DbConnectionTypePageViewModel>
	{
		#region Constructors
		public DbConnectionTypePageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Properties.Resources.DbConnectionTypePage_Title;
			ConnectionTypes = new RangeObservableCollection<OptionViewModel<ConnectionType>>();
		}
		#endregion


		#region Overrides
		/// <summary>
		/// Returns the next page according to the selected page control.
		/// </summary>
		public override Seagull.WizardFramework.IWizardPage NextPage
		{
			// Reading this property has side effects: the first selected option, if any,
			// overwrites the stored connection type, and the next page is reassigned before base
			// returns it. With nothing selected, the previously stored type decides the page.
			get
			{
				foreach (OptionViewModel<ConnectionType> viewModel in ConnectionTypes)
				{
					if (viewModel.IsSelected)
					{
						ConnectionOptions.SelectedConnectionType = viewModel.OptionValue;
						break;
					}
				}

				SetNextPageForConnection();

				return base.NextPage;
			}
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			InitializeConnectionTypes();
		}
		#endregion


		#region Event Handlers
		/// <summary>
		/// Reacts only to IsSelected changes raised by option view models; other senders and
		/// properties are ignored.
		/// </summary>
		private void OnOptionSelected(object sender, PropertyChangedEventArgs e)
		{
			OptionViewModel<ConnectionType> option = sender as OptionViewModel<ConnectionType>;

			if (option == null)
			{
				return;
			}
			if (e.PropertyName != PropertyUtility.GetPropertyName(() => option.IsSelected))
			{ // Nothing to do then.
				return;
			}
			
			#region Check if option is enabled
			// This runs for any IsSelected change on a disabled option, so even a programmatic
			// selection of it clears the current choice and disables Next.
			if (option.IsOptionEnabled == false)
			{ // If the option is not enabled, unselect the selected value and leave if nothing needs to happen
				SelectedConnectionType = null;
				CanMoveNext = false;
				return;
			}
			#endregion

			#region Perform option select
			if (option.IsSelected)
			{
				SelectedConnectionType = option;
				ConnectionOptions.SelectedConnectionType = option.OptionValue;

				CanMoveNext = true;
			}
			else
			{
				// Unselecting the current choice sets it back to selected, so it stays chosen
				// until another enabled option is selected. An option that was not current is
				// simply left unselected.
				if (SelectedConnectionType == option)
				{ // Reselect ourselves
					option.IsSelected = true;
				}
			}
			#endregion
		}

		/// <summary>
		/// Publishes a MoveNext message on the wizard event publisher, so a double click on an
		/// enabled option acts like pressing Next for whatever handles that message.
		/// </summary>
		public void OnOptionDoubleClick(OptionViewModel<ConnectionType> item)
		{
			// Just leave, connection type not available or not available
			if (WizardEventPublisher == null || item == null || item.IsOptionEnabled == false)
			{
				return;
			}

			// Here we should be ok, send the message really fast to simulate a move next
			WizardEventPublisher.Publish(new DbConnectionWizardMessage(this, DbConnectionWizardMessageType.MoveNext));
		}
		#endregion


		#region Private Methods
		/// <summary>
		/// Builds the options in display order. SAP IDoc is offered only when the client supports
		/// it. DB2 and Informix are listed but disabled unless their client software is reported as
		/// installed.
		/// </summary>
		private void InitializeConnectionTypes()
		{
			#region Create Option View models
			List<OptionViewModel<ConnectionType>> items = new List<OptionViewModel<ConnectionType>>();
			items.Add(CreateOption(ConnectionType.Text, true));
			items.Add(CreateOption(ConnectionType.AccessDatabase, true));
			items.Add(CreateOption(ConnectionType.Excel, true));
			items.Add(CreateOption(ConnectionType.OracleDb, true));
			items.Add(CreateOption(ConnectionType.SqlServer, true));
			if (ConnectionOptions.ClientSupportsSAP)
			{
				items.Add(CreateOption(ConnectionType.SapIDoc, true));
			}
			items.Add(CreateOption(ConnectionType.DB2, DB2DatabaseInterface.IsDB2Installed));
			items.Add(CreateOption(ConnectionType.InformixDb, InformixDatabaseInterface.IsInformixInstalled));
			items.Add(CreateOption(ConnectionType.OleDb, true));
			items.Add(CreateOption(ConnectionType.OdbcDriver, true));
			#endregion

			foreach (OptionViewModel<ConnectionType> item in items)
			{
				// The handler is attached before the stored type is preselected, so that
				// preselection, if it raises PropertyChanged, also goes through OnOptionSelected
				// and sets SelectedConnectionType.
				item.PropertyChanged += new PropertyChangedEventHandler(OnOptionSelected);
				if (item.OptionValue == ConnectionOptions.SelectedConnectionType)
				{
					item.IsSelected = true;
					this.CanMoveNext = true;
				}
			}

			// Clearing first replaces the contents, so a repeated initialization does not
			// duplicate entries.
			this.ConnectionTypes.Clear();
			this.ConnectionTypes.AddRange(items);
		}

		private OptionViewModel<ConnectionType> CreateOption(ConnectionType typeOfConnection, bool enable)
		{
			string description = DatabaseConfigurationHelper.GetConnectionTypeDescription(typeOfConnection);

			var option = new OptionViewModel<ConnectionType>(DatabaseConfigurationHelper.GetConnectionTypeName(typeOfConnection), typeOfConnection, enable);
			option.Description = description;

			return option;
		}

		/// <summary>
		/// Maps the stored type to its connection page. Access, Excel and OLE DB also need ACE or
		/// Jet support from the schema engine; without it the driver-not-found page gets
		/// type-specific text. For example, Excel without ACE/Jet gets the Excel title and message.
		/// </summary>
		private void SetNextPageForConnection()
		{
			switch (ConnectionOptions.SelectedConnectionType)
			{
				case ConnectionType.AccessDatabase:
					if (this.SchemaEngine.HasAceOrJetSupport())
					{
						this.SetNextPage<AccessConnectionPageViewModel>(this);
					}
					else
					{
						this.SetNextPageDriverNotFound(Properties.Resources.AccessDriverNotFoundPage_Title, Properties.Resources.AccessDriverNotFoundMessage);
					}
					break;

				case ConnectionType.DB2:
					this.SetNextPage<DB2ConnectionPageViewModel>(this);
					break;

				case ConnectionType.Excel:
					if (this.SchemaEngine.HasAceOrJetSupport())
					{
						this.SetNextPage<ExcelConnectionPageViewModel>(this);
					}
					else
					{
						this.SetNextPageDriverNotFound(Properties.Resources.ExcelDriverNotFoundPage_Title, Properties.Resources.ExcelDriverNotFoundMessage);
					}
					break;

				case ConnectionType.InformixDb:
					this.SetNextPage<InformixConnectionPageViewModel>(this);
					break;

				case ConnectionType.OleDb:
					if (this.SchemaEngine.HasAceOrJetSupport())
					{
						this.SetNextPage<OleDbSelectionPageViewModel>(this);
					}
					else
					{
						this.SetNextPageDriverNotFound(Properties.Resources.OLEDBDriverNotFoundPage_Title, Properties.Resources.OLEDBDriverNotFoundMessage);
					}
					break;

				case ConnectionType.OdbcDriver:
					this.SetNextPage<ODBCSelectionPageViewModel>(this);
					break;

				case ConnectionType.OracleDb:
					this.SetNextPage<OracleConnectionPageViewModel>(this);
					break;

				case ConnectionType.SapIDoc:
					this.SetNextPage<SAPIDocConnectionPageViewModel>(this);
					break;

                case ConnectionType.SqlServer:
                    this.SetNextPage<SqlServerConnectionPageViewModel>(this);
                    break;

				case ConnectionType.Text:
					this.SetNextPage<TextConnectionPageViewModel>(this);
					break;

				default:
					// Reached for a type with no page mapping; the next page is left unchanged.
					_log.Assert("connection type not handled");
					break;
			}
		}

		private void SetNextPageDriverNotFound(string pageTitle, string errorMessage)
		{
			this.SetNextPage<DriverNotFoundPageViewModel>(this);

			// Reads base.NextPage rather than this.NextPage, because the override would rerun the
			// selection and this mapping and call back into this method without end. If another
			// page type is set, the cast yields null and no text is assigned.
			DriverNotFoundPageViewModel page = base.NextPage as DriverNotFoundPageViewModel;

			if (page == null)
			{
				return;
			}

			page.DisplayName = pageTitle;
			page.DriverNotFoundMessage = errorMessage;
		}
		#endregion


		#region Public Properties
		public RangeObservableCollection<OptionViewModel<ConnectionType>> ConnectionTypes
		{
			get;
			private set;
		}

		public OptionViewModel<ConnectionType> SelectedConnectionType
		{
			get { return _selectedConnectionType; }
			set { SetProperty(ref _selectedConnectionType, value, () => SelectedConnectionType); }
		}

		/// <summary>
		/// Gets whether this transition is valid.
		/// </summary>
		public bool IsTransitionValid
		{
			get;
			private set;
		}
		#endregion


		#region Member Variables
		private OptionViewModel<ConnectionType> _selectedConnectionType;
		private static Log _log = new Log();
		#endregion
	}
}
