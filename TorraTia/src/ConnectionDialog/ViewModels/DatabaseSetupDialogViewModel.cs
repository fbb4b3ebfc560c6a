/*
 * Drives a WPF dialog in which the user builds and edits a tree of record sets and, on OK, encodes
 * the whole setup as XML. On initialize, the page view models are loaded into the Caliburn.Micro
 * conductor. The tree is then built either from parsed setup XML or from a new record set made
 * through the connection wizard. Selecting a tree node saves the previous page, picks and
 * configures the page that matches the node, and activates it; the window title is rebuilt from
 * the active page type and record set name. A refresh manager re-queries record sets in the
 * background, and its completion callback is marshalled to the dialog's dispatcher, where the
 * active page reloads. Event aggregator messages, received only while the dialog is active, let
 * pages request a new record set, a custom SQL toggle, a filter edit or a record set replacement.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Caliburn.Micro;
using Ninject;
using Seagull.Data.Core;
using TorraTia.Components.ViewModels;
using TorraTia.ConnectionDialog.Model;
using TorraTia.Events;
using TorraTia.Interfaces;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;
using TorraTia.ConnectionDialog.Views;
using TorraTia.Utility;
using TorraTia.ViewModels;
using Seagull.Wpf;
using Seagull.Wpf.Mvvm.Services;
using Seagull.Wpf.Settings;
using Seagull.Framework.Extensions;
using Seagull.Framework.Utility;

namespace TorraTia.ConnectionDialog.ViewModels
{
    /// <summary>
    /// Provides properties and methods to support the default implementation of
    /// the single document interface (SDI) database property dialog.
    /// </summary>
    internal class DatabaseSetupDialogViewModel : Conductor<Screen>.Collection.OneActive, IHandle<RecordSetMessage>, IValidatePropertyPage
    {
        /// <summary>
        /// Composite format that FormatActivePageTitle fills with the page text and then the record
        /// set name. For example, page text "Fields" and name "Orders" give "Fields: Orders".
        /// </summary>
        private const string PageTitleFormat = "{0}: {1}";

        #region Backing Fields

        /// <summary>
        /// Backing delegate of the EditQueryPrompts event; it is changed only through the
        /// compare-exchange accessors and invoked by OnEditQueryPrompts.
        /// </summary>
        private EditQueryPromptsEventHandler queryPromptsChanged;
        /// <summary>
        /// Node behind SelectedRecordSetItem; page routing, deletion, refresh and insertion
        /// decisions all read it. ReplaceRecordSet writes it directly so that the next assignment
        /// through the setter is not skipped.
        /// </summary>
        private TreeViewItemViewModel _selectedItem;
        /// <summary>
        /// Set in OnViewAttached; stays null if the view is not a DatabaseSetupDialogView, in which
        /// case the busy cursor and size persistence are skipped and refresh callbacks use the
        /// current dispatcher.
        /// </summary>
        private DatabaseSetupDialogView _dialogView;
        /// <summary>
        /// Raw record set name; the ActiveRecordSetName getter returns the formatted title built
        /// from it, not this value.
        /// </summary>
        private string _activeRecordSetName;
        /// <summary>
        /// Page type of the page last shown by ShowSelectedItemPage; it picks the title text in
        /// FormatActivePageTitle.
        /// </summary>
        private RecordSetPageType _activePageType;
        /// <summary>
        /// Runs background refreshes of record sets; its RefreshPublisher event reports each
        /// completed refresh with the record set as the sender.
        /// </summary>
        private RecordSetRefreshManager _refreshManager;
        /// <summary>
        /// Page last activated; SavePreviousPageValues saves it once and then clears it, so leaving
        /// a page writes its values back a single time.
        /// </summary>
        private IRecordSetPageViewModel _previousPropertyPage;
        /// <summary>
        /// Name of the property whose change notification counts as a rename; it is resolved from
        /// RecordSetContainerRoot.Name in OnInitialize and compared in RecordSet_PropertyChanged.
        /// </summary>
        private string _recordSetNameProperty;
        /// <summary>
        /// Once true, the SelectedRecordSetItem setter stops toggling IsSelected on nodes itself
        /// and leaves selection marking to the tree view binding.
        /// </summary>
        private bool _initialSelectionMade;
        private bool _canDeleteRecordSet;
        private bool _canRefreshFields;
        /// <summary>
        /// Set true in OnInitialize; raises change notification only when the value actually flips.
        /// </summary>
        private bool _currentPageDataIsValid;
        #endregion

        #region Constructors

        /// <summary>
        /// Ninject-injected constructor that stores the services and the wizard and creates the
        /// refresh manager. The completion handler is attached here, before any record set is
        /// handed to the manager, so no completion goes unobserved.
        /// </summary>
        [Inject]
        public DatabaseSetupDialogViewModel(IWindowManager windowManager, IEventAggregator eventPublisher, 
                    ISchemaEngine engine, IConnectionDialogOptions options, INotification notifier, 
                    DbConnectionWizardViewModel wizard)
        {
            DialogWindowManager = windowManager;
            EventPublisher = eventPublisher;
            SchemaEngine = engine;
            Options = options;
            NotificationService = notifier;
            Wizard = wizard;
            // The dialog starts out canceled; only a successful Ok, after the XML has been
            // generated, clears this flag.
            IsCanceled = true;

            RecordSetNodes = new ObservableCollection<TreeViewItemViewModel>();
            _refreshManager = new RecordSetRefreshManager(SchemaEngine);
            _refreshManager.RefreshPublisher += OnRecordSetRefreshComplete;
        }

        /// <summary>
        /// Loads the page view models, then builds the record set tree from DatabaseSetupXml, or
        /// launches the wizard when there is no usable XML.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            CurrentPageDataValid = true;

            // Each page view model from the factory becomes a conductor item. The loop casts each
            // one to Screen, and FindPageOfType later casts items back to IRecordSetPageViewModel,
            // so every page must be both.
            var pageVms = ConfigurationScreenFactory.GetAll<IRecordSetPageViewModel>().ToList();

            foreach (Screen vm in pageVms)
            {
                Items.Add(vm);
            }

            // With no XML, the wizard opens at once; if the user cancels it, the tree stays empty
            // and CanRefreshFields ends up false.
            if (string.IsNullOrWhiteSpace(DatabaseSetupXml))
            {
                CreateNewRecordSet();
            }
            else if (LoadSetupXML() && Options.RecordSetContainerRoot != null)
            {
                // The XML parsed into a non-empty root, so every record set under that root is
                // registered with the refresh manager before the nodes are built from the same
                // root.
                List<RecordSetDescriptor> sets = new List<RecordSetDescriptor>();
                Options.RecordSetContainerRoot.GetRecordSets(sets);
                _refreshManager.AddRecordSets(true, sets.ToArray());
                AddRecordSetNodes();
            }
            else
            {
                // Reached when parsing failed, when the parse yielded no connections or children,
                // or when there is no root; it falls back to the wizard exactly as in the no-XML
                // case.
                CreateNewRecordSet();
            }

            // The rename property name is resolved only once, and only when a root container
            // exists to take it from.
            if (string.IsNullOrEmpty(_recordSetNameProperty) && Options.RecordSetContainerRoot != null)
            {
                _recordSetNameProperty = PropertyUtility.GetPropertyName(() => Options.RecordSetContainerRoot.Name);
            }
        }

        /// <summary>
        /// Gives the WPF window the native owner from OwnerHandle and restores the saved size and
        /// position before the base class processes the view.
        /// </summary>
        protected override void OnViewAttached(object view, object context)
        {
            _dialogView = view as DatabaseSetupDialogView;

            if (_dialogView != null)
            {
                var ownerHandle = OwnerHandle;

                if (ownerHandle != IntPtr.Zero)
                {
                    // WindowInteropHelper lets a Win32 handle act as the owner, which keeps the
                    // dialog above a non-WPF owner window.
                    var ownerHelper = new WindowInteropHelper(_dialogView);
                    ownerHelper.Owner = ownerHandle;
                }

                if (SettingService != null)
                {
                    _dialogView.InitializeSizeAndPosition(SettingService);
                }
            }

            base.OnViewAttached(view, context);
        }

        /// <summary>
        /// Subscribes to the aggregator so Handle receives RecordSetMessage only while the dialog
        /// is active. It then selects the first top-level node, which shows that node's page
        /// through the SelectedRecordSetItem setter.
        /// </summary>
        protected override void OnActivate()
        {
            if (EventPublisher != null)
            {
                EventPublisher.Subscribe(this);
            }

            base.OnActivate();

            // The wizard gets the settings service only if it has none yet, so one supplied
            // elsewhere is not overwritten.
            if (Wizard != null && Wizard.SettingService == null)
            {
                Wizard.SettingService = SettingService;
            }

            if (RecordSetNodes != null && RecordSetNodes.Count > 0)
            {
                SelectConnectionPageForRecordSet(RecordSetNodes[0]);
            }

            // Recomputes the button guards after the initial selection.
            UpdateEnables();
        }

        /// <summary>
        /// Unsubscribes first so no message arrives during teardown; size and position are saved
        /// only when the dialog is actually closing, not merely being deactivated.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (EventPublisher != null)
            {
                EventPublisher.Unsubscribe(this);
            }

            base.OnDeactivate(close);

            if (close && _dialogView != null && SettingService != null)
            {
                _dialogView.SaveSizeAndPosition(SettingService);
            }
        }

        #endregion

        #region Command Handler Methods to support MVVM

        /// <summary>
        /// Offers the current user the opportunity to create a new record set to add to the setup.
        /// </summary>
        /// <remarks>
        /// This method wraps the database connection wizard to provide a smooth, logical workflow 
        /// for creating, testing and verifying a new connection.
        /// </remarks>
        public void CreateNewRecordSet()
        {
            // Copies the settings service into the wizard only when the wizard has none.
            if (Wizard.SettingService == null)
            {
                Wizard.SettingService = SettingService;
            }

            // The SAP options and connections path are copied on every call, so the wizard always
            // reflects the current options.
            Wizard.ClientSupportsSAP = Options.ClientSupportsSAP;
            Wizard.SAPIDocTypeDefinitions = Options.SAPIDocTypeDefinitions;
            Wizard.SAPTypeEditHandler = Options.SAPTypeEditHandler;
            Wizard.SAPMasterDescriptionsHandler = Options.SAPMasterDescriptionsHandler;
            Wizard.DatabaseConnectionsPath = Options.DatabaseConnectionsPath;
            // Defaults to a full new-connection run. NewSelectedConnectionOnly is kept only if the
            // wizard is already configured that way and a known connection type is selected.
            var runMode = WizardRunMode.NewConnection;

            if (Wizard.ConnectionOptions.RunMode == WizardRunMode.NewSelectedConnectionOnly 
                && Wizard.ConnectionOptions.SelectedConnectionType != ConnectionType.Unknown)
            {
                runMode = WizardRunMode.NewSelectedConnectionOnly;
            }

            // Modal wizard; a false result, or a successful result with no selected record set,
            // returns without changing anything.
            var result = Wizard.ShowDialog(runMode, OwnerHandle);

            if (!result)
            {
                return;
            }

            var recordSet = Wizard.ConnectionOptions.SelectedRecordSet;

            if (recordSet == null)
            {
                return;
            }

            // Writes back the edits on the page being left before the tree is rebuilt and the
            // selection moves away from it.
            SavePreviousPageValues();
            // The new record set is registered for refresh before it joins the options tree.
            _refreshManager.AddRecordSets(true, recordSet);

            // The new record set goes into the nearest container at or above the selection;
            // otherwise it goes into the root container.
            TreeViewItemViewModel insertionPointNode = FindInsertionPointNode();
            RecordSetContainer container = Options.RecordSetContainerRoot;

            if (insertionPointNode is RecordSetContainerTreeItemViewModel)
            {
                container = ((RecordSetContainerTreeItemViewModel)insertionPointNode).Container;
            }

            Options.AddRecordSet(container, recordSet);

            // Every node is rebuilt, then the first top-level node is selected. That node is not
            // necessarily the new record set.
            AddRecordSetNodes();
            SelectFirstTreeNodeFound();
            UpdateEnables();
        }

        /// <summary>
        /// Removes the selected record set node from the tree view as well as from the setup.
        /// </summary>
        public void DeleteRecordSet()
        {
            // Does nothing without a selection, and nothing for container or property nodes; only
            // record set level nodes are deleted.
            if (_selectedItem == null)
            {
                return;
            }

            var selectedItem = _selectedItem as RecordSetLevelTreeItemViewModel;

            if (selectedItem == null)
            {
                return;
            }

            var message = string.Format(Resources.DeleteRecordSetConfirmation, selectedItem.DisplayName);
            // Any answer other than Cancel proceeds with the deletion.
            var notifyResult = NotificationService.Notify(message, 
                                   Resources.DeleteRecordSetCaption, 
                                   NotificationResultOption.YesCancel, 
                                   NotificationImage.Question);

            if (notifyResult == NotificationResult.Cancel)
            {
                return;
            }

            // Refreshing stops before the record set leaves the options tree.
            _refreshManager.RemoveRecordSets(selectedItem.RecordSet);
            // The count returned by RemoveRecordSet chooses the update. Above 1, the whole tree is
            // rebuilt and the first node selected; otherwise only the deleted node is removed in
            // place.
            int count = Options.RemoveRecordSet(Options.RecordSetContainerRoot, selectedItem.RecordSet, true);

            if (count > 1)
            {
                AddRecordSetNodes();
                SelectFirstTreeNodeFound();
            }
            else
            {
                // In-place removal takes the node from its parent's children, or from the
                // top-level collection if it has no parent.
                TreeViewItemViewModel parent = _selectedItem.Parent;

                if (parent != null)
                {
                    parent.Children.Remove(_selectedItem);
                }
                else
                {
                    RecordSetNodes.Remove(_selectedItem);
                }
            }
            
            UpdateEnables();

            // If the selection is no longer a deletable record set node, the page for the current
            // selection is shown again.
            if (!CanDeleteRecordSet)
            {
                ShowSelectedItemPage();
            }
        }

        /// <summary>
        /// Refreshes the fields of the selected record set from the underlying data source.
        /// </summary>
        public void RefreshFields()
        {
            // Resolves the record set from either a property node or a record set level node; any
            // other selection leaves it null.
            RecordSetDescriptor recordSet = null;
            var rsNode = _selectedItem as RecordSetPropertyTreeItemViewModel;

            if (rsNode != null)
            {
                recordSet = rsNode.RecordSet;
            }
            else
            {
                var lvlNode = _selectedItem as RecordSetLevelTreeItemViewModel;

                if (lvlNode != null)
                {
                    recordSet = lvlNode.RecordSet;
                }
            }

            if (recordSet != null)
            {
                // Saves the active page's edits before the refresh starts;
                // UpdatePageValuesForRefreshCycle does nothing unless the active page belongs to
                // this record set.
                UpdatePageValuesForRefreshCycle(recordSet, false);
            }

            // Every record set is refreshed regardless of the selection; each completion comes
            // back through OnRecordSetRefreshComplete.
            _refreshManager.RefreshAll();
        }

        /// <summary>
        /// Evaluates the selected record set both prior and subsequent to the user's application of fields,
        /// filter or sort order.
        /// </summary>
        /// <param name="recordSet">The record set in question.</param>
        /// <param name="oldTableNames">The previous table names for the specified record set.</param>
        /// <returns>True if a refresh operation began, else false.</returns>
        public bool RefreshNewSelections(RecordSetDescriptor recordSet, List<string> oldTableNames)
        {
            // Delegates to the refresh manager, whose result tells whether a refresh started.
            return _refreshManager.RefreshNewSelections(recordSet, oldTableNames);
        }

        /// <summary>
        /// Closes the dialog and saves the changes made by the user in the dialog's child pages.
        /// </summary>
        public void Ok()
        {
            // Validates the active page first, so its own messages appear before any other page is
            // checked.
            IRecordSetPageViewModel activeVm = ActiveItem as IRecordSetPageViewModel;

            if (activeVm != null)
            {
                // Cannot save until validation has been passed on the active page.
                if (!activeVm.CanClosePage())
                {
                    return;
                }
            }

            // Each conductor item is cast to IRecordSetPageViewModel here. The active page is
            // skipped because it was already checked.
            foreach (IRecordSetPageViewModel vm in Items)
            {
                // Cannot save until validation has been passed on all pages.
                if (vm != null && vm != activeVm && !vm.CanClosePage())
                {
                    // Navigates to the first failing page's node so the user sees the problem.
                    // Multi-record-set pages have no property node, so the first container node is
                    // selected for them instead.
                    var itemToSelect = FindRecordSetPropertyNode(vm.RecordSet, vm.PageType);

                    if (itemToSelect != null)
                    {
                        SelectedRecordSetItem = itemToSelect;
                    }
                    else if (vm.PageType == RecordSetPageType.MultiRecordSet)
                    {
                        RecordSetContainerTreeItemViewModel container = this.FindFirstNodeOfType<RecordSetContainerTreeItemViewModel>();

                        if (container != null)
                        {
                            SelectedRecordSetItem = container;
                        }
                    }

                    // Returns on the first failing page whether or not a node was found, leaving
                    // the dialog open and still canceled.
                    return;
                }
            }

            // Background refreshes are stopped before the setup is encoded.
            _refreshManager.CancelAll();

            // Encode the recordset properties as an xml document.
            Exception error;
            // On an error the user is notified and the dialog stays open with IsCanceled still
            // true.
            DatabaseSetupXml = SchemaEngine.GenerateDatabaseSetupDataXml(Options.RecordSetContainerRoot, out error);

            if (error != null)
            {
                NotificationService.Notify(error.FlattenMessage());
                return;
            }

            IsCanceled = false;
            // Closes with a true dialog result only after the XML was generated without error.
            TryClose(true);
        }

        /// <summary>
        /// Closes the dialog and neglects to save the changes made by the user in the dialog's child pages.
        /// </summary>
        public void Cancel()
        {
            // Stops pending refreshes and closes without touching DatabaseSetupXml or IsCanceled,
            // which is still true.
            _refreshManager.CancelAll();
            TryClose(false);
        }

        /// <summary>
        /// Invokes the context-sensitive help facility for the current child page.
        /// </summary>
        public void Help()
        {
            // Resolves the localized help file and opens its database setup topic.
            var helpFilePath = HelpUtility.GetLocalizedHelpFilePath(@"Help\BarTender.chm");
            System.Windows.Forms.Help.ShowHelp(null, helpFilePath, @"Managed/DatabaseSetup.html");
        }

        /// <summary>
        /// Attached to each descriptor shown in the tree. It updates the title only when the
        /// renamed record set belongs to the current selection.
        /// </summary>
        private void RecordSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var recordSet = sender as RecordSetDescriptor;

            // Only name changes are handled.
            if (e.PropertyName != _recordSetNameProperty || SelectedRecordSetItem == null || recordSet == null)
            {
                return;
            }

            // Walk up the tree to get the parent record set node.
            var recordSetItem = SelectedRecordSetItem as RecordSetLevelTreeItemViewModel;

            // A property node's parent is its record set node; only one level is checked, so
            // deeper nodes are ignored.
            if (recordSetItem == null)
            {
                recordSetItem = _selectedItem.Parent as RecordSetLevelTreeItemViewModel;
            }

            if (recordSetItem == null)
            {
                return;
            }

            // Reference comparison; a rename on any other record set leaves the title alone.
            if (recordSetItem.RecordSet == recordSet)
            {
                ActiveRecordSetName = recordSet.Name;
            }
        }

        #endregion

        /// <summary>
        /// The add and remove accessors change the handler on a snapshot and publish it with
        /// Interlocked.CompareExchange. They retry when another thread replaced the delegate in
        /// between, so concurrent subscriptions are not lost.
        /// </summary>
        public event EditQueryPromptsEventHandler EditQueryPrompts
        {
            add
            {
                EditQueryPromptsEventHandler expectedHandler = queryPromptsChanged;
                EditQueryPromptsEventHandler actualHandler;

                do
                {
                    actualHandler = expectedHandler;
                    var newHandler = (EditQueryPromptsEventHandler)Delegate.Combine(actualHandler, value);
                    // CompareExchange returns the value it found; the loop ends when that equals
                    // the snapshot, which means the swap took effect.
                    expectedHandler = Interlocked.CompareExchange(ref queryPromptsChanged, newHandler, actualHandler);

                } while (expectedHandler != actualHandler);
            }

            remove
            {
                EditQueryPromptsEventHandler expectedHandler = queryPromptsChanged;
                EditQueryPromptsEventHandler actualHandler;

                do
                {
                    actualHandler = expectedHandler;
                    // Same retry pattern as add; removing a handler that is not present leaves the
                    // delegate unchanged.
                    var newHandler = (EditQueryPromptsEventHandler)Delegate.Remove(actualHandler, value);
                    expectedHandler = Interlocked.CompareExchange(ref queryPromptsChanged, newHandler, actualHandler);

                } while (expectedHandler != actualHandler);
            }
        }

        #region Public Properties

        /// <summary>
        /// The collection of record set nodes that drives the pages presented to the current user.
        /// </summary>
        public ObservableCollection<TreeViewItemViewModel> RecordSetNodes { get; set; }

        /// <summary>
        /// Identifies the currently selected tree node within the configuration page.
        /// </summary>
        public TreeViewItemViewModel SelectedRecordSetItem
        {
            get
            {
                return _selectedItem;
            }

            // Assigning a node is how the dialog navigates: it updates the delete guard and the
            // title name, then switches the page.
            set
            {
                // Reassigning the same node returns early, so the page is neither saved nor
                // reloaded.
                if (_selectedItem == value)
                {
                    return;
                }

                // Only before the first selection does the setter mark IsSelected on the old and
                // new nodes itself.
                if (!_initialSelectionMade && _selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }

                _selectedItem = value;

                if (!_initialSelectionMade && _selectedItem != null)
                {
                    _selectedItem.IsSelected = true;
                    _initialSelectionMade = true;
                }

                NotifyOfPropertyChange(() => SelectedRecordSetItem);

                if (_selectedItem == null)
                {
                    return;
                }

                // Same delete rule as UpdateEnables: record set nodes may be deleted, but the join
                // results node may not.
                var selected = _selectedItem as RecordSetLevelTreeItemViewModel;

                CanDeleteRecordSet = selected != null 
                    && selected.NodeType != RecordSetLevelNodeType.MultiRecordSetJoinResults;

                // For a property node, the title uses the plain name of its parent record set
                // node.
                if (selected == null)
                {
                    selected = _selectedItem.Parent as RecordSetLevelTreeItemViewModel;
                }

                if (selected != null)
                {
                    ActiveRecordSetName = selected.PlainName;
                }
                else
                {
                    // Otherwise, a node whose parent is a container shows the container's display
                    // name, and any other node shows its own.
                    RecordSetContainerTreeItemViewModel rs = _selectedItem.Parent as RecordSetContainerTreeItemViewModel;

                    if (rs != null)
                    {
                        ActiveRecordSetName = rs.DisplayName;
                    }
                    else
                    {
                        ActiveRecordSetName = _selectedItem.DisplayName;
                    }
                }

                // Every real selection change, including one to null's neighbours, ends in a page
                // switch.
                ShowSelectedItemPage();
            }
        }

        /// <summary>
        /// Represents an active record set name, which is displayed as part of the window title.
        /// </summary>
        public string ActiveRecordSetName
        {
            // Returns the formatted title, so a value read back differs from the one set. For
            // example, setting "Orders" on the Fields page with a multi-child root reads as
            // "Fields: Orders" using the resource text.
            get
            {
                return FormatActivePageTitle();
            }

            // The comparison uses the raw name, so notification fires only when the name itself
            // changes.
            set
            {
                if (_activeRecordSetName == value)
                {
                    return;
                }

                _activeRecordSetName = value;
                NotifyOfPropertyChange(() => ActiveRecordSetName);
            }
        }

        /// <summary>
        /// Gets or sets the instance of the <see cref="IEventAggregator"/> interface used for event publication.
        /// </summary>
        public IEventAggregator EventPublisher { get; private set; }

        /// <summary>
        /// Gets or sets the instance of the <see cref="IWindowManager"/> interface used for window and dialog invocation.
        /// </summary>
        public IWindowManager DialogWindowManager { get; private set; }

        /// <summary>
        /// Gets the connection descriptors used by database properties dialog.
        /// </summary>
        public IConnectionDialogOptions Options { get; private set; }

        /// <summary>
        /// Gets the schema engine for the specified client that will be used for background operations.
        /// </summary>
        public ISchemaEngine SchemaEngine { get; private set; }

        /// <summary>
        /// Gets the notification service used to inform the application of user events.
        /// </summary>
        public INotification NotificationService { get; private set; }

        /// <summary>
        /// Gets and sets the window settings service used to perserve window state between sessions.
        /// </summary>
        public IWpfWindowSettingService SettingService { get; set; }

        /// <summary>
        /// Gets the guided workflow used by the dialog to create and edit connections.
        /// </summary>
        public DbConnectionWizardViewModel Wizard { get; private set; }

        /// <summary>
        /// Gets and sets the window handle of the owner of the database properties dialog.
        /// </summary>
        public IntPtr OwnerHandle { get; set; }

        /// <summary>
        /// The selected dataset in XML form.
        /// </summary>
        public string DatabaseSetupXml { get; set; }

        /// <summary>
        /// Holds all the necessary information for renaming preexisting record set fields that are the
        /// subject of expressions.
        /// </summary>
        public List<FieldNameChange> FieldsInUse { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates whether a record set node is the active selection within the dialog.
        /// </summary>
        public bool CanDeleteRecordSet
        {
            get
            {
                return _canDeleteRecordSet;
            }

            // Under Caliburn.Micro conventions a CanX property guards action X, so this
            // notification re-evaluates whether DeleteRecordSet is available.
            set
            {
                if (_canDeleteRecordSet == value)
                {
                    return;
                }

                _canDeleteRecordSet = value;
                NotifyOfPropertyChange(() => CanDeleteRecordSet);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the refresh button should be enabled.
        /// </summary>
        public bool CanRefreshFields
        {
            get
            {
                return _canRefreshFields;
            }

            // Guards RefreshFields by the same convention; UpdateEnables sets it true whenever the
            // tree has a top-level node.
            set
            {
                if (_canRefreshFields == value)
                {
                    return;
                }

                _canRefreshFields = value;
                NotifyOfPropertyChange(() => CanRefreshFields);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the current page's data is valid.
        /// </summary>
        public bool CurrentPageDataValid
        {
            get
            {
                return _currentPageDataIsValid;
            }

            set
            {
                if (_currentPageDataIsValid == value)
                {
                    return;
                }

                _currentPageDataIsValid = value;
                NotifyOfPropertyChange(() => CurrentPageDataValid);
            }
        }

        /// <summary>
        /// Gets a value that indicates whether this dialog was canceled, not saved.
        /// </summary>
        public bool IsCanceled { get; private set; }
        
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// The order matters: show the busy cursor, save the old page, configure the new page,
        /// activate it, load its values, and only then remember it as the previous page.
        /// </summary>
        private void ShowSelectedItemPage()
        {
            ShowBusyIndicator();
            SavePreviousPageValues();
            var selectedChildVm = ConfigurePageForSelectedTreeNode();

            // With no matching page, the old page has already been saved and cleared, while
            // ActiveItem stays unchanged.
            if (selectedChildVm == null)
            {
                return;
            }

            // The page type is stored before the title notification below, so the title reflects
            // the new page.
            _activePageType = selectedChildVm.PageType;
            ActiveItem = selectedChildVm as Screen;
            // Values are loaded after activation, from the record set that
            // ConfigurePageForSelectedTreeNode assigned.
            selectedChildVm.LoadPageValues();
            _previousPropertyPage = selectedChildVm;
            NotifyOfPropertyChange(() => ActiveRecordSetName);
        }

        /// <summary>
        /// Maps the selected node's kind to a page. No selection gives Blank; a container gives
        /// MultiRecordSet; the join results node gives Results; another record set node gives
        /// Connection; a property node gives its own page type.
        /// </summary>
        private IRecordSetPageViewModel ConfigurePageForSelectedTreeNode()
        {
            var container = _selectedItem as RecordSetContainerTreeItemViewModel;
            var treeNode = _selectedItem as RecordSetLevelTreeItemViewModel;
            var propertyNode = _selectedItem as RecordSetPropertyTreeItemViewModel;
            IRecordSetPageViewModel vm = null;
            bool joinResults = false;

            // The Blank page serves the state where nothing is selected.
            if (_selectedItem == null)
            {
                vm = FindPageOfType(RecordSetPageType.Blank);
            }
            else if (container != null)
            {
                vm = FindPageOfType(RecordSetPageType.MultiRecordSet);
                var joinVm = vm as MultiRecordSetPageViewModel;

                // The join page is told which container it edits.
                if (joinVm != null)
                {
                    joinVm.RecordSetContainer = container.Container;
                }
            }
            else if (treeNode != null)
            {
                if (treeNode.NodeType == RecordSetLevelNodeType.MultiRecordSetJoinResults)
                {
                    vm = FindPageOfType(RecordSetPageType.Results);
                    // The join results page keeps whatever record set it had; only the flag below
                    // marks it as showing joined results.
                    joinResults = true;
                }
                else
                {
                    vm = FindPageOfType(RecordSetPageType.Connection);

                    if (vm != null)
                    {
                        vm.RecordSet = treeNode.RecordSet;
                    }
                }
            }
            else if (propertyNode != null)
            {
                vm = FindPageOfType(propertyNode.PageType);

                if (vm != null)
                {
                    vm.RecordSet = propertyNode.RecordSet;
                }
            }

            if (vm == null)
            {
                return null;
            }

            // Results pages learn whether they show joined results; connection pages receive the
            // wizard for editing connections.
            var resultsVm = vm as ResultsPageViewModel;
            
            if (resultsVm != null)
            {
                resultsVm.IsForMultipleRecordSets = joinResults;
            }
            else
            {
                var connectionVm = vm as ConnectionPageViewModel;

                if (connectionVm != null)
                {
                    connectionVm.Wizard = Wizard;
                }
            }

            return vm;
        }

        /// <summary>
        /// Returns the first conductor item of the given page type, or null. Each item is cast
        /// directly, so every item must implement IRecordSetPageViewModel.
        /// </summary>
        private IRecordSetPageViewModel FindPageOfType(RecordSetPageType propertyType)
        {
            return Items.FirstOrDefault(item => ((IRecordSetPageViewModel)item).PageType == propertyType) as IRecordSetPageViewModel;
        }

        /// <summary>
        /// Matches both the page type and the record set, by reference.
        /// </summary>
        private IRecordSetPageViewModel FindPageOfType(RecordSetPageType propertyType, RecordSetDescriptor recordSet)
        {
            foreach (var item in Items)
            {
                var vm = item as IRecordSetPageViewModel;

                if (vm != null && vm.PageType == propertyType && vm.RecordSet == recordSet)
                {
                    return vm;
                }
            }

            return null;
        }

        /// <summary>
        /// An empty name gives an empty title, and Blank gives the no-record-sets text regardless
        /// of the name. Page types not listed, such as Joins, also give an empty title.
        /// </summary>
        private string FormatActivePageTitle()
        {
            if (string.IsNullOrWhiteSpace(_activeRecordSetName))
            {
                return string.Empty;
            }

            string pageText = string.Empty;
            
            switch (_activePageType)
            {
                case RecordSetPageType.Blank:
                    return Resources.NoRecordSetsText;
                
                case RecordSetPageType.Connection:
                    pageText = Resources.ConnectionText;
                    break;

                case RecordSetPageType.Fields:
                    pageText = Resources.FieldsText;
                    break;

                case RecordSetPageType.Filter:
                    pageText = Resources.FilterText;
                    break;

                case RecordSetPageType.MultiRecordSet:
                    pageText = Resources.JoinsText;
                    break;

                case RecordSetPageType.OrderBy:
                    pageText = Resources.SortOrderText;
                    break;

                case RecordSetPageType.Results:
                    pageText = Resources.RecordBrowserText;
                    break;

                case RecordSetPageType.Sql:
                    pageText = Resources.SqlText;
                    break;

                case RecordSetPageType.Tables:
                    pageText = Resources.TablesJoinsText;
                    break;

                default:
                    return string.Empty;
            }

            // The record set name is appended only when the root has more than one child; with a
            // single child the title is the page text alone.
            if (Options.RecordSetContainerRoot.HasMultipleChildren)
            {
                return string.Format(PageTitleFormat, pageText, _activeRecordSetName);
            }
            else
            {
                return pageText;
            }
        }

        /// <summary>
        /// Saves only when both a previous page and a selection exist; clearing the field prevents
        /// a second save of the same page.
        /// </summary>
        private void SavePreviousPageValues()
        {
            if (_previousPropertyPage != null && _selectedItem != null)
            {
                _previousPropertyPage.SavePageValues();
                _previousPropertyPage = null;
            }
        }

        /// <summary>
        /// Acts only if the active page belongs to this record set. Before a refresh (false) it
        /// saves the page's edits; after a refresh (true) it reports any error and then reloads the
        /// page.
        /// </summary>
        private void UpdatePageValuesForRefreshCycle(RecordSetDescriptor recordSet, bool cycleComplete)
        {
            var pageVm = ActiveItem as IRecordSetPageViewModel;

            if (pageVm == null || pageVm.RecordSet != recordSet)
            {
                return;
            }
            
            if (cycleComplete)
            {
                if (recordSet.CurrentError != RecordSetError.None)
                {
                    ReportErrorCondition(recordSet);
                }

                pageVm.LoadPageValues();
            }
            else
            {
                pageVm.SavePageValues();
            }
        }

        /// <summary>
        /// Shows or hides the detail pages; the SQL and Results children are never touched. Every
        /// child is cast to RecordSetPropertyTreeItemViewModel, so a record set node must hold only
        /// property nodes.
        /// </summary>
        private void ConfigureDetailPageVisibility(RecordSetLevelTreeItemViewModel root, bool visible)
        {
            if (root == null)
            {
                return;
            }

            foreach (RecordSetPropertyTreeItemViewModel child in root.Children)
            {
                if (child.PageType == RecordSetPageType.Tables || child.PageType == RecordSetPageType.Fields ||
                    child.PageType == RecordSetPageType.Joins || child.PageType == RecordSetPageType.Filter ||
                    child.PageType == RecordSetPageType.OrderBy)
                {
                    child.IsVisible = visible;
                }
            }
        }

        /// <summary>
        /// Shows the error dialog, then lets the record set's tree node update its state.
        /// </summary>
        private void ReportErrorCondition(RecordSetDescriptor recordSet)
        {
            if (recordSet == null)
            {
                return;
            }

            DisplayRecordSetError(recordSet);
            var rootVm = FindRecordSetNode(recordSet);

            if (rootVm != null)
            {
                rootVm.UpdateState();
            }
        }

        /// <summary>
        /// Recomputes both button guards; refresh is enabled whenever at least one top-level node
        /// exists.
        /// </summary>
        private void UpdateEnables()
        {
            var selected = _selectedItem as RecordSetLevelTreeItemViewModel;

            CanDeleteRecordSet = selected != null
                && selected.NodeType != RecordSetLevelNodeType.MultiRecordSetJoinResults;

            CanRefreshFields = RecordSetNodes.Count > 0;
        }

        /// <summary>
        /// Rebuilds the whole tree from the options root, one top-level node per root child; nested
        /// containers and record sets attach themselves to their parents.
        /// </summary>
        private void AddRecordSetNodes()
        {
            if (Options == null || Options.RecordSetContainerRoot == null)
            {
                return;
            }

            RecordSetNodes.Clear();

            foreach (var container in Options.RecordSetContainerRoot.Children)
            {
                RecordSetNodes.Add(CreateContainerNode(container, null));
            }
        }

        /// <summary>
        /// Sets the title name before selecting, because record set nodes have no display name at
        /// this point. The page that appears is still chosen by the node's type.
        /// </summary>
        private void SelectConnectionPageForRecordSet(TreeViewItemViewModel treeNode)
        {
            if (treeNode == null)
            {
                return;
            }

            if (treeNode is RecordSetLevelTreeItemViewModel)
            {
                // When initializing record set nodes, display names are null.
                ActiveRecordSetName = ((RecordSetLevelTreeItemViewModel)treeNode).PlainName;
            }
            else
            {
                ActiveRecordSetName = treeNode.DisplayName;
            }

            SelectedRecordSetItem = treeNode;
        }

        /// <summary>
        /// Recursive. A container holding a descriptor becomes a record set node. Otherwise a
        /// container node is built, its children attach themselves to it, and a join results node
        /// is appended last.
        /// </summary>
        private TreeViewItemViewModel CreateContainerNode(RecordSetContainer container, TreeViewItemViewModel parent)
        {
            if (container.Descriptor != null)
            {
                return CreateRecordSetNode(container.Descriptor, parent);
            }

            RecordSetContainerTreeItemViewModel root = new RecordSetContainerTreeItemViewModel(container, parent);

            if (parent != null)
            {
                parent.Children.Add(root);
            }

            foreach (var child in container.Children)
            {
                CreateContainerNode(child, root);
            }

            // The join results entry is a record set level node with a null record set, which the
            // routing sends to the Results page.
            root.Children.Add(new RecordSetLevelTreeItemViewModel(null, Resources.MultiRecordBrowserText, root));

            return root;
        }

        /// <summary>
        /// Builds a record set node and subscribes to its rename notifications. It adds six
        /// property children in a fixed order: SQL, Tables, Fields, OrderBy, Filter, Results.
        /// </summary>
        private TreeViewItemViewModel CreateRecordSetNode(RecordSetDescriptor recordSet, TreeViewItemViewModel parent)
        {
            if (recordSet == null)
            {
                return null;
            }

            recordSet.PropertyChanged += RecordSet_PropertyChanged;
            RecordSetLevelTreeItemViewModel root = new RecordSetLevelTreeItemViewModel(recordSet, recordSet.Name, parent);
            root.PlainName = recordSet.Name;

            if (parent != null)
            {
                parent.Children.Add(root);
            }

            root.Children.Add(new RecordSetPropertyTreeItemViewModel(RecordSetPageType.Sql, recordSet, 
                                                                        Resources.SqlText, root));

            root.Children.Add(new RecordSetPropertyTreeItemViewModel(RecordSetPageType.Tables, recordSet, 
                                                                        Resources.TablesJoinsText, root));

            root.Children.Add(new RecordSetPropertyTreeItemViewModel(RecordSetPageType.Fields, recordSet,
                                                                        Resources.FieldsText, root));

            root.Children.Add(new RecordSetPropertyTreeItemViewModel(RecordSetPageType.OrderBy, recordSet, 
                                                                        Resources.SortOrderText, root));

            root.Children.Add(new RecordSetPropertyTreeItemViewModel(RecordSetPageType.Filter, recordSet, 
                                                                        Resources.FilterText, root));

            root.Children.Add(new RecordSetPropertyTreeItemViewModel(RecordSetPageType.Results, recordSet,
                                                                        Resources.RecordBrowserText, root));

            // Custom SQL hides the Tables, Fields, Filter and OrderBy pages; no Joins child is
            // created here.
            ConfigureDetailPageVisibility(root, !recordSet.UseCustomSql);
            return root;
        }

        /// <summary>
        /// Walks up from the selection, itself included, to the nearest container. Without one it
        /// returns the selection, which CreateNewRecordSet treats as "use the root".
        /// </summary>
        private TreeViewItemViewModel FindInsertionPointNode()
        {
            if (_selectedItem == null)
            {
                return null;
            }

            for (TreeViewItemViewModel node = _selectedItem; node != null; node = node.Parent)
            {
                var container = node as RecordSetContainerTreeItemViewModel;

                if (container != null)
                {
                    return container;
                }
            }

            return _selectedItem;
        }

        /// <summary>
        /// With a record set, selects that record set's node; otherwise selects the first top-level
        /// node. Does nothing if no node is found.
        /// </summary>
        private void SelectFirstTreeNodeFound(RecordSetDescriptor recordSet = null)
        {
            TreeViewItemViewModel itemToSelect = null;

            if (recordSet != null)
            {
                itemToSelect = FindRecordSetNode(recordSet);
            }
            else
            {
                itemToSelect = RecordSetNodes.FirstOrDefault();
            }

            if (itemToSelect == null)
            {
                return;
            }

            // IsSelected is set explicitly because, after the first selection, the setter no
            // longer marks nodes.
            itemToSelect.IsSelected = true;
            SelectedRecordSetItem = itemToSelect;
        }

        /// <summary>
        /// Searches each root with WalkUntil and stops at the first root that yields a match. With
        /// a null record set, any record set level node matches.
        /// </summary>
        private RecordSetLevelTreeItemViewModel FindRecordSetNode(RecordSetDescriptor recordSet)
        {
            TreeViewItemViewModel result = null;

            foreach (TreeViewItemViewModel root in RecordSetNodes)
            {
                result = TreeViewItemViewModel.WalkUntil(root, 
                    node => node is RecordSetLevelTreeItemViewModel ? 
                            (recordSet != null ? (node as RecordSetLevelTreeItemViewModel).RecordSet == recordSet : true) : false);

                if (result != null)
                {
                    break;
                }
            }

            return result as RecordSetLevelTreeItemViewModel;
        }

        /// <summary>
        /// Finds the property node for a given record set and page type, comparing the record set
        /// by reference; returns null when none exists.
        /// </summary>
        private RecordSetPropertyTreeItemViewModel FindRecordSetPropertyNode(RecordSetDescriptor recordSet, RecordSetPageType pageType)
        {
           TreeViewItemViewModel result = null;

            foreach (TreeViewItemViewModel root in RecordSetNodes)
            {
                result = TreeViewItemViewModel.WalkUntil(root, node => 
                {
                    var propertyItem = node as RecordSetPropertyTreeItemViewModel;

                    if (propertyItem == null)
                    {
                        return false;
                    }

                    return propertyItem.RecordSet == recordSet && propertyItem.PageType == pageType;
                });

                if (result != null)
                {
                    break;
                }
            }

            return result as RecordSetPropertyTreeItemViewModel;
        }

        /// <summary>
        /// Matches on the exact runtime type, so nodes of derived types are not returned.
        /// </summary>
        private T FindFirstNodeOfType<T>() where T : class
        {
            TreeViewItemViewModel result = null;

            foreach (var root in RecordSetNodes)
            {
                result = TreeViewItemViewModel.WalkUntil(root, node =>
                {
                    if (node != null && node.GetType() == typeof(T))
                    {
                        return true;
                    }

                    return false;
                });

                if (result != null)
                {
                    break;
                }
            }

            return result as T;
        }

        #endregion

        #region Callback delegates

        /// <summary>
        /// Raised by the refresh manager for each completed record set. The page update is queued
        /// on the view's dispatcher, or on the current thread's dispatcher when there is no view.
        /// </summary>
        private void OnRecordSetRefreshComplete(object sender, EventArgs e)
        {
            var recordSet = sender as RecordSetDescriptor;

            if (recordSet == null)
            {
                return;
            }

            if (_dialogView != null)
            {
                _dialogView.Dispatcher.BeginInvoke(new System.Action(() => 
                {
                    // True marks the refresh as finished, so the page reloads and any error is
                    // reported.
                    const bool complete = true;
                    UpdatePageValuesForRefreshCycle(recordSet, complete);
                }));
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                {
                    const bool complete = true;
                    UpdatePageValuesForRefreshCycle(recordSet, complete);
                }));
            }
        }

        #endregion

        #region Callers for event handlers registered by client software

        /// <summary>
        /// Raises EditQueryPrompts to client code. With no subscriber it returns false and
        /// promptArgs stays null.
        /// </summary>
        public bool OnEditQueryPrompts(string selectedPrompt, bool newPrompt, out QueryPromptEventArgs promptArgs)
        {
            promptArgs = null;

            if (queryPromptsChanged == null)
            {
                return false;
            }

            promptArgs = new QueryPromptEventArgs();
            // A new prompt is forced when no prompts exist yet.
            promptArgs.NewPrompt = newPrompt || Options.QueryPrompts.Count == 0;

            promptArgs.SelectedPromptName = QueryPromptUtility.ToBtPrompt(selectedPrompt);
            // The dialog window's handle is passed so the client can parent its own UI to it.
            var handle = new WindowInteropHelper(_dialogView);

            queryPromptsChanged(handle == null ? IntPtr.Zero : handle.Handle, promptArgs);

            // When the client handled the event, the prompt list is replaced entirely by its
            // updates. Renamed prompts are also renamed in the record sets that reference them.
            if (promptArgs.Handled && Options != null && Options.QueryPrompts != null)
            {
                Options.QueryPrompts.Clear();

                foreach (var info in promptArgs.PromptUpdates)
                {
                    Options.QueryPrompts.Add(info);

                    if (info.IsRenamed)
                    {
                        Options.RenameRecordSetQueryPrompts(info.OldName, info.Name);
                    }
                }
            }

            return promptArgs.Handled;
        }

        #endregion

        #region IHandle Implementation

        /// <summary>
        /// Routes aggregator messages to the matching action; null messages and unlisted types are
        /// ignored.
        /// </summary>
        public void Handle(RecordSetMessage message)
        {
            if (message == null)
            {
                return;
            }

            switch (message.MessageType)
            {
                default:
                    break;

                case RecordSetMessageType.CreateNew:
                    CreateNewRecordSet();
                    break;

                case RecordSetMessageType.CustomSql:
                    // A custom SQL toggle without a record set is ignored.
                    if (message.RecordSet == null)
                    {
                        return;
                    }

                    HandleCustomSqlChange(message);
                    break;

                case RecordSetMessageType.UpdateFilter:
                    HaveUserUpdateFilter(message.RecordSet);
                    break;

                case RecordSetMessageType.ReplaceExisting:
                    ReplaceRecordSet(message.RecordSet, message.ReplacementRecordSet);
                    break;
            }
        }

        /// <summary>
        /// Searches only the top-level nodes for the record set, not nodes nested under containers,
        /// then shows or hides its detail pages.
        /// </summary>
        private void HandleCustomSqlChange(RecordSetMessage message)
        {
            var rootNode = RecordSetNodes.FirstOrDefault(item =>
            {
                return item is RecordSetLevelTreeItemViewModel
                    && ((RecordSetLevelTreeItemViewModel)item).RecordSet == message.RecordSet;
            }) as RecordSetLevelTreeItemViewModel;

            if (rootNode == null)
            {
                return;
            }

            ConfigureDetailPageVisibility(rootNode, !message.RecordSet.UseCustomSql);
        }

        /// <summary>
        /// Selecting the record set's Filter node switches the dialog to the filter page through
        /// the setter.
        /// </summary>
        private void HaveUserUpdateFilter(RecordSetDescriptor recordSet)
        {
            if (recordSet == null)
            {
                return;
            }

            var itemToSelect = FindRecordSetPropertyNode(recordSet, RecordSetPageType.Filter);

            if (itemToSelect != null)
            {
                SelectedRecordSetItem = itemToSelect;
            }
        }

        /// <summary>
        /// Swaps the descriptor in the options and the refresh manager, then rewires the existing
        /// tree node in place instead of rebuilding the tree.
        /// </summary>
        private void ReplaceRecordSet(RecordSetDescriptor oldRecordSet, RecordSetDescriptor newRecordSet)
        {
            if (oldRecordSet == null || newRecordSet == null)
            {
                return;
            }

            Options.ReplaceRecordSet(oldRecordSet, newRecordSet);

            _refreshManager.RemoveRecordSets(oldRecordSet);
            _refreshManager.AddRecordSets(true, newRecordSet);

            var rootNode = FindRecordSetNode(oldRecordSet);

            if (rootNode == null)
            {
                return;
            }

            // The rename handler moves from the old descriptor to the new one, so only the new one
            // updates the title.
            rootNode.RecordSet.PropertyChanged -= RecordSet_PropertyChanged;
            rootNode.RecordSet = newRecordSet;
            rootNode.RecordSet.PropertyChanged += RecordSet_PropertyChanged;
            rootNode.DisplayName = newRecordSet.Name;
            rootNode.PlainName = newRecordSet.Name;
            rootNode.IsExpanded = true;

            // Every child is cast to RecordSetPropertyTreeItemViewModel and pointed at the new
            // descriptor.
            foreach (RecordSetPropertyTreeItemViewModel node in rootNode.Children)
            {
                node.RecordSet = newRecordSet;
            }

            ConfigureDetailPageVisibility(rootNode, !newRecordSet.UseCustomSql);
            // Clearing the selection lets the following assignment pass the same-value check even
            // if this node was already selected, so its page reloads with the new record set.
            _selectedItem = null;
            SelectFirstTreeNodeFound(newRecordSet);
        }
        #endregion

        #region IValidatePropertyPage Implementation
        
        /// <summary>
        /// Passes when no record set page is active; otherwise the active page decides through
        /// CanLeavePage.
        /// </summary>
        public ValidationActionType IsPageDataValid()
        {
            var pageVm = ActiveItem as IRecordSetPageViewModel;

            if (pageVm == null)
            {
                return ValidationActionType.Passed;
            }

            return pageVm.CanLeavePage();
        }
        #endregion

        /// <summary>
        /// Parses DatabaseSetupXml into a new root container. It returns false on a parse failure,
        /// or when there are no connections or no children; only a complete result initializes the
        /// options, together with FieldsInUse.
        /// </summary>
        public bool LoadSetupXML()
        {
            List<IDatabaseConnectionDescriptor> connections = new List<IDatabaseConnectionDescriptor>();
            var root = new RecordSetContainer(Options.DatabaseConnectionsPath, true);

            if (!SchemaEngine.ParseSetupDataXml(DatabaseSetupXml, Options, connections, root))
            {
                return false;
            }

            if (connections == null || connections.Count == 0 || root == null || !root.HasChildren)
            {
                return false;
            }

            Options.InitializeConnections(connections);
            Options.InitializeRecordSets(root, FieldsInUse);
            return true;
        }

        /// <summary>
        /// Delegates to the options, which fill the given list.
        /// </summary>
        public void GetFieldNameUpdates(List<FieldNameChange> updates)
        {
            Options.GetFieldNameUpdates(updates);
        }

        /// <summary>
        /// Queues a refresh for one record set; its completion arrives through
        /// OnRecordSetRefreshComplete.
        /// </summary>
        public void RefreshRecordSet(RecordSetDescriptor recordSet)
        {
            _refreshManager.RefreshRecordSet(recordSet);
        }

        /// <summary>
        /// Applies the busy cursor only when the dialog view exists.
        /// </summary>
        public void ShowBusyIndicator()
        {
            if (_dialogView != null)
            {
                BusyCursor.SetBusy(_dialogView);
            }
        }

        /// <summary>
        /// Shows a notification only when the record set has a current error.
        /// </summary>
        public void DisplayRecordSetError(RecordSetDescriptor recordSet)
        {
            if (recordSet == null || recordSet.CurrentError == RecordSetError.None)
            {
                return;
            }

            var message = FormatRecordSetError(recordSet);
            NotificationService.Notify(message, Resources.RecordSetErrorCaption, 
                                            NotificationResultOption.Ok, 
                                            NotificationImage.Exclamation);
        }

        /// <summary>
        /// Returns null when there is no error. The detail comes from the exception message, or
        /// failing that a non-blank CurrentErrorMessage. With no detail, for example no exception
        /// and a blank message, the shorter format with only the name and error name is used.
        /// </summary>
        public string FormatRecordSetError(RecordSetDescriptor recordSet)
        {
            if (recordSet == null || recordSet.CurrentError == RecordSetError.None)
            {
                return null;
            }

            string errorMessage = recordSet.CurrentException != null ? recordSet.CurrentException.Message
                                : (string.IsNullOrWhiteSpace(recordSet.CurrentErrorMessage) 
                                ? null : recordSet.CurrentErrorMessage);

            string result = null;

            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                result = string.Format(Resources.RecordSetErrorFormat, recordSet.Name,
                    recordSet.GetErrorName(recordSet.CurrentError));
            }
            else
            {
                result = string.Format(Resources.RecordSetErrorFormatMsg, recordSet.Name,
                    recordSet.GetErrorName(recordSet.CurrentError), errorMessage);
            }

            return result;
        }
    }
}
