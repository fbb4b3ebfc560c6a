using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Interfaces;
using Seagull.IntegrationUI.CloudStorage.ViewModels;
using Seagull.Security;

namespace Seagull.Administration.Module.CloudStorage.ViewModels
{
    /// <summary>
    /// The console page of the storage accounts: shows 007's controller and saves its accounts.
    /// </summary>
    public class MainViewModel : AdministrationModuleScreen<MainViewModel>
    {
        [Inject]
        public MainViewModel(ControllerViewModel controller)
        {
            Controller = controller;
            Controller.ConductWith(this);
            Controller.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "HasDataChanged" && !IsDuringSave)
                    HasDataChanged = Controller.HasDataChanged;
            };

            DisplayName = IntegrationUI.CloudStorage.Properties.Resources.AccountList_Title;
            Category = AdministrationModuleCategories.IntegrationServiceCategory;
            PageId = "CloudStorage";
            SortKey = "100 CloudStorage";
            IsRoot = true;
            Editions = Licensing.SupportedEditionsForFeature(Licensing.SecurityFeature.FundamentalPrintFunctions);
        }

        public ControllerViewModel Controller { get; private set; }

        protected override void OnInitModule()
        {
            Controller.CheckPermissions();
        }

        protected override void OnSave()
        {
            Controller.SaveAccounts();
            base.OnSave();
        }
    }
}
