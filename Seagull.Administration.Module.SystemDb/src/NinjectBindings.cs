/*
 * Registers the module's injection bindings so that six model interfaces all resolve to one shared
 * SystemDbModel singleton, and SharedDataModel resolves to its own singleton.
 */
using Ninject.Infrastructure;
using Ninject.Modules;
using Seagull.Administration.Module.SystemDb.Models;

namespace Seagull.Administration.Module.SystemDb
{
    public class NinjectBindings : NinjectModule
    {
        public override void Load()
        {
            // Ninject's generic Bind takes at most four service types, so the binding
            // configuration is taken from this binding and reused below.
            var binding = ((IHaveBindingConfiguration)Bind<IConnectionStatusModel, ISystemDbSetupModel, IMaintenanceStatusModel, IMaintenanceSetupModel>().To<SystemDbModel>().InSingletonScope()).BindingConfiguration;
            // Reusing the same configuration object shares its singleton scope, so this interface
            // gets the same SystemDbModel instance as the four above.
            Kernel.AddBinding(new Ninject.Planning.Bindings.Binding(typeof(IAdminTasksModel), binding));
            Kernel.AddBinding(new Ninject.Planning.Bindings.Binding(typeof(ISystemDbSizeModel), binding));

            Bind<SharedDataModel>().ToSelf().InSingletonScope();
        }
    }
}
