using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Console.Properties;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Messages;
using Seagull.Administration.ViewModels;
using Seagull.Framework.Logging;
using Seagull.Framework.OS;
using Seagull.Security;
using Seagull.Wpf.Mvvm.Services;

namespace Seagull.Administration.Console
{
    /// <summary>
    /// Builds the Ninject kernel from the host services and 004's bindings (which load the modules through the
    /// PluginLocator), shows the console, and carries out its close, cancel and licence messages.
    /// </summary>
    public class AppBootstrapper : IHandle<CloseRequestMessage>, IHandle<CancelRequestMessage>, IHandle<UnlicensedFeatureMessage>
    {
        private readonly IKernel _kernel = new StandardKernel();
        private AdministrationViewModel _console;

        public IKernel Kernel
        {
            get { return _kernel; }
        }

        public void Start(string[] commandLine)
        {
            Configure(commandLine);
            _kernel.Get<IEventAggregator>().Subscribe(this);
            _console = _kernel.Get<AdministrationViewModel>();
            _console.DisplayName = _kernel.Get<AdministrationModuleContext>().ApplicationName;
            _kernel.Get<IWindowManager>().ShowWindow(_console);
        }

        /// <summary>
        /// The context from the command line and the installed edition, the host services, then 004's bindings.
        /// </summary>
        public void Configure(string[] commandLine)
        {
            var context = new AdministrationModuleContext(ParseArgs(commandLine), Resources.ApplicationName,
                Licensing.Edition, Licensing.IsTrial, Elevation.IsElevated());

            _kernel.Bind<AdministrationModuleContext>().ToConstant(context);
            _kernel.Bind<IEventAggregator>().To<EventAggregator>().InSingletonScope();
            _kernel.Bind<IWindowManager>().To<WindowManager>().InSingletonScope();
            _kernel.Bind<INotification>().To<MessageBoxNotification>().InSingletonScope();
            _kernel.Bind<IFileNameService>().To<FileNameService>().InSingletonScope();
            _kernel.Bind<Log>().ToSelf().InSingletonScope();
            // Caliburn's IoC (the modules' IoC.Get) resolves from this kernel, as a Caliburn bootstrapper wires it.
            IoC.GetInstance = (service, key) => _kernel.Get(service);
            IoC.GetAllInstances = service => _kernel.GetAll(service);
            _kernel.Load(new[] { new NinjectBindings() });
        }

        /// <summary>
        /// "/name=value1,value2" or "-name" gives the key "name" (any case) with its values.
        /// </summary>
        public static IDictionary<string, string[]> ParseArgs(IEnumerable<string> commandLine)
        {
            var args = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            foreach (var arg in commandLine.Where(a => a.StartsWith("/") || a.StartsWith("-")))
            {
                var parts = arg.Substring(1).Split(new[] { '=' }, 2);
                args[parts[0]] = parts.Length > 1 ? parts[1].Split(',') : new string[0];
            }
            return args;
        }

        public void Handle(CloseRequestMessage message)
        {
            _console.TryClose();
        }

        public void Handle(CancelRequestMessage message)
        {
            _console.TryClose();
        }

        /// <summary>
        /// Unlicensed modules are already left out of the console; when none is left, or the trial has expired, it says
        /// so and ends.
        /// </summary>
        public void Handle(UnlicensedFeatureMessage message)
        {
            string text = !message.InstalledFeaturesFound ? Resources.NoModulesInstalled
                : message.IsExpiredTrial ? Resources.TrialExpired
                : message.UnlicensedFeaturesFound == UnlicensedFeaturesFound.All ? Resources.NoModulesLicensed
                : message.UnlicensedFeaturesFound == UnlicensedFeaturesFound.Some ? Resources.SomeModulesUnlicensed : null;
            if (text == null)
            {
                return;
            }
            _kernel.Get<INotification>().Notify(text, Resources.ApplicationName, NotificationResultOption.OK, NotificationImage.Warning);
            if (message.UnlicensedFeaturesFound != UnlicensedFeaturesFound.Some)
            {
                Application.Current.Shutdown();
            }
        }
    }
}
