/*
 * Wraps an IntegrationFile model for display, exposing its name, description, status and path, and
 * forwarding start and stop to its IntegrationCollection. It takes the event aggregator from IoC
 * and subscribes at construction and on activation, then unsubscribes on deactivation. A
 * NotifyParentCollectionPropertyChangeMessage re-raises change notification for the property it
 * names. Remove publishes a RemoveIntegrationFileMessage carrying this view model for a subscriber
 * to handle.
 */
using System.IO;
using Caliburn.Micro;
using Ninject;
using Seagull.Framework.Logging;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.ViewModels.Messages;
using Seagull.Wpf;

namespace Seagull.IntegrationUI.Management.ViewModels
{
	public class IntegrationFileViewModel : Screen, IHandle<NotifyParentCollectionPropertyChangeMessage>
	{
		private readonly IEventAggregator _eventAggregator;
		private static Log _log = new Log();

		[Inject]
		public IntegrationFileViewModel(IntegrationFile integrationFile)
		{
			_eventAggregator = IoC.Get<IEventAggregator>();
			IntegrationFile = integrationFile;
			_eventAggregator.Subscribe(this);
			// IntegrationCollectionViewModel is still null here, so a child view model is built
			// whenever the file has a collection.
			if (IntegrationCollectionViewModel == null && IntegrationFile != null && IntegrationFile.IntegrationCollection != null)
			{
				IntegrationCollectionViewModel = new IntegrationCollectionViewModel();
				IntegrationCollectionViewModel.IntegrationCollection = IntegrationFile.IntegrationCollection;
			}
		}

		#region Properties

		public IntegrationFile IntegrationFile { get; set; }

		private IntegrationCollection IntegrationCollection
		{
			get
			{
				if (IntegrationFile == null) return null;
				return IntegrationFile.IntegrationCollection;
			}
		}

		public IntegrationServiceClient ServiceClient { get; set; }

		public string Name
		{
			get
			{
				// Falls back to the source file name without its extension, so "C:\cfg\Orders.xml"
				// shows as "Orders".
				if (string.IsNullOrWhiteSpace(IntegrationFile.Name)) return Path.GetFileNameWithoutExtension(SourcePath);
				return IntegrationFile.Name;
			}
		}

		public string Description
		{
			get { return IntegrationFile.Description; }
		}

		public string Status
		{
			get { return IntegrationFile.Status; }
		}

		public string SourcePath
		{
			get { return IntegrationFile.SourcePath; }
		}

		/// <summary>
		/// Is false when there is no file or collection, so the action stays disabled instead of
		/// failing.
		/// </summary>
		public bool CanStart
		{
			get
			{
				if (IntegrationCollection == null) return false;
				return IntegrationCollection.CanStart;
			}
		}

		public bool CanStop
		{
			get
			{
				if (IntegrationCollection == null) return false;
				return IntegrationCollection.CanStop;
			}
		}

		public IntegrationCollectionViewModel IntegrationCollectionViewModel { get; set; }

		public bool IsInTest
		{
			get { return IntegrationFile.IsTestInstance; }
		}

		#endregion

		#region Public Methods

		public void Start()
		{
			BusyCursor.Wait();
			if (IntegrationCollection != null) IntegrationCollection.Start();
		}

		public void Stop()
		{
			BusyCursor.Wait();

			if (IntegrationCollection != null) IntegrationCollection.Stop();
		}

		public void Remove()
		{
			if (_eventAggregator != null)
			{
				_eventAggregator.Publish(new RemoveIntegrationFileMessage(this));
			}
		}

		public void RefreshConnection()
		{
			if (IntegrationCollectionViewModel != null)
			{
				IntegrationCollectionViewModel.RefreshConnection();
			}
		}

		#endregion

		#region IHandle<NotifyParentCollectionPropertyChangeMessage>

		public void Handle(NotifyParentCollectionPropertyChangeMessage message)
		{
			if (message == null) return;
			// The message carries only a property name, so each subscribed file view model raises
			// a change for that property.
			NotifyOfPropertyChange(message.PropertyName);
		}

		#endregion

		#region Protected Methods

		protected override void OnActivate()
		{
			_eventAggregator.Subscribe(this);
			base.OnActivate();
		}

		protected override void OnDeactivate(bool close)
		{
			_eventAggregator.Unsubscribe(this);
			base.OnDeactivate(close);
		}

		#endregion
	}
}
