/*
 * Registers the module's Ninject bindings when it is loaded into a kernel. The options objects,
 * the message box and the schema engine each resolve to one shared instance per kernel, while the
 * data viewer is created anew on each request. The page interface gets several bindings, so
 * resolving all of them yields every page view model, each a singleton.
 */
#region Directives
using System.Linq;
using Ninject.Modules;
using TorraTia.ConnectionDialog.Interfaces;
using TorraTia.ConnectionDialog.Model;
using TorraTia.ConnectionDialog.ViewModels;
using TorraTia.DataAccess;
using TorraTia.Interfaces;
using TorraTia.Wizard.Model;
using TorraTia.Components.ViewModels;
using Seagull.WizardFramework;
using Seagull.Wpf.Mvvm.Services;
using Seagull.Wpf.Mvvm;
using Ninject;
#endregion


namespace TorraTia
{
	/// <summary>
	/// Module that describes bindings specific to the Configuration module.
	/// </summary>
	public class NinjectBindings : NinjectModule
	{
		/// <summary>
		/// Load bindings.
		/// </summary>
		public override void Load()
		{
			Bind<IDatabaseWizardOptions>().To<DatabaseWizardOptions>().InSingletonScope();
			Bind<IWizardMessageBox>().To<WizardMessageBoxViewModel>().InSingletonScope();
			Bind<IConnectionDialogOptions>().To<DatabaseConnectionDialogOptions>().InSingletonScope();
			Bind<ISchemaEngine>().To<DbSchemaEngine>().InSingletonScope();

			// A notification service bound earlier, for example by a host, is kept, because a
			// second binding would make a single-instance request for the interface ambiguous.
			if (!Kernel.GetBindings(typeof(INotification)).Any())
			{
				Bind<INotification>().To<MessageBoxNotification>().InSingletonScope();
			}

			// No scope is given, so Ninject's default transient scope applies.
			Bind<DataViewerViewModel>().ToSelf();

			// This is the part that helps align each page binding to the desired IRecordSetPageViewModel for auto-wiring up to Sql Page
			Bind<IRecordSetPageViewModel>().To<BlankPageViewModel>().InSingletonScope();
			Bind<IRecordSetPageViewModel>().To<MultiRecordSetPageViewModel>().InSingletonScope();

			Bind<IRecordSetPageViewModel>().To<ConnectionPageViewModel>().InSingletonScope();
			Bind<IRecordSetPageViewModel>().To<FieldsPageViewModel>().InSingletonScope();
			Bind<IRecordSetPageViewModel>().To<FilterPageViewModel>().InSingletonScope();
			Bind<IRecordSetPageViewModel>().To<ResultsPageViewModel>().InSingletonScope();
			Bind<IRecordSetPageViewModel>().To<SelectedTablesJoinsPageViewModel>().InSingletonScope();
			Bind<IRecordSetPageViewModel>().To<SortOrderPageViewModel>().InSingletonScope();
			Bind<IRecordSetPageViewModel>().To<SqlPageViewModel>().InSingletonScope();
		}
	}
}
