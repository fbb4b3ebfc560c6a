using System.Linq;
using Caliburn.Micro;
using Ninject;

namespace TorraTia
{
	/// <summary>
	/// Sets up the container the wizard and the Database Setup dialog are made from, when the host has none:
	/// the library's bindings, a window manager and an event aggregator, answering Caliburn's IoC.
	/// </summary>
	public class ConfigurationManagerBootstrapper
	{
		private IKernel _kernel;

		public void Start()
		{
			_kernel = new StandardKernel(new NinjectBindings());
			_kernel.Bind<IWindowManager>().To<WindowManager>().InSingletonScope();
			_kernel.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();
			IoC.GetInstance = (service, key) => _kernel.Get(service);
			IoC.GetAllInstances = service => _kernel.GetAll(service);
			IoC.BuildUp = instance => { };
		}
	}
}
