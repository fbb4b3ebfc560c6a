/*
 * Registers the administration services as singletons, then resolves the plugin locator at once to
 * learn which module assemblies loaded. When any did, the Ninject modules in those assemblies are
 * loaded into the kernel. Every class in them that implements IAdministrationModule is then bound
 * to all its interfaces.
 */
using System.Linq;
using Ninject;
using Ninject.Extensions.Conventions;
using Ninject.Modules;
using Seagull.Administration.Common;
using Seagull.Administration.Common.Models;
using Seagull.Administration.Interfaces;

namespace Seagull.Administration
{
    public class NinjectBindings : NinjectModule
    {
        private PluginLocator _locator;

        public override void Load()
        {

            Bind<SystemDatabaseWizardHelper>().ToSelf().InSingletonScope();

            Bind<PluginLocator>().ToSelf().InSingletonScope();

            Bind<ISystemServiceStatusModel>().To<SystemServiceStatusModel>().InSingletonScope();

            Bind<ISystemDbStatusModel>().To<SystemDbStatusModel>().InSingletonScope();

            _locator = Kernel.Get<PluginLocator>();
            if (_locator.Plugins.Any())
            {
                Kernel.Load(_locator.Plugins);
                Kernel.Bind(x => x.From(_locator.Plugins).SelectAllClasses().InheritedFrom<IAdministrationModule>().BindAllInterfaces());
            }
        }
    }
}
