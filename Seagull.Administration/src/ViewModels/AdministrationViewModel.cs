/*
 * Hosts the administration pages as a Caliburn conductor that keeps one module active at a time.
 * On initialization it resolves every module from the kernel, splits them by license and announces
 * the result. It then adds only the licensed modules, sorted by category and sort key, as items.
 * Register or unregister switches on the command line make it run each module's registration step
 * and then shut the application down. Otherwise it builds the grouped tree shown in the view,
 * selects a start page, and keeps the tree selection and the active item in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Common.Messages;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Messages;
using Seagull.Administration.Properties;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.Security;
using Seagull.Wpf;
using Seagull.Wpf.ExtensionMethods;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.Administration.ViewModels
{
    public class AdministrationViewModel : Conductor<IAdministrationModule>.Collection.OneActive
    {
        private readonly IKernel _kernel;
        private readonly IEventAggregator _eventAggregator;
        private readonly AdministrationModuleContext _context;
        private readonly ModuleLicenseStatus _moduleLicenseStatus;
        private readonly Log _log;
        private readonly INotification _notification;
        private ModuleListItemViewModel _selectedModule;
        /// <summary>
        /// Starts as an empty list so bindings have a value before InitModuleList replaces it.
        /// </summary>
        private List<ModuleListItemViewModel> _moduleList = new List<ModuleListItemViewModel>();

        [Inject]
        public AdministrationViewModel(IKernel kernel, IEventAggregator eventAggregator,
            AdministrationModuleContext context, ModuleLicenseStatus moduleLicenseStatus, Log log, INotification notification)
        {
            _log = log;
            _kernel = kernel;
            _eventAggregator = eventAggregator;
            _context = context;
            _moduleLicenseStatus = moduleLicenseStatus;
            _notification = notification;
        }

        protected override void OnInitialize()
        {
            // Resolves every IAdministrationModule binding, licensed or not, so the license split
            // below sees them all.
            var modules = _kernel.GetAll<IAdministrationModule>().ToList();

            _moduleLicenseStatus.Load(modules);
            var unlicensedFeaturesFound = _moduleLicenseStatus.UnlicensedFeaturesFound;

            // Published before any module is added as an item. The first flag is false only when
            // the kernel returned no modules.
            _eventAggregator.Publish(new UnlicensedFeatureMessage(modules.Count > 0, unlicensedFeaturesFound, _context.BarTenderEdition == BtSystem.Support.BtEdition.Trial));

            //Sort modules
            var actuallyLoadedModulesSorted = from module in _moduleLicenseStatus.LicensedModules
                orderby module.Category, module.SortKey
                select module;

            var args = _context.Args;


            // Each switch is removed from the shared argument dictionary once read, so later
            // readers of the context no longer see it.
            bool register = args.ContainsKey(GlobalCommandLineOptions.Register);
            if (register)
            {
                args.Remove(GlobalCommandLineOptions.Register);
            }

            bool unregister = args.ContainsKey(GlobalCommandLineOptions.Unregister);
            if (unregister)
            {
                args.Remove(GlobalCommandLineOptions.Unregister);
            }


            //Activate modules
            foreach (var module in actuallyLoadedModulesSorted)
            {
                // Hooked so a HasDataChanged change can re-evaluate CanApply. It is unhooked in
                // OnDeactivate when the conductor closes.
                module.PropertyChanged += module_PropertyChanged;
                Items.Add(module);
                // InitModule runs for every added module. Register or Unregister follows only when
                // that switch was given, and both run in that order if both were given.
                InitializeModule(module, register, unregister);

                
            }

            if (register || unregister)
            {
                //Exit after registration process
                _log.Info("Exiting after registration/unregistration.");
                // Shutdown is requested and the method returns early, so no tree is built, no
                // start page is selected and no permissions message is sent.
                System.Windows.Application.Current.Shutdown();
                Thread.Sleep(500);
                return;
            }

            if (Items.Any())
            {
                InitModuleList();

                // Takes the first StartPage value. Without it, the first licensed module in
                // category and sort-key order is shown.
                string modulePath = args.ContainsKey(GlobalCommandLineOptions.StartPage) ? args[GlobalCommandLineOptions.StartPage][0] : Items.First().PagePath;
                SelectItem(modulePath);
            }


            // Sent only after the modules are in place, carrying the current user's effective
            // permissions as an array.
            var currentUserEffectivePermissions = SecurityManager.Instance.GetCurrentUserEffectivePermissions();

            _eventAggregator.Publish(new CurrentUserPermissionsChangedMessage(currentUserEffectivePermissions.ToArray()));

            base.OnInitialize();
        }

        /// <summary>
        /// A null module is skipped entirely.
        /// </summary>
        private void InitializeModule(IAdministrationModule module, bool register, bool unregister)
        {
            if (module != null)
            {
                module.InitModule();
                if (register)
                {
                    _log.Info("Registering module '{0}'", module.DisplayName);
                    module.Register();
                }

                if (unregister)
                {
                    _log.Info("Unregistering module '{0}'", module.DisplayName);
                    module.Unregister();
                }
            }                       
        }
      
        private void InitModuleList()
        {
            // Sorting on !IsRoot puts each category's root before its other modules, since false
            // sorts before true, so the loop meets a root before its children.
            var orderedModules = from item in Items
                orderby item.Category, !item.IsRoot, item.SortKey
                select item;

            var tempList = new List<ModuleListItemViewModel>();

            // A child is attached to the most recent root, even one from an earlier category.
            // Children met before any root are left out of the tree.
            ModuleListItemViewModel currentViewModelRoot = null;
            foreach (var adminModule in orderedModules)
            {
                // Root
                if (adminModule.IsRoot)
                {
                    currentViewModelRoot = new ModuleListItemViewModel(adminModule);
                    tempList.Add(currentViewModelRoot);
                }
                else if (currentViewModelRoot != null)
                {
                    // Child-Modules
                    currentViewModelRoot.Items.Add(new ModuleListItemViewModel(adminModule));
                }
            }

            // Replaced as a whole so a single change notification rebuilds the bound tree.
            ModuleList = tempList;
        }

        public List<ModuleListItemViewModel> ModuleList
        {
            get { return _moduleList; }
            private set
            {
                _moduleList = value;
                NotifyOfPropertyChange(() => ModuleList);
            }
        }

        /// <summary>
        /// Set from the tree view and from SelectModuleListItem. Only a different value shows the
        /// busy cursor, notifies and may activate a module.
        /// </summary>
        public ModuleListItemViewModel SelectedModule
        {
            get { return _selectedModule; }
            set
            {
                if (value != _selectedModule)
                {
                    BusyCursor.Wait();
                    _selectedModule = value;
                    NotifyOfPropertyChange(() => SelectedModule);

                    // The ActiveItem check stops a loop. Activation leads to
                    // OnActivationProcessed, which sets this property again with the same item,
                    // and the equality check above then ends it.
                    if (_selectedModule != null && ActiveItem != _selectedModule.AdministrationModule)
                    {
                        ActiveItem = _selectedModule.AdministrationModule;
                    }
                }
            }
        }

        [Localizable(false)]
        public void SelectItem([Localizable(false)] string modulePath)
        {
            if (!string.IsNullOrWhiteSpace(modulePath))
            {
                // Compares the upper-cased PagePath with the argument upper-cased and stripped of
                // all whitespace. For example, 'system db' becomes 'SYSTEMDB'. With no match, the
                // active page stays unchanged.
                var module = Items.Where(item => item.PagePath.ToUpper() == Regex.Replace(modulePath.ToUpper(), @"\s", string.Empty, RegexOptions.Compiled)).DefaultIfEmpty(null).First();
                if (module != null)
                {
                    ActivateItem(module);
                }
            }        
        }
        private void SelectModuleListItem(IAdministrationModule selectedModule)
        {
            if (selectedModule != null)
            {
                // Searches roots and their children. A module with no tree entry, such as a child
                // left out for lack of a root, sets the selection to null.
                var listItem = ModuleList.Flatten(x => x.Items).Where(item => item.AdministrationModule == selectedModule).DefaultIfEmpty(null).First();
                SelectedModule = listItem;
            }
        }

        /// <summary>
        /// Runs after each activation, so CanHelp is re-evaluated and the tree also follows
        /// activations that began elsewhere, such as SelectItem.
        /// </summary>
        protected override void OnActivationProcessed(IAdministrationModule item, bool success)
        {
            NotifyOfPropertyChange(() => CanHelp);
            SelectModuleListItem(item);
            base.OnActivationProcessed(item, success);
        }

        protected override void OnDeactivate(bool close)
        {
            // Handlers are removed only on a real close, since a plain deactivation can be
            // followed by reactivation.
            if (close)
            {
                foreach (var module in Items)
                {
                    module.PropertyChanged -= module_PropertyChanged;
                }
            }

            base.OnDeactivate(close);
        }

        private void module_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var module = sender as IAdministrationModule;
            if (module != null &&
                e.PropertyName == Seagull.Framework.Utility.PropertyUtility.GetPropertyName(() => module.HasDataChanged))
            {
                NotifyOfPropertyChange(() => CanApply);
            }
        }

        #region Commands

        /// <summary>
        /// Apply catches save errors per module, so the close request is sent even when a save
        /// failed.
        /// </summary>
        public void Ok()
        {
            Apply();

            _eventAggregator.Publish(new CloseRequestMessage(false));
        }

        public void Apply()
        {
            // Each module saves on its own. A failure is shown to the user and logged, and the
            // loop moves on to the next module.
            foreach (var module in Items)
            {
                if (module.CanSave)
                {
                    try
                    {
                        module.Save();
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format(Resources.GeneralException_Save, module.DisplayName, ex.Message);
                        _notification.Notify(message, Resources.ApplicationName, NotificationResultOption.OK, NotificationImage.Error);
                        _log.Error(ex.Message);
                    }
                }
            }
        }

        public bool CanApply
        {
            // True when at least one page reports that it can save.
            get { return Items.Where(module => module.CanSave).Any(); }
        }

        public void Cancel()
        {
            _eventAggregator.Publish(new CancelRequestMessage(false));
        }

        public void Help()
        {
            // Opens the active page's help file at its keyword. F1Help calls this only when
            // CanHelp holds.
            System.Windows.Forms.Help.ShowHelp((Control)null, ActiveItem.HelpPath, ActiveItem.HelpKeyword);
        }

        public void F1Help()
        {
            if (CanHelp)
            {
                Help();
            }
        }

        /// <summary>
        /// Requires an active page with both a non-blank help path and a non-blank keyword. It is
        /// re-notified after each activation.
        /// </summary>
        public bool CanHelp
        {
            get
            {
                if (ActiveItem == null)
                {
                    return false;
                }

                return !string.IsNullOrWhiteSpace(ActiveItem.HelpPath) &&
                       !string.IsNullOrWhiteSpace(ActiveItem.HelpKeyword);
            }
        }

        #endregion
    }
}
