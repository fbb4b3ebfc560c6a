/*
 * Wraps one administration module as a node in the module tree. Its caption comes from the
 * module's display name, and it holds an observable list of child nodes. The parent view model
 * fills Items only for root modules, so child nodes keep an empty list.
 */
using System.Collections.ObjectModel;
using Caliburn.Micro;
using Seagull.Administration.Interfaces;

namespace Seagull.Administration.ViewModels
{
    public class ModuleListItemViewModel : PropertyChangedBase
    {
        private IAdministrationModule _administrationModule;
        private ObservableCollection<ModuleListItemViewModel> _items;

        public ModuleListItemViewModel(IAdministrationModule administrationModule)
        {
            AdministrationModule = administrationModule;
            Items = new ObservableCollection<ModuleListItemViewModel>();
        }

        public IAdministrationModule AdministrationModule
        {
            get { return _administrationModule; }
            private set
            {
                _administrationModule = value;
                NotifyOfPropertyChange(() => AdministrationModule);
            }
        }

        public ObservableCollection<ModuleListItemViewModel> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                NotifyOfPropertyChange(() => Items);
            }
        }

        /// <summary>
        /// Has no change notification of its own. It reads DisplayName on each get and gives empty
        /// text when no module is set.
        /// </summary>
        public string Caption
        {
            get { return AdministrationModule == null ? string.Empty : AdministrationModule.DisplayName; }
        }
    }
}
