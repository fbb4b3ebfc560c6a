/*
 * Registers the security model and the user search view model with Ninject as singletons, so every
 * resolution from the kernel shares one instance of each.
 */
using Ninject.Modules;

using Seagull.Administration.Common.Models;
using Seagull.Administration.Module.Security.Models;
using Seagull.Administration.Module.Security.ViewModels;

namespace Seagull.Administration.Module.Security
{
    public class NinjectBindings : NinjectModule
    {
        public override void Load()
        {
            Bind<SecurityModel>().ToSelf().InSingletonScope();
            Bind<UserSearchViewModel>().ToSelf().InSingletonScope();
        }
    }
}
