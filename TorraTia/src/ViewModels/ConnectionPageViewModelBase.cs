using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Seagull.Data.TextFileClient;
using Seagull.WizardFramework;
using TorraTia.Components.ViewModels;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;
using TorraTia.Utility;
using Seagull.Wpf.Mvvm;

namespace TorraTia.ViewModels
{
	/// <summary>
	/// A page that sets up the connection of one type: it edits the wizard's record set of that type, which becomes
	/// the chosen one, and is left only once the connection opens; then its tables are loaded for the SQL page.
	/// </summary>
	internal abstract class ConnectionPageViewModelBase<TViewModel> : DbWizardPageViewModelBase<TViewModel>, IValidateTransition
		where TViewModel : ConnectionPageViewModelBase<TViewModel>
	{
		protected ConnectionPageViewModelBase(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
		}

		/// <summary>
		/// The wizard's record set of this page's connection type.
		/// </summary>
		protected abstract RecordSetDescriptor PageRecordSet { get; }

		public IDatabaseConnectionDescriptor Connection
		{
			get { return PageRecordSet.Connection; }
		}

		public bool IsTransitionValid { get; private set; }

		/// <summary>
		/// Whether the connection opened, when the page last tried it (null before).
		/// </summary>
		public StatusMessageViewModel StatusIndicator
		{
			get { return _statusIndicator; }
			private set { SetProperty(ref _statusIndicator, value, () => StatusIndicator); }
		}

		private StatusMessageViewModel _statusIndicator;

		public override IWizardPage NextPage
		{
			get
			{
				if (base.NextPage == null)
				{
					SetNextPage<SqlTypePageViewModel>(this);
				}
				return base.NextPage;
			}
		}

		protected override void OnActivate()
		{
			base.OnActivate();
			ConnectionOptions.SelectedRecordSet = PageRecordSet;
			CanMoveNext = IsPageComplete();
		}

		/// <summary>
		/// Whether what the page asks for has been given (a file name, a data source ...).
		/// </summary>
		protected abstract bool IsPageComplete();

		/// <summary>
		/// Whether leaving the page opens the connection; a page followed by more of the connection's settings (the
		/// text file's format and column widths) leaves that to the last of them.
		/// </summary>
		protected virtual bool OpensConnection
		{
			get { return true; }
		}

		/// <summary>
		/// Opens the connection; when it fails, says why.
		/// </summary>
		public IEnumerable<IResult> ValidateTransition()
		{
			IsTransitionValid = !OpensConnection;
			if (IsTransitionValid)
			{
				yield break;
			}
			BusyIndicator.Message = Resources.ConnectingText;
			BusyIndicator.ShowBusy = true;
			yield return BusyLoader.Show(Resources.ConnectingText);
			Exception error = null;
			Task<bool> test = Task<bool>.Factory.StartNew(() => SchemaEngine.TestConnection(Connection, out error, false));
			yield return new TaskResult(test);
			yield return BusyLoader.Hide();
			BusyIndicator.ShowBusy = false;
			IsTransitionValid = test.Result;
			string failure = string.Format(Resources.ConnectionError, error == null ? string.Empty : error.Message);
			StatusIndicator = IsTransitionValid ? new StatusMessageViewModel(ImageLocator.ImagePath + "Check.png", Resources.ConnectionPassed)
				: new StatusMessageViewModel(ImageLocator.ImagePath + "Error.png", failure);
			if (!IsTransitionValid)
			{
				yield return ShowError(Resources.RecordSetConnectionError, failure);
			}
		}
	}

	/// <summary>
	/// The text file page: the file to read; its format comes next.
	/// </summary>
	internal class TextConnectionPageViewModel : ConnectionPageViewModelBase<TextConnectionPageViewModel>
	{
		public TextConnectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.TextConnectionPage_Title;
		}

		protected override RecordSetDescriptor PageRecordSet
		{
			get { return ConnectionOptions.TextFileRecordSet; }
		}

		/// <summary>
		/// A new text connection reads the file in the system's code page.
		/// </summary>
		protected override void OnActivate()
		{
			var text = (ITextFileConnectionDescriptor)Connection;
			if (text.CodePage == 0)
			{
				text.CodePage = System.Text.Encoding.Default.CodePage;
			}
			SetNextPage<TextFileFormatPageViewModel>(this);
			base.OnActivate();
		}

		protected override bool OpensConnection
		{
			get { return false; }
		}

		public string FileName
		{
			get { return ((ITextFileConnectionDescriptor)Connection).PathName; }
			set
			{
				((ITextFileConnectionDescriptor)Connection).PathName = value;
				NotifyOfPropertyChange("FileName");
				CanMoveNext = IsPageComplete();
			}
		}

		protected override bool IsPageComplete()
		{
			return System.IO.File.Exists(FileName);
		}
	}

	/// <summary>
	/// The text file's format: delimited (by which separator) or of fixed width, and whether its first record names
	/// the fields. A delimited file's connection opens when the page is left; a fixed-width one goes on to its widths.
	/// </summary>
	internal class TextFileFormatPageViewModel : ConnectionPageViewModelBase<TextFileFormatPageViewModel>
	{
		public TextFileFormatPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.TextFileFormatPage_Title;
			Delimitations = new List<OptionViewModel<DelimitationType>>
			{
				new OptionViewModel<DelimitationType>(Resources.SeparatorMixedQuoteComma, DelimitationType.MixedQuoteComma),
				new OptionViewModel<DelimitationType>(Resources.SeparatorQuoteComma, DelimitationType.QuoteComma),
				new OptionViewModel<DelimitationType>(Resources.SeparatorComma, DelimitationType.Comma),
				new OptionViewModel<DelimitationType>(Resources.SeparatorTab, DelimitationType.Tab),
				new OptionViewModel<DelimitationType>(Resources.SeparatorUserDefined, DelimitationType.UserDefined),
				new OptionViewModel<DelimitationType>(Resources.SeparatorFixedWidth, DelimitationType.FixedWidth),
			};
		}

		protected override RecordSetDescriptor PageRecordSet
		{
			get { return ConnectionOptions.TextFileRecordSet; }
		}

		private ITextFileConnectionDescriptor TextFile
		{
			get { return (ITextFileConnectionDescriptor)Connection; }
		}

		public List<OptionViewModel<DelimitationType>> Delimitations { get; private set; }

		public OptionViewModel<DelimitationType> SelectedDelimitation
		{
			get { return Delimitations.FirstOrDefault(option => option.Value == TextFile.Delimitation); }
			set
			{
				if (value != null)
				{
					TextFile.Delimitation = value.Value;
				}
				NotifyOfPropertyChange("SelectedDelimitation");
				CanMoveNext = IsPageComplete();
			}
		}

		/// <summary>
		/// The separator of a user defined delimitation.
		/// </summary>
		public string SeparatorString
		{
			get { return TextFile.SeparatorString; }
			set
			{
				TextFile.SeparatorString = value;
				NotifyOfPropertyChange("SeparatorString");
				CanMoveNext = IsPageComplete();
			}
		}

		public bool FirstRecordIsHeader
		{
			get { return TextFile.FirstRecordIsHeader; }
			set
			{
				TextFile.FirstRecordIsHeader = value;
				NotifyOfPropertyChange("FirstRecordIsHeader");
			}
		}

		/// <summary>
		/// The connection says whether its first record is the header as the page shows it (no, until checked).
		/// </summary>
		protected override void OnActivate()
		{
			TextFile.FirstRecordIsHeader = TextFile.FirstRecordIsHeader;
			base.OnActivate();
		}

		public override IWizardPage NextPage
		{
			get
			{
				if (TextFile.Delimitation == DelimitationType.FixedWidth)
					SetNextPage<TextColumnWidthsPageViewModel>(this);
				else
					SetNextPage<SqlTypePageViewModel>(this);
				return base.NextPage;
			}
		}

		protected override bool OpensConnection
		{
			get { return TextFile.Delimitation != DelimitationType.FixedWidth; }
		}

		protected override bool IsPageComplete()
		{
			return TextFile.Delimitation != DelimitationType.Unknown && (TextFile.Delimitation != DelimitationType.UserDefined || TextFile.SeparatorString != null);
		}
	}

	/// <summary>
	/// The column widths of a fixed-width text file, with a preview of the fields they cut; its connection opens
	/// when the page is left.
	/// </summary>
	internal class TextColumnWidthsPageViewModel : ConnectionPageViewModelBase<TextColumnWidthsPageViewModel>
	{
		private const int PreviewRowCount = 100;

		public TextColumnWidthsPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.TextColumnWidthsPage_Title;
			FileColumnPreviewPanel = new TextAndColumnPreviewViewModel();
		}

		protected override RecordSetDescriptor PageRecordSet
		{
			get { return ConnectionOptions.TextFileRecordSet; }
		}

		public ColumnWidthPanelViewModel ColumnWidthPanel { get; private set; }

		public TextAndColumnPreviewViewModel FileColumnPreviewPanel { get; private set; }

		protected override void OnActivate()
		{
			ColumnWidthPanel = new ColumnWidthPanelViewModel((ITextFileConnectionDescriptor)Connection);
			ColumnWidthPanel.PropertyChanged += (sender, e) =>
			{
				CanMoveNext = IsPageComplete();
				LoadPreview();
			};
			NotifyOfPropertyChange("ColumnWidthPanel");
			base.OnActivate();
			LoadPreview();
		}

		/// <summary>
		/// The first rows of the file, cut by the widths given (none, and why, until they are given or when the file
		/// can't be read).
		/// </summary>
		private void LoadPreview()
		{
			Exception error = null;
			System.Data.DataTable rows = IsPageComplete() ? SchemaEngine.GetPreviewData(Connection, null, PreviewRowCount, out error) : null;
			FileColumnPreviewPanel.PreviewData = rows == null ? null : rows.DefaultView;
			FileColumnPreviewPanel.HasPreviewData = rows != null;
			FileColumnPreviewPanel.HasNoPreviewData = rows == null;
			FileColumnPreviewPanel.ErrorMessage = error == null ? Resources.NoPreviewAvailableText : error.Message;
		}

		protected override bool IsPageComplete()
		{
			return ((ITextFileConnectionDescriptor)Connection).FieldWidth.Count > 0;
		}
	}

	/// <summary>
	/// The ODBC page: a data source (DSN) or a file data source (FILEDSN), or a driver connection string.
	/// </summary>
	internal class ODBCSelectionPageViewModel : ConnectionPageViewModelBase<ODBCSelectionPageViewModel>
	{
		public ODBCSelectionPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
			DisplayName = Resources.ODBCSelectionPage_Title;
		}

		protected override RecordSetDescriptor PageRecordSet
		{
			get { return ConnectionOptions.ODBCRecordSet; }
		}

		private string _folder;
		private string _fileName;
		private bool _fileDataSource;
		private List<OptionViewModel<string>> _dataSourceList;
		private OptionViewModel<string> _selectedDataSource;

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

		/// <summary>
		/// The data sources (DSN) of the user and of the system, by name and type.
		/// </summary>
		public List<OptionViewModel<string>> DataSourceList
		{
			get { return _dataSourceList ?? (_dataSourceList = ReadDataSources()); }
		}

		/// <summary>
		/// Choosing a data source connects by it.
		/// </summary>
		public OptionViewModel<string> SelectedDataSource
		{
			get { return _selectedDataSource; }
			set
			{
				_selectedDataSource = value;
				NotifyOfPropertyChange("SelectedDataSource");
				DataSource = true;
			}
		}

		/// <summary>
		/// Whether the connection is by the data source chosen in the list (else by the file data source).
		/// </summary>
		public bool DataSource
		{
			get { return !_fileDataSource; }
			set { FileDataSource = !value; }
		}

		public bool FileDataSource
		{
			get { return _fileDataSource; }
			set
			{
				_fileDataSource = value;
				NotifyOfPropertyChange("DataSource");
				NotifyOfPropertyChange("FileDataSource");
				if (value)
					ConnectionString = _fileName == null ? null : "FILEDSN=" + _fileName;
				else
					ConnectionString = _selectedDataSource == null ? null : "DSN=" + _selectedDataSource.Value;
			}
		}

		/// <summary>
		/// The file data source's path (the view's file name box); giving one connects by it.
		/// </summary>
		public string FileNameControl
		{
			get { return _fileName; }
			set
			{
				_fileName = value;
				NotifyOfPropertyChange("FileNameControl");
				FileDataSource = true;
			}
		}

		public void Browse()
		{
			string fileName = TorraTia.Utility.DatabaseConfigurationHelper.GetOpenFileName(Resources.ODBCSelectionPage_Title, "*.dsn", "File DSN (*.dsn)|*.dsn", false, ref _folder);
			if (fileName != null)
			{
				FileNameControl = fileName;
			}
		}

		/// <summary>
		/// A connection by a file data source shows its file.
		/// </summary>
		protected override void OnActivate()
		{
			DbConnectionStringBuilder builder = Connection.Builder;
			_fileDataSource = builder.ContainsKey("FILEDSN");
			_fileName = _fileDataSource ? (string)builder["FILEDSN"] : _fileName;
			base.OnActivate();
		}

		/// <summary>
		/// The driver manager's data sources, of the user first, then of the system (none where it can't be loaded).
		/// </summary>
		private static List<OptionViewModel<string>> ReadDataSources()
		{
			var sources = new List<OptionViewModel<string>>();
			IntPtr environment;
			try
			{
				if (SQLAllocHandle(SQL_HANDLE_ENV, IntPtr.Zero, out environment) != 0)
					return sources;
			}
			catch (Exception)
			{
				return sources;
			}
			SQLSetEnvAttr(environment, SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0);
			foreach (ushort first in new[] { SQL_FETCH_FIRST_USER, SQL_FETCH_FIRST_SYSTEM })
			{
				var name = new StringBuilder(256);
				var description = new StringBuilder(256);
				short length;
				// until it answers neither SQL_SUCCESS (0) nor SQL_SUCCESS_WITH_INFO (1)
				for (ushort direction = first; (ushort)SQLDataSources(environment, direction, name, 256, out length, description, 256, out length) <= 1; direction = SQL_FETCH_NEXT)
				{
					sources.Add(new OptionViewModel<string>(name.ToString(), name.ToString(), true, first == SQL_FETCH_FIRST_USER ? Resources.ODBC_Type_User : Resources.ODBC_Type_System));
				}
			}
			SQLFreeHandle(SQL_HANDLE_ENV, environment);
			return sources;
		}

		private const short SQL_HANDLE_ENV = 1;
		private const int SQL_ATTR_ODBC_VERSION = 200;
		private const int SQL_OV_ODBC3 = 3;
		private const ushort SQL_FETCH_NEXT = 1;
		private const ushort SQL_FETCH_FIRST_USER = 31;
		private const ushort SQL_FETCH_FIRST_SYSTEM = 32;

		[DllImport("odbc32.dll")]
		private static extern short SQLAllocHandle(short handleType, IntPtr inputHandle, out IntPtr outputHandle);

		[DllImport("odbc32.dll")]
		private static extern short SQLSetEnvAttr(IntPtr environment, int attribute, IntPtr value, int length);

		[DllImport("odbc32.dll")]
		private static extern short SQLDataSources(IntPtr environment, ushort direction, StringBuilder name, short nameSize, out short nameLength, StringBuilder description, short descriptionSize, out short descriptionLength);

		[DllImport("odbc32.dll")]
		private static extern short SQLFreeHandle(short handleType, IntPtr handle);

		protected override bool IsPageComplete()
		{
			return !string.IsNullOrWhiteSpace(Connection.ConnectionString);
		}
	}

	/// <summary>
	/// Says that the driver a connection type needs is not installed; the wizard goes no further from it.
	/// </summary>
	internal class DriverNotFoundPageViewModel : DbWizardPageViewModelBase<DriverNotFoundPageViewModel>
	{
		private string _driverNotFoundMessage;

		public DriverNotFoundPageViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IEventAggregator eventPublisher)
			: base(options, engine, eventPublisher)
		{
		}

		public string DriverNotFoundMessage
		{
			get { return _driverNotFoundMessage; }
			set { SetProperty(ref _driverNotFoundMessage, value, () => DriverNotFoundMessage); }
		}

		/// <summary>
		/// The warning of the driver's bitness this program runs in (32-bit here, else 64-bit).
		/// </summary>
		public string DatabaseDriver32BitWarning
		{
			get { return Environment.Is64BitProcess ? null : Resources.DatabaseDriver32BitWarning; }
		}

		public string DatabaseDriver64BitWarning
		{
			get { return Environment.Is64BitProcess ? Resources.DatabaseDriver64BitWarning : null; }
		}
	}
}
