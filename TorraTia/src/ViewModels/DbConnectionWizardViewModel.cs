using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Interop;
using Caliburn.Micro;
using Ninject;
using Seagull.Data.Core;
using Seagull.WizardFramework;
using Seagull.Wpf.Settings;
using TorraTia.DataAccess;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Wizard.Model;

namespace TorraTia.ViewModels
{
	/// <summary>
	/// The new-connection wizard: shows its pages in turn (the connection type first, or straight the page of a
	/// chosen type), checks a page before leaving it, and on Finish leaves the record set it built in
	/// ConnectionOptions.SelectedRecordSet.
	/// </summary>
	internal class DbConnectionWizardViewModel : Conductor<IWizardPage>, IWizardController, IHandle<DbConnectionWizardMessage>
	{
		private readonly IWindowManager _windowManager;
		private readonly IEventAggregator _eventPublisher;
		private readonly ISchemaEngine _schemaEngine;
		private readonly Stack<IWizardPage> _visited = new Stack<IWizardPage>();

		[Inject]
		public DbConnectionWizardViewModel(IDatabaseWizardOptions options, ISchemaEngine engine, IWindowManager windowManager, IEventAggregator eventPublisher)
		{
			ConnectionOptions = options;
			_schemaEngine = engine;
			_windowManager = windowManager;
			_eventPublisher = eventPublisher;
			DisplayName = Properties.Resources.DbConnectionWizardLibDialog_Title;
		}

		public IDatabaseWizardOptions ConnectionOptions { get; private set; }

		public IWpfWindowSettingService SettingService { get; set; }

		public NavigateDirection Direction { get; private set; }

		public bool ClientSupportsSAP
		{
			get { return ConnectionOptions.ClientSupportsSAP; }
			set { ConnectionOptions.ClientSupportsSAP = value; }
		}

		public List<SAPIDocTypeDefinition> SAPIDocTypeDefinitions
		{
			get { return ConnectionOptions.SAPIDocTypeDefinitions; }
			set { ConnectionOptions.SAPIDocTypeDefinitions = value; }
		}

		public EditSAPIDocTypesEventHandler SAPTypeEditHandler
		{
			get { return ConnectionOptions.SAPTypeEditHandler; }
			set { ConnectionOptions.SAPTypeEditHandler = value; }
		}

		public ListSAPIDocSegmentDescriptionsHandler SAPMasterDescriptionsHandler
		{
			get { return ConnectionOptions.SAPMasterDescriptionsHandler; }
			set { ConnectionOptions.SAPMasterDescriptionsHandler = value; }
		}

		public string SAPFileLocation
		{
			get { return ConnectionOptions.SAPFileLocation; }
			set { ConnectionOptions.SAPFileLocation = value; }
		}

		public string DatabaseConnectionsPath
		{
			get { return ConnectionOptions.DatabaseConnectionsPath; }
			set { ConnectionOptions.DatabaseConnectionsPath = value; }
		}

		public bool CanMovePrevious
		{
			get { return _visited.Count > 0; }
		}

		public bool CanMoveNext
		{
			get { return ActiveItem != null && ActiveItem.CanMoveNext; }
		}

		public bool CanFinish
		{
			get { return ActiveItem != null && ActiveItem.CanFinish; }
		}

		/// <summary>
		/// Shows the wizard as a dialog owned by the owner window; recordSet, when given, is the record set to edit
		/// or replace. True when the user finished it.
		/// </summary>
		public bool ShowDialog(WizardRunMode runMode, IntPtr owner, RecordSetDescriptor recordSet = null)
		{
			ConnectionOptions.RunMode = runMode;
			if (!ConnectionOptions.PreservePreviousValues())
			{
				ConnectionOptions.Reset();
			}
			if (recordSet != null)
			{
				ConnectionOptions.SelectedRecordSet = recordSet;
				if (recordSet.Connection != null)
				{
					ConnectionOptions.SelectedConnectionType = recordSet.Connection.DbConnectionType;
				}
			}

			IWizardPage firstPage = runMode == WizardRunMode.NewConnection
				? IoC.Get<DbConnectionTypePageViewModel>()
				: ConfigurationScreenFactory.GetWizardPage(ConnectionOptions.SelectedConnectionType);
			_visited.Clear();
			Direction = NavigateDirection.Forward;
			ShowPage(firstPage);

			_eventPublisher.Subscribe(this);
			try
			{
				var settings = new Dictionary<string, object> { { "ResizeMode", ResizeMode.CanResizeWithGrip }, { "ShowInTaskbar", false } };
				return _windowManager.ShowDialog(this, null, settings) == true;
			}
			finally
			{
				_eventPublisher.Unsubscribe(this);
			}
		}

		/// <summary>
		/// The setup XML of the record set the wizard built.
		/// </summary>
		public string GenerateDatabaseSetupDataXml()
		{
			Exception exception;
			return new DbDataTransformer(_schemaEngine).RecordSetDescriptorToSetupDataXml(ConnectionOptions.SelectedRecordSet, out exception);
		}

		public void MoveNext()
		{
			LeavePage(() =>
			{
				IWizardPage next = ActiveItem.NextPage;
				if (next != null)
				{
					_visited.Push(ActiveItem);
					Direction = NavigateDirection.Forward;
					ShowPage(next);
				}
			});
		}

		public void MovePrevious()
		{
			if (_visited.Count > 0)
			{
				Direction = NavigateDirection.Backward;
				ShowPage(_visited.Pop());
			}
		}

		public void Finish()
		{
			LeavePage(() => TryClose(true));
		}

		public void Cancel()
		{
			TryClose(false);
		}

		public void Handle(DbConnectionWizardMessage message)
		{
			switch (message.MessageType)
			{
				case DbConnectionWizardMessageType.MoveNext:
					if (CanMoveNext) MoveNext();
					break;
				case DbConnectionWizardMessageType.MovePrevious:
					MovePrevious();
					break;
				case DbConnectionWizardMessageType.Finish:
					if (CanFinish) Finish();
					break;
				case DbConnectionWizardMessageType.Cancel:
					Cancel();
					break;
			}
		}

		protected override void OnViewAttached(object view, object context)
		{
			base.OnViewAttached(view, context);
			var window = view as Window;
			if (window != null && SettingService != null)
			{
				window.InitializeSizeAndPosition(SettingService);
				window.Closing += (sender, e) => window.SaveSizeAndPosition(SettingService);
			}
		}

		/// <summary>
		/// Runs the active page's checks, if it has any, and goes on when they pass.
		/// </summary>
		private void LeavePage(System.Action goOn)
		{
			var validating = ActiveItem as IValidateTransition;
			if (validating == null)
			{
				goOn();
				return;
			}
			StepRunner.Run(validating.ValidateTransition(), validating, () =>
			{
				if (validating.IsTransitionValid)
				{
					goOn();
				}
			});
		}

		private void ShowPage(IWizardPage page)
		{
			if (ActiveItem != null)
			{
				ActiveItem.PropertyChanged -= OnPagePropertyChanged;
			}
			ActivateItem(page);
			if (page != null)
			{
				page.PropertyChanged += OnPagePropertyChanged;
			}
			NotifyOfPropertyChange("CanMoveNext");
			NotifyOfPropertyChange("CanFinish");
			NotifyOfPropertyChange("CanMovePrevious");
		}

		private void OnPagePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CanMoveNext" || e.PropertyName == "CanFinish")
			{
				NotifyOfPropertyChange(e.PropertyName);
			}
		}
	}
}
