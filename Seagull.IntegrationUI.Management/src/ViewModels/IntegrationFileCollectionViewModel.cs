/*
 * Exposes an IntegrationFileCollection model as a list of IntegrationFileViewModel items, tracks
 * the selected file, and offers Load, Remove, Reload and RefreshConnection with matching Can
 * flags. Initialize builds the wrapper list once, and its LinkedBindableCollection indexer maps a
 * model item to its view model and back. Each selection change is pushed into the model's
 * ActiveItem and followed by NotifyControls, which re-raises change notices for the Can flags and
 * the selection. Aggregator messages drive the rest: a remove request deletes the file and
 * publishes a deletion notice, and a performance request swaps one shared IntegrationViewModel and
 * its timer to the new integration.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using Caliburn.Micro;

using Ninject;

using Seagull.Framework.Logging;
using Seagull.IntegrationUI.Messaging;
using Seagull.IntegrationUI.Management.Commands;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.Models.Interfaces;
using Seagull.IntegrationUI.Management.Utilities;
using Seagull.IntegrationUI.Management.ViewModels.Interfaces;
using Seagull.IntegrationUI.Management.ViewModels.Messages;
using Seagull.Librarian.LocationSetup;
using Seagull.Wpf.Mvvm;
using Seagull.Wpf.Mvvm.Services;
using Seagull.Wpf.Mvvm.ViewModel;

namespace Seagull.IntegrationUI.Management.ViewModels
{
  public class IntegrationFileCollectionViewModel : Screen, ICollectionViewModel,
    IHandle<RemoveIntegrationFileMessage>, IHandle<ShowIntegrationPerformanceViewMessage>
  {
    private static Log _log = new Log();

    private readonly IKernel _kernel;
    private readonly IEventAggregator _eventAggregator;
    private readonly DotNetLocationManager _folderLocationManager = new DotNetLocationManager();
    private readonly INotification _notification;
    private LinkedBindableCollection<IntegrationFileViewModel, IntegrationFile> _integrationFileViewModels;
    private IntegrationFileCollection _integrationFileCollection;
    private IntegrationFileDialog _fileDialog;
    private IntegrationFileViewModel _selectedIntegrationFileViewModel;
    private IntegrationViewModel _selectedIntegrationViewModel;
    /// <summary>
    /// Set true after a Load that returns a file, a Remove that gets past its null check, and a
    /// Reload that succeeds. It is accessed only through the locked SkipRefresh property.
    /// </summary>
    private bool _skipRefresh;
    private object _refreshConnectionLock = new object();
    private object _skipRefreshLock = new object();

    [Inject]
    public IntegrationFileCollectionViewModel(IntegrationFileCollection integrationFileCollection)
    {
      // Services come from Caliburn's static IoC locator; only the collection arrives through the
      // constructor.
      _kernel = Caliburn.Micro.IoC.Get<IKernel>();
      _eventAggregator = Caliburn.Micro.IoC.Get<IEventAggregator>();
      _notification = Caliburn.Micro.IoC.Get<INotification>();
      _fileDialog = Caliburn.Micro.IoC.Get<IntegrationFileDialog>();

      // A null collection leaves the wrapper list unbuilt until a later ModelCollection assignment
      // supplies one.
      Initialize(integrationFileCollection);

      if (_eventAggregator != null)
      {
        _eventAggregator.Subscribe(this);
      }
    }

    #region Properties
    /// <summary>
    /// Allows access to the IntegrationFileCollection Model object.
    /// </summary>
    public IModelCollection ModelCollection
    {
      get
      {
        return _integrationFileViewModels.Source as IModelCollection;
      }
      set
      {
        // Values of any other type are ignored without notice.
        if (!(value is IntegrationFileCollection))
        {
          return;
        }

        // Initialize builds the wrapper only on the first call, so on later assignments the lines
        // below point the existing wrapper at the new source instead.
        Initialize(value as IntegrationFileCollection);

        if (value is IntegrationFileCollection)
        {
          _integrationFileCollection = value as IntegrationFileCollection;
        }

        _integrationFileViewModels.Source = value as BindableCollection<IntegrationFile>;
        NotifyOfPropertyChange(() => ModelCollection);
      }
    }

    /// <summary>
    /// Is Load Enabled
    /// </summary>
    public bool CanLoad
    {
      get
      {
        return _integrationFileCollection.CanLoad;
      }
    }

    /// <summary>
    /// Is Remove Enabled
    /// </summary>
    public bool CanRemove
    {
      get
      {
        return _integrationFileCollection.CanRemove && SelectedIntegrationFileViewModel != null;
      }
    }

    /// <summary>
    /// Is ReLoad Enabled
    /// </summary>
    public bool CanReload
    {
      get
      {
        return _integrationFileCollection.CanReload && SelectedIntegrationFileViewModel != null;
      }
    }

    /// <summary>
    /// Integration Files View Model Collection.
    /// </summary>
    public ObservableCollection<IntegrationFileViewModel> IntegrationFileCollectionViewModels
    {
      get
      {
        return _integrationFileViewModels;
      }
    }

    /// <summary>
    /// Selected Integration File
    /// </summary>
    public IntegrationFileViewModel SelectedIntegrationFileViewModel
    {
      get
      {
        return _selectedIntegrationFileViewModel;
      }
      set
      {
        _selectedIntegrationFileViewModel = value;

        if (value == null)
        {
          _integrationFileCollection.ActiveItem = null;
        }
        else
        {
          // The wrapper's indexer maps a view model back to its model item.
          _integrationFileCollection.ActiveItem = _integrationFileViewModels[value];
        }

        NotifyControls();
      }
    }

    /// <summary>
    /// Model item behind the current selection, or null when nothing is selected.
    /// </summary>
    private IntegrationFile SelectedIntegrationFile
    {
      get
      {
        if (SelectedIntegrationFileViewModel == null)
        {
          return null;
        }

        return _integrationFileViewModels[SelectedIntegrationFileViewModel];
      }
    }

    public IntegrationViewModel SelectedIntegrationViewModel
    {
      get
      {
        return _selectedIntegrationViewModel;
      }

      set
      {
        _selectedIntegrationViewModel = value;
        NotifyOfPropertyChange(() => SelectedIntegrationViewModel);
      }
    }

    /// <summary>
    /// Collapsed until a performance message creates SelectedIntegrationViewModel, and collapsed
    /// again after a remove message clears it.
    /// </summary>
    public Visibility ShowIntegrationPerformanceView
    {
      get
      {
        if (SelectedIntegrationViewModel == null)
        {
          return Visibility.Collapsed;
        }

        return Visibility.Visible;
      }
    }
    #endregion Properties

    #region Methods
    /// <summary>
    /// Loads an integration file chosen in the file dialog.
    /// </summary>
    public void Load()
    {
      IntegrationFile integrationFile = null;

      // integrationFile is set inside the callback and read after Open returns. If the callback
      // has not run by then, or the model's Load returns null, the selection is left unchanged.
      _fileDialog.Open((selectedFileName) =>
        {
          System.Collections.Generic.List<string> errors = null;

          if (_integrationFileCollection != null)
          {
            integrationFile = _integrationFileCollection.Load(selectedFileName, out errors);
          }

          // If we have any errors, display them in an Error Messages Dialog
          if (errors != null && errors.Count > 0)
          {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (var message in errors)
            {
              sb.AppendLine(message);
            }

            ErrorMessagesViewModel em = new ErrorMessagesViewModel();

            // The dialog title is the bare file name, for example "Orders.xml" becomes "Orders".
            em.Name = System.IO.Path.GetFileNameWithoutExtension(selectedFileName);
            em.LastErrorMessage = sb.ToString();

            em.ShowDialog();
          }
        });

      if (integrationFile != null)
      {
        SelectedIntegrationFileViewModel = _integrationFileViewModels[integrationFile];
      }

      NotifyControls();

      if (integrationFile != null)
      {
        SkipRefresh = true;
      }
      NotifyOfPropertyChange(() => IntegrationFileCollectionViewModels);
    }

    /// <summary>
    /// Removes the selected integration file.
    /// </summary>
    public void Remove()
    {
      try
      {
        IntegrationFile integrationFile = SelectedIntegrationFile;
        if (integrationFile == null)
        {
          return;
        }
        // The next selection is the item before the removed one, or the first item. Example:
        // removing index 3 of 5 selects the new index 2, and removing index 0 selects the new
        // index 0, the former second item.
        int nextIndex = _integrationFileCollection.IndexOf(integrationFile) - 1;

        if (nextIndex < 0)
          nextIndex = 0;

        _integrationFileCollection.Remove(integrationFile.GUID);

        // The count is read after the removal, so removing the last file clears the selection.
        if (_integrationFileViewModels.Source.Count == 0)
        {
          SelectedIntegrationFileViewModel = null;
        }
        else
        {
          IntegrationFile currentSelectedIntegrationFile = _integrationFileViewModels.Source[nextIndex];
          if (currentSelectedIntegrationFile != null)
          {
            SelectedIntegrationFileViewModel = _integrationFileViewModels[currentSelectedIntegrationFile];
          }
        }

        NotifyControls();
        SkipRefresh = true;
        NotifyOfPropertyChange(() => IntegrationFileCollectionViewModels);
      }
      catch (Exception e)
      {
        // Any failure is shown to the user through the notification service instead of being
        // thrown.
        var message = string.Format(Properties.Resources.IntegrationFile_UnableToRemove, SelectedIntegrationFile.Name, e.Message);
        _notification.Notify(message, Properties.Resources.MessageHeader, NotificationResultOption.OK, NotificationImage.Error, NotificationResult.OK);
      }
    }

    /// <summary>
    /// Reloads the integration file collection.
    /// </summary>
    public void Reload()
    {
      try
      {
        _integrationFileCollection.Reload();
        NotifyControls();
        SkipRefresh = true;
      }
      catch (Exception e)
      {
        var message = string.Format(Properties.Resources.IntegrationFileDialog_UnableToOpen, "File.xml", e.Message);
        _notification.Notify(message, Properties.Resources.MessageHeader, NotificationResultOption.OK, NotificationImage.Error, NotificationResult.OK);
      }
    }

    /// <summary>
    /// Rebuilds the model from the service. It clears the collection, then reloads it only when
    /// ServiceClient exists and IsAlive returns true, then reselects the previously selected file
    /// by GUID. If the service is unavailable the collection stays empty. If the old file is gone,
    /// the selection setter is not called.
    /// </summary>
    public void RefreshConnection()
    {
      // Captured before Clear, because clearing removes the item SelectedIntegrationFile resolves
      // through. Guid.Empty stands for no selection.
      Guid activeItemGuid = SelectedIntegrationFile != null ? SelectedIntegrationFile.GUID : Guid.Empty;

      _integrationFileCollection.Clear();

      if (_integrationFileCollection.ServiceClient != null && _integrationFileCollection.ServiceClient.IsAlive())
      {
        _integrationFileCollection.ServiceClient.LoadIntegrationFileCollection(_integrationFileCollection);
      }

      if (activeItemGuid != Guid.Empty && _integrationFileCollection.Count > 0)
      {
        IntegrationFile integrationFile = _integrationFileCollection.Where(name => name.GUID == activeItemGuid).FirstOrDefault();

        if (integrationFile != null)
        {
          SelectedIntegrationFileViewModel = _integrationFileViewModels[integrationFile];
        }
      }
    }

    private bool SkipRefresh
    {
      get
      {
        lock (_skipRefreshLock)
        {
          return _skipRefresh;
        }
      }
      set
      {
        lock (_skipRefreshLock)
        {
          _skipRefresh = value;
        }
      }
    }

    /// <summary>
    /// Keeps the Can flags current when the model changes outside this class, such as during
    /// RefreshConnection.
    /// </summary>
    void IntegrationFileCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      NotifyControls();
    }

    private void NotifyControls()
    {
      NotifyOfPropertyChange(() => CanLoad);
      NotifyOfPropertyChange(() => CanRemove);
      NotifyOfPropertyChange(() => CanReload);
      NotifyOfPropertyChange(() => SelectedIntegrationFileViewModel);
    }
    #endregion Methods

    /// <summary>
    /// Does nothing for a null argument or once a wrapper exists. Otherwise it stores the model,
    /// subscribes to its changes, builds one IntegrationFileViewModel per model item through the
    /// factory, and mirrors an already set ActiveItem as the selection.
    /// </summary>
    private void Initialize(IntegrationFileCollection integrationFileCollection)
    {
      if (integrationFileCollection == null)
      {
        return;
      }

      if (_integrationFileViewModels == null)
      {
        _integrationFileCollection = integrationFileCollection;
        integrationFileCollection.CollectionChanged += IntegrationFileCollection_CollectionChanged;

        _integrationFileViewModels = new LinkedBindableCollection<IntegrationFileViewModel, IntegrationFile>(integrationFileCollection,
        (IntegrationFile integrationFileItem) =>
        {
          return new IntegrationFileViewModel(integrationFileItem);
        });

        if (_integrationFileCollection.ActiveItem != null)
        {
          SelectedIntegrationFileViewModel = _integrationFileViewModels[_integrationFileCollection.ActiveItem];
        }
      }
    }

    /// <summary>
    /// Ignored without permission from Utility.HasPermissionToAdministerIntegrations. If the
    /// performance view shows an integration belonging to the file being removed, matched by
    /// IntegrationFileGUID, its timer is disposed and the view hidden before the file goes.
    /// </summary>
    public void Handle(RemoveIntegrationFileMessage message)
    {
      if (message == null)
      {
        return;
      }

      if (message.IntegrationFileViewModel != null)
      {
        if (!Utility.HasPermissionToAdministerIntegrations())
        {
          return;
        }

        SelectedIntegrationFileViewModel = message.IntegrationFileViewModel;

        if (SelectedIntegrationFileViewModel.IntegrationFile != null
          && SelectedIntegrationViewModel != null
          && SelectedIntegrationViewModel.Integration != null
          && SelectedIntegrationFileViewModel.IntegrationFile.GUID == SelectedIntegrationViewModel.Integration.IntegrationFileGUID)
        {
          SelectedIntegrationViewModel.DisposeTimer();
          SelectedIntegrationViewModel = null;
          NotifyOfPropertyChange(() => ShowIntegrationPerformanceView);
        }

        Remove();

        // Published even when Remove failed, because Remove reports its own errors and does not
        // throw.
        _eventAggregator.Publish(new DeletedIntegrationFileMessage(message.IntegrationFileViewModel));
      }
    }

    /// <summary>
    /// Reuses a single IntegrationViewModel. It is created once and tied to this screen's lifecycle
    /// by ConductWith; otherwise its old timer is disposed. The new integration is then assigned
    /// and a fresh timer created, so one timer runs at a time.
    /// </summary>
    public void Handle(ShowIntegrationPerformanceViewMessage message)
    {
      if (message == null)
      {
        return;
      }

      if (message.Integration == null)
      {
        return;
      }

      if (SelectedIntegrationViewModel == null)
      {
        SelectedIntegrationViewModel = new IntegrationViewModel(AppSource.AdminConsole, message.Integration);
        SelectedIntegrationViewModel.ConductWith(this);
      }
      else
      {
        SelectedIntegrationViewModel.DisposeTimer();
      }

      SelectedIntegrationViewModel.Integration = message.Integration;
      SelectedIntegrationViewModel.CreateTimer();

      NotifyOfPropertyChange(() => SelectedIntegrationViewModel);
      NotifyOfPropertyChange(() => ShowIntegrationPerformanceView);
    }
  }
}
