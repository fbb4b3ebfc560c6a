/*
 * Registers seven types with the Ninject kernel, each bound to itself in singleton scope, so every
 * resolve of one of them from that kernel returns the same shared instance.
 */
using Ninject.Modules;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.IntegrationUI.Messaging;

namespace Seagull.IntegrationUI.Management
{
    public class NinjectBindings : NinjectModule
    {
        /// <summary>
        /// Ninject calls this when the module loads; a type added here without InSingletonScope
        /// would get a new instance on each resolve, since Ninject's default scope is transient.
        /// </summary>
        public override void Load()
        {
            Bind<ModelRoot>().ToSelf().InSingletonScope();
            Bind<IntegrationServerCollection>().ToSelf().InSingletonScope();
            Bind<MessageWatcher>().ToSelf().InSingletonScope();
            Bind<IntegrationFileDialog>().ToSelf().InSingletonScope();
            Bind<ErrorMessagesViewModel>().ToSelf().InSingletonScope();
            Bind<MainIntegrationDashboardViewModel>().ToSelf().InSingletonScope();
            Bind<AddDeploymentViewModel>().ToSelf().InSingletonScope();
        }
    }
}
