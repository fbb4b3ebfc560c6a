/*
 * Binds WindowsServiceControllerViewModel to itself in singleton scope, so each kernel shares one
 * instance.
 */
using Seagull.Administration.Module.WindowsServices.ViewModels;
using Ninject.Modules;

namespace Seagull.Administration.Module.WindowsServices
{
  public class NinjectBindings : NinjectModule
  {
    #region Public methods

    public override void Load()
    {
      Bind<WindowsServiceControllerViewModel>().ToSelf().InSingletonScope();
    }

    #endregion
  }
}
