using System.Windows;

namespace Seagull.Administration.Console
{
    /// <summary>
    /// The console application: hands its command line to the bootstrapper, which shows the console.
    /// </summary>
    public partial class App : Application
    {
        // Held here: the event aggregator keeps its subscribers only weakly.
        private readonly AppBootstrapper _bootstrapper = new AppBootstrapper();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _bootstrapper.Start(e.Args);
        }
    }
}
