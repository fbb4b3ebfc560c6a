using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using Seagull.WizardFramework;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;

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
		/// Opens the connection; when it fails, says why.
		/// </summary>
		public IEnumerable<IResult> ValidateTransition()
		{
			IsTransitionValid = false;
			yield return BusyLoader.Show(Resources.ConnectingText);
			Exception error = null;
			Task<bool> test = Task<bool>.Factory.StartNew(() => SchemaEngine.TestConnection(Connection, out error, false));
			yield return new TaskResult(test);
			yield return BusyLoader.Hide();
			IsTransitionValid = test.Result;
			if (!IsTransitionValid)
			{
				WizardMessageBox.Initialize(MessageBoxButton.OK, Resources.RecordSetConnectionError, string.Format(Resources.ConnectionError, error == null ? string.Empty : error.Message));
				yield return ShowDialog.Of<IWizardMessageBox>();
			}
		}
	}

	/// <summary>
	/// The text file page: the file to read (its delimiters and header as the text file client reads them).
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
			base.OnActivate();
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
		/// The file data source's path (the view's file name box).
		/// </summary>
		public string FileNameControl
		{
			get { return ((System.Data.Odbc.OdbcConnectionStringBuilder)((ConnectionDescriptorBase)Connection).Builder).ContainsKey("FILEDSN") ? (string)((ConnectionDescriptorBase)Connection).Builder["FILEDSN"] : null; }
			set
			{
				ConnectionString = "FILEDSN=" + value;
				NotifyOfPropertyChange("FileNameControl");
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
	}
}
