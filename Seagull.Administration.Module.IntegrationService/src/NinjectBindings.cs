using Ninject.Modules;

namespace Seagull.Administration.Module.IntegrationService
{
    /// <summary>
    /// Loads the dashboard's own bindings (001) into the console's kernel with this module.
    /// </summary>
    public class NinjectBindings : NinjectModule
    {
        public override void Load()
        {
            Kernel.Load(new INinjectModule[] { new IntegrationUI.Management.NinjectBindings() });
        }
    }
}
