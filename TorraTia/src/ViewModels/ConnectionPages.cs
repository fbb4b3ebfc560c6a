using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using Caliburn.Micro;
using TorraTia.Components.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;

namespace TorraTia.ViewModels
{
	/// <summary>
	/// A page of a connection to a file (Access, Excel, UDL, SAP IDoc): the file's path.
	/// </summary>
	internal abstract class FileConnectionPageViewModelBase<TViewModel> : ConnectionPageViewModelBase<TViewModel>
		where TViewModel : FileConnectionPageViewModelBase<TViewModel>
	{
		private readonly string _openTitle;
		private readonly string _openFilter;
		private string _folder;

		protected FileConnectionPageViewModelBase(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher, string title, string openTitle, string openFilter)
			: base(options, engine, eventPublisher)
		{
			DisplayName = title;
			_openTitle = openTitle;
			_openFilter = openFilter;
		}

		/// <summary>
		/// The file's path (the view's file name box).
		/// </summary>
		public string FileNameControl
		{
			get { return ((IFileBasedConnectionDescriptor)Connection).PathName; }
			set
			{
				((IFileBasedConnectionDescriptor)Connection).PathName = value;
				NotifyOfPropertyChange("FileNameControl");
				CanMoveNext = IsPageComplete();
			}
		}

		public void Browse()
		{
			string fileName = TorraTia.Utility.DatabaseConfigurationHelper.GetOpenFileName(_openTitle, string.Empty, _openFilter, false, ref _folder);
			if (fileName != null)
			{
				FileNameControl = fileName;
			}
		}

		protected override bool IsPageComplete()
		{
			return System.IO.File.Exists(FileNameControl);
		}
	}

	internal class AccessConnectionPageViewModel : FileConnectionPageViewModelBase<AccessConnectionPageViewModel>
	{
		public AccessConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.AccessPage_Title, Resources.OpenAccessFileTitle, Resources.OpenAccessFileFilter)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.AccessRecordSet; } }
	}

	internal class ExcelConnectionPageViewModel : FileConnectionPageViewModelBase<ExcelConnectionPageViewModel>
	{
		public ExcelConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.ExcelPage_Title, Resources.OpenExcelFileTitle, Resources.OpenExcelFileFilter)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.ExcelRecordSet; } }

		/// <summary>
		/// The connection's other settings (its Extended Properties: header row, mixed types ...), as the connection
		/// panel edits a server's.
		/// </summary>
		public void AdvancedSettings()
		{
			new DbConnectionPanelViewModel(Connection, SchemaEngine, null).AdvancedSettings();
			// its file may have been changed there
			FileNameControl = FileNameControl;
		}
	}

	internal class UDLConnectionPageViewModel : FileConnectionPageViewModelBase<UDLConnectionPageViewModel>
	{
		public UDLConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.UDLConnectionPage_Title, Resources.OpenUDLFile_Title, Resources.OpenUDLFileFilter)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.UDLRecordSet; } }
	}

	/// <summary>
	/// The SAP IDoc file page (offered only where SAP support is licensed): the IDoc type, of those the host
	/// defines, and the IDoc file read by the type's parser.
	/// </summary>
	internal class SAPIDocConnectionPageViewModel : FileConnectionPageViewModelBase<SAPIDocConnectionPageViewModel>
	{
		private SAPIDocTypeDefinition _selectedIDocType;

		public SAPIDocConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.SAPIDocOptionsPage_Title, Resources.OpenIDocFile_Title, Resources.OpenIDocFileFilter)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.SAPIDocRecordSet; } }

		public List<SAPIDocTypeDefinition> IDocTypes
		{
			get { return ConnectionOptions.SAPIDocTypeDefinitions; }
		}

		/// <summary>
		/// Choosing a type gives the connection its parser, and the type's IDoc file where none is given yet.
		/// </summary>
		public SAPIDocTypeDefinition SelectedIDocType
		{
			get { return _selectedIDocType; }
			set
			{
				_selectedIDocType = value;
				NotifyOfPropertyChange("SelectedIDocType");
				if (value == null)
				{
					return;
				}
				var connection = (SAPIDocFileConnectionDescriptor)Connection;
				connection.IDocDefinitionName = value.Name;
				connection.IDocType = value.IDocType;
				connection.ReleaseVersion = value.ReleaseVersion;
				connection.ParserFilePathName = value.ParserFile;
				FileNameControl = string.IsNullOrEmpty(FileNameControl) ? value.IDocFile : FileNameControl;
			}
		}

		protected override bool IsPageComplete()
		{
			return base.IsPageComplete() && !string.IsNullOrWhiteSpace(((ISAPIDocFileConnectionDescriptor)Connection).ParserFilePathName);
		}
	}

	/// <summary>
	/// A page of a connection to a database server: server, database and logon in its connection panel.
	/// </summary>
	internal abstract class ServerConnectionPageViewModelBase<TViewModel> : ConnectionPageViewModelBase<TViewModel>
		where TViewModel : ServerConnectionPageViewModelBase<TViewModel>
	{
		protected ServerConnectionPageViewModelBase(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher, string title)
			: base(options, engine, eventPublisher)
		{
			DisplayName = title;
		}

		public DbConnectionPanelViewModel ConnectionPanel { get; private set; }

		protected override void OnActivate()
		{
			ConnectionPanel = new DbConnectionPanelViewModel(Connection, SchemaEngine, IoC.Get<Seagull.Wpf.Mvvm.Services.INotification>());
			ConnectionPanel.PropertyChanged += (sender, e) => CanMoveNext = IsPageComplete();
			NotifyOfPropertyChange("ConnectionPanel");
			base.OnActivate();
		}

		protected override bool IsPageComplete()
		{
			return !string.IsNullOrWhiteSpace(Connection.DataSource) || !string.IsNullOrWhiteSpace(Connection.DatabaseName);
		}
	}

	internal class SqlServerConnectionPageViewModel : ServerConnectionPageViewModelBase<SqlServerConnectionPageViewModel>
	{
		public SqlServerConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.SqlServerPage_Title)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.SqlServerRecordSet; } }
	}

	internal class OracleConnectionPageViewModel : ServerConnectionPageViewModelBase<OracleConnectionPageViewModel>
	{
		public OracleConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.OraclePage_Title)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.OracleRecordSet; } }
	}

	internal class DB2ConnectionPageViewModel : ServerConnectionPageViewModelBase<DB2ConnectionPageViewModel>
	{
		public DB2ConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.DB2Page_Title)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.DB2RecordSet; } }
	}

	internal class InformixConnectionPageViewModel : ServerConnectionPageViewModelBase<InformixConnectionPageViewModel>
	{
		public InformixConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher, Resources.InformixPage_Title)
		{
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.InformixRecordSet; } }
	}

	/// <summary>
	/// The OLE DB page after the provider is chosen: the provider's connection string.
	/// </summary>
	internal class OleDbConnectionPageViewModel : ConnectionPageViewModelBase<OleDbConnectionPageViewModel>
	{
		public OleDbConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.OleDbConnectionPage_Title;
		}

		public string SelectOleDbProviderDescription
		{
			get { return Resources.OleDbConnectionPagePrompt; }
		}

		protected override RecordSetDescriptor PageRecordSet { get { return ConnectionOptions.OleDbRecordSet; } }

		public string ConnectionString
		{
			get { return Connection.ConnectionString; }
			set
			{
				Connection.ConnectionString = value;
				NotifyOfPropertyChange("ConnectionString");
				CanMoveNext = IsPageComplete();
			}
		}

		protected override bool IsPageComplete()
		{
			return !string.IsNullOrWhiteSpace(Connection.ConnectionString);
		}

		/// <summary>
		/// Once, when the page is first shown: the provider's Data Links dialog completes the connection string
		/// (where Windows' OLE DB service components are missing, the string is left to be typed).
		/// </summary>
		public void SetupConnectionIfNeeded()
		{
			if (_setUp)
			{
				return;
			}
			_setUp = true;
			SetupConnection();
		}

		/// <summary>
		/// The page's Setup Connection button: the dialog again.
		/// </summary>
		public void SetupConnection()
		{
			try
			{
				string connectionString = TorraTia.DataAccess.DbSchemaProviderOleDb.GetConnectionStringFromMSDataLinkPropertiesDialog(System.IntPtr.Zero, Connection.ConnectionString);
				if (!string.IsNullOrEmpty(connectionString))
				{
					ConnectionString = connectionString;
				}
			}
			catch (System.Exception)
			{
			}
		}

		private bool _setUp;
	}

	/// <summary>
	/// The first OLE DB page: the providers installed (OLE DB's enumerator, Windows only; none elsewhere).
	/// </summary>
	internal class OleDbSelectionPageViewModel : DbWizardPageViewModelBase<OleDbSelectionPageViewModel>
	{
		private string _selectedProvider;

		public OleDbSelectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.OleDbSelectionPage_Title;
		}

		public string SelectOleDbProviderDescription
		{
			get { return Resources.OleDbSelectionPagePrompt; }
		}

		public List<string> ProviderList { get; private set; }

		public string SelectedProviderList
		{
			get { return _selectedProvider; }
			set
			{
				if (SetProperty(ref _selectedProvider, value, () => SelectedProviderList))
				{
					ConnectionOptions.OleDbRecordSet.Connection.ConnectionString = "Provider=" + value;
					SetNextPage<OleDbConnectionPageViewModel>(this);
					CanMoveNext = value != null;
				}
			}
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			try
			{
				ProviderList = new OleDbEnumerator().GetElements().Rows.Cast<System.Data.DataRow>().Select(row => (string)row["SOURCES_NAME"]).ToList();
			}
			catch (System.Exception)
			{
				ProviderList = new List<string>();
			}
		}
	}
}
