using System.Windows;

namespace Seagull.Administration.Console
{
    /// <summary>
    /// The console application: hands its command line to the bootstrapper, which shows the console.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new AppBootstrapper().Start(e.Args);
        }
    }
}
