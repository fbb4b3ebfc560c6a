using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;

using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.OS;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Host;
using Seagull.Services.Hosts.PrintScheduler.WindowsService.Properties;

namespace Seagull.Services.Hosts.PrintScheduler.WindowsService
{
    // This is the main executable and deviates a bit from the other windows services due to some of its unique capabilities.
    // You can enter parameters on the command line to install this service, uninstall the service, or run it in console mode.
    // NOTE: see class: PrintSchedulerWCFService for the WCF service implementation.

    internal static class Program
    {
        private enum RunMode { Service, Console, Install, Uninstall }
        private static Log _log = new Log();
        /// <summary>
        /// Entries are lower case because each argument is lowered before the lookup.
        /// </summary>
        private static string[] _validCommandLineSwitches = new string[] { "/help", "/console", "/service", "/uninstall", "/install", "/elevated" };
        /// <summary>
        /// Read once when the type is initialised; config changes after that are not seen.
        /// </summary>
        private static string _defaultServiceInstanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");

        /// <summary>
        /// Called when this executable is run from the command line.
        /// </summary>
        /// <param name="args">String array of space separated arguments.</param>
        private static void Main(string[] args)
        {
            // Check for input arguments.
            if (args.Length > 0)
            {
                // First check to see if we have an instanceName on the command line.
                string commandLineString = Environment.CommandLine;
                // Without a switch this resolves to the configured default instance name,
                // "Service" unless config overrides it.
                string instanceName = GetInstanceName(commandLineString);
                _log.Info("Service Command Line: " + commandLineString);
                if (!string.IsNullOrWhiteSpace(instanceName))
                {
                    _log.Info("Service Instance Name: " + instanceName);
                }
                // Set the environment variable for InstanceName.
                if (!string.IsNullOrWhiteSpace(instanceName))
                {
                    // The variable is set before any service object is built, so later code in
                    // this process can read the instance name from the environment.
                    Environment.SetEnvironmentVariable("InstanceName", instanceName);
                }

                // Validate the command line arguments.  We have to define /instancename here because we are firing early in the program exection.
                bool invalidCommandLineArgs = ValidateCommandLineArgs(args);
                // A true result means at least one argument is invalid.
                if (invalidCommandLineArgs == true)
                {
                    // Throw some help text into the log file.
                    _log.Error("One or more command line arguments are invalid.");
                    DisplayHelpText();

                    // Exit the application.
                    return;
                }

                // Find out what the user wants us to do... two of these 6 are mutually exclusive so we will need to verify that.
                bool showHelp = args.Contains("/help", StringComparer.InvariantCultureIgnoreCase);
                bool console = args.Contains("/console", StringComparer.InvariantCultureIgnoreCase);
                bool service = args.Contains("/service", StringComparer.InvariantCultureIgnoreCase);
                bool uninstall = args.Contains("/uninstall", StringComparer.InvariantCultureIgnoreCase);
                bool install = args.Contains("/install", StringComparer.InvariantCultureIgnoreCase);
                bool elevated = args.Contains("/elevated", StringComparer.InvariantCultureIgnoreCase);

                // Check to ensure install and uninstall are not both true.
                if (install == true)
                {
                    if (uninstall == true)
                    {
                        // Throw error message to console saying there is a problem with /install and /uninstall on command line
                        _log.Error("Both /Install and /Uninstall options can not both be specified on the command line.");
                        DisplayHelpText();

                        // Exit the application.
                        return;
                    }
                }

                // Check to ensure /console and /service are not both true.
                if (console == true)
                {
                    if (service == true)
                    {
                        // Throw error message to console saying there is a problem with /console and /service on command line.
                        _log.Error("/Console and /Service can not both be specified on the command line.");
                        DisplayHelpText();

                        // Exit the application.
                        return;
                    }
                }

                // Get all config parameters ('/ConfigParameter' switch) passed in the command line.
                Dictionary<string, string> configParameters = GetConfigParameter(commandLineString);

                // Evaluate each of our arguments and perform an action based on the input.
                if (showHelp == true)
                {
                    //Display usage info to console:
                    DisplayHelpText();

                    // Exit the application.
                    return;
                }

                // Uninstalling the service..
                if (uninstall == true)
                {
                    // A process started with /elevated is treated as already running as
                    // administrator and does not try to elevate again.
                    bool runningAsAdmin = elevated;
                    DoInstall(RunMode.Uninstall, args, runningAsAdmin, instanceName, configParameters);
                }
                else if (install == true)
                {
                    bool runningAsAdmin = elevated;
                    DoInstall(RunMode.Install, args, runningAsAdmin, instanceName, configParameters);
                }
                else if (console == true)
                {
                    //  Running the service and WCF server in console mode (for debugging)
                    try
                    {
                        // Check to see if there is already a service running
                        if (!IsServiceInstanceRunning(instanceName, commandLineString))
                        {
                            // Console mode only starts when no matching service or process is
                            // found, or the user chose to stop the running service and it stopped.
                            PrintSchedulerWCFService service1 = new PrintSchedulerWCFService(instanceName, configParameters);

                            // Run the service from the console.
                            service1.RunInConsole = true;

                            // Get the handle to the console main window and set it as parent handle
                            service1.ParentWindow = Process.GetCurrentProcess().MainWindowHandle;

                            // Start the service up.
                            service1.Start();

                            // Press <ENTER> to stop the service.
                            _log.Info("All services are running.");
                            _log.Info("Press <ENTER> to terminate service.");

                            // Blocks the console until Enter, keeping the hosted service alive for
                            // debugging.
                            Console.ReadLine();

                            // Stop the service.
                            service1.Stop();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Startup failures are logged and the process exits without rethrowing.
                        _log.Error(Resource.IDS_ErrorStartingService, ex.Message);
                    }

                    // Exit the application.
                    return;
                }
                else if (service == true)
                {
                    // Call StartService if we were run by a Service Control Manager or by an application that is trying to
                    // cause the ServiceBase.OnStart method of this service to be invoked.

                    // There is discussion in the help file for the ServiceBase class about using the OnStart and Run methods.
                    // We do not need to call the OnStart override from our code since it is called automatically by the system.

                    // StartService will fall through to OnStart which loads our service and starts it up.  Internally it then
                    // calls ServiceBase.Run using our windows service object and starts it up as well.
                    StartService(instanceName, commandLineString, true, configParameters);
                }
                else
                {
                    // We don't know what the person wants, so show the help text.
                    DisplayHelpText();
                }

                // Finally
                return;
            }
            else
            {
                // nothing was entered on the command line... distribute some help :-)
                DisplayHelpText();
                return;
            }
        }

        /// <summary>
        /// Validates the command line arguments.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        private static bool ValidateCommandLineArgs(string[] args)
        {
            bool invalidCommandLineArgs = false;
            bool instanceNameSwitch = false;
            bool configurationParameterSwitch = false;
            int instanceNameSwitchCount = 0;

            // If there are only two arguments, and the one we are seeing is the path to this exe, don't break on it, but continue processing below.
            bool areArgsNotEmptyOrNull = (args != null && args.Count() > 1);

            // Validation only runs when there are at least two arguments, so a single argument is
            // never checked here; an unknown lone switch sets no flag below and ends up at the
            // help text.
            if (areArgsNotEmptyOrNull)
            {
                foreach (string arg in args)
                {
                    string argLower = arg.ToLower();

                    if (!_validCommandLineSwitches.Contains(argLower))
                    {
                        if (argLower.StartsWith("/instancename="))
                        {
                            string pattern = "/InstanceName=\"?([\\w-]+)\"?";
                            RegexOptions options = RegexOptions.IgnoreCase;
                            Regex regex = new Regex(pattern, options);
                            instanceNameSwitch = regex.Match(arg).Success;

                            if (instanceNameSwitch == true)
                            {
                                // The count lets a repeated /InstanceName fail validation even
                                // when each copy is well formed.
                                instanceNameSwitchCount++;
                            }
                        }

                        if (argLower.StartsWith("/configparameter="))
                        {
                            string pattern = "/ConfigParameter=\"?(\\w+)=([\\w  %]+)\"?";
                            RegexOptions options = RegexOptions.IgnoreCase;
                            Regex regex = new Regex(pattern, options);
                            configurationParameterSwitch = regex.Match(arg).Success;
                        }
                        // This argument was not one of our built in ones, and not a valid /InstanceName value, so it is invalid.
                        if (!instanceNameSwitch && !configurationParameterSwitch || instanceNameSwitchCount > 1)
                        {
                            invalidCommandLineArgs = true;

                            // Break out of the loop.
                            break;
                        }
                        // reset for the next argument
                        instanceNameSwitch = false;
                        configurationParameterSwitch = false;
                    }
                }
            }
            return invalidCommandLineArgs;
        }

        /// <summary>
        /// Starts the service.
        /// </summary>
        /// <param name="instanceName">Name of the service instance.</param>
        /// <param name="commandLineString">The command line as it was invoked to run the application.</param>
        /// <param name="serviceSwitch">if set to <c>true</c> always try to run in a windows service context.</param>
        /// <param name="configParameters">A dictionary containing the config parameters passed from the command line.</param>
        private static void StartService(string instanceName, string commandLineString, bool serviceSwitch = false, Dictionary<string, string> configParameters = null)
        {
            try
            {
                // Create a new instance of the WCF windows service wrapper.
                WcfWindowsServiceBase WindowsService = new WcfWindowsServiceBase();

                // If we have an instance name, then set the service name to that, otherwise leave alone.
                if (!string.IsNullOrEmpty(instanceName))
                {
                    // Without an instance name the wrapper keeps its own default ServiceName.
                    WindowsService.ServiceName = instanceName;
                }

                // Add the WCF service contained within this .exe to the Windows Service wrapper.
                WindowsService.AddWcfService(new PrintSchedulerWCFService(instanceName, configParameters));

                // Run the windows service if we were started by the operating system.
                ServiceBase.Run(new ServiceBase[] { WindowsService });
            }
            catch (Exception ex)
            {
                _log.Error(Resource.IDS_ErrorStartingService, ex.Message);
            }
        }

        /// <summary>
        /// Iterates running processes looking for a service with the same name.
        /// </summary>
        /// <param name="instanceName">Name of the service instance.</param>
        /// <param name="commandLineString">The command line as it was invoked to run the application.</param>
        /// <returns>True if duplicate instance of the service with same port, otherwise returns false.</returns>
        private static bool IsServiceInstanceRunning(string instanceName, string commandLineString)
        {
            bool alreadyRunning = false;
            string currentInstanceString = string.Empty;

            try
            {
                // There is no need to check if currently a windows service is running if we are running local console application.
                // Check future mode of execution of current Process.
                ServiceController sc = new ServiceController();
                // The service name is built as "PrintScheduler (Service)" for the default
                // instance, the resource name followed by the instance in parentheses.
                sc.ServiceName = Resource.IDS_ServiceName;
                if (!string.IsNullOrEmpty(instanceName))
                {
                    sc.ServiceName = string.Format("{0} ({1})", sc.ServiceName, instanceName);
                }
                // Reading Status throws InvalidOperationException when no such service is
                // installed; the catch below lets the WMI process check run instead.
                if (sc.Status == ServiceControllerStatus.Running || sc.Status == ServiceControllerStatus.StartPending)
                {
                    Console.Write(Resource.IDS_ServiceAlreadyRunning);

                    string response = Console.ReadLine().Trim();
                    if (response.Equals("yes", StringComparison.CurrentCultureIgnoreCase) ||
                        response.Equals("y", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The stop is sent only after a pending start has finished or 10 seconds
                        // have passed, polling every 50 ms.
                        sc.Refresh();
                        Stopwatch stopwatch = Stopwatch.StartNew();
                        while (sc.Status == ServiceControllerStatus.StartPending && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
                        {
                            Thread.Sleep(50);
                            sc.Refresh();
                        }
                        stopwatch.Stop();

                        // Stop the Service with its internal name
                        Console.Write(Resource.IDS_Stopping_Service);
                        sc.Stop();

                        stopwatch = Stopwatch.StartNew();
                        sc.Refresh();
                        // Waits up to 10 seconds for the stop to complete, printing a dot every
                        // 500 ms.
                        while (sc.Status == ServiceControllerStatus.StopPending && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
                        {
                            Thread.Sleep(500);
                            Console.Write(".");
                            sc.Refresh();
                        }
                        Console.WriteLine("");
                        stopwatch.Stop();

                        // Expect the controller status to be stopped now
                        if (sc.Status != ServiceControllerStatus.Stopped)
                        {
                            Console.WriteLine(Resource.IDS_CouldNotStopService);
                            // Returning true keeps the console from starting a second copy beside
                            // a service that is still up.
                            return true;
                        }
                    }
                    else
                    {
                        // do not proceed exit
                        return true;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Service not running
            }
            catch (NotImplementedException)
            {
                // No service control manager on this host (Mono): no service is running.
            }

            // Get our PID so we can filter ourselves out and not match this running instance of the executable
            int currentProcessId = Process.GetCurrentProcess().Id;

            Dictionary<string, string> currentConfigParameters = GetConfigParameter(commandLineString);

            // The query we are going to send to WMI.
            string query = string.Format("select CommandLine, ProcessId from Win32_Process where Name='{0}'", "PrintScheduler.Service.exe");

            // Create a searcher object to contain our results.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

            // Get the results from our query.
            ManagementObjectCollection managementObjectCollection;
            try
            {
                managementObjectCollection = searcher.Get();
            }
            catch (NotImplementedException)
            {
                // No WMI on this host (Mono): no other process of the service can be seen.
                return alreadyRunning;
            }

            // Loop through our ManagementObject list.
            foreach (ManagementObject managementObject in managementObjectCollection)
            {
                // Get the command line string for the object being evaluated.
                string processCommandLine = Convert.ToString(managementObject["CommandLine"]);

                // Get the process id for the object being evaluated.
                uint processId = Convert.ToUInt32(managementObject["ProcessId"]);

                // We should filter ourselves out of this search, just for good measure.
                if (currentProcessId != processId)
                {
                    currentInstanceString = GetInstanceName(processCommandLine);
                    // Other processes without /InstanceName resolve to the default name too, so
                    // they match a console run that also omits it.
                    if (currentInstanceString.Equals(instanceName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Dictionary<string, string> processConfigParameters = GetConfigParameter(processCommandLine);
                        // A process is a duplicate only when its config parameters, including the
                        // default PrintSchedulerPort, match this command line's.
                        if (CompareConfigParameters(currentConfigParameters, processConfigParameters))
                        {
                            alreadyRunning = true;
                            Console.Write(Resource.IDS_ConsoleServiceAlreadyRunning);
                            // We found an instance of the service running, no need to continue.
                            break;
                        }
                    }
                }
            }

            return alreadyRunning;
        }

        private static bool CompareConfigParameters(Dictionary<string, string> expectedConfigParameters, Dictionary<string, string> processConfigParameters)
        {
            // Null is treated like an empty set; two empty sets count as equal.
            bool duplicate = true;

            if (expectedConfigParameters == null && processConfigParameters == null)
            {
                return true;
            }
            else if (expectedConfigParameters == null && processConfigParameters.Count == 0)
            {
                return true;
            }
            else if (processConfigParameters == null && expectedConfigParameters.Count == 0)
            {
                return true;
            }
            else if (expectedConfigParameters == null || processConfigParameters == null)
            {
                return false;
            }
            else
            {
                // Equal counts plus every expected key being present means both sets hold the same
                // keys.
                if (expectedConfigParameters.Count != processConfigParameters.Count)
                {
                    return false;
                }

                foreach (var item in expectedConfigParameters)
                {
                    // Keys use the dictionary's default case-sensitive comparer while values are
                    // compared ignoring case.
                    if (!processConfigParameters.ContainsKey(item.Key) || !(item.Value.Equals(processConfigParameters[item.Key], StringComparison.InvariantCultureIgnoreCase)))
                    {
                        duplicate = false;
                        break;
                    }
                    else
                    {
                        duplicate = true;
                    }
                }
            }

            return duplicate;
        }

        private static string GetInstanceName(string instanceNameString)
        {
            // When no /InstanceName is present the configured default is returned, so callers get
            // that default rather than null or empty.
            string instanceName = _defaultServiceInstanceName;
            string pattern = "\\s*/InstanceName=\"?([\\w-]+)\"?\\s*";
            RegexOptions options = RegexOptions.IgnoreCase;
            Regex regex = new Regex(pattern, options);
            Match match = regex.Match(instanceNameString);
            if (match != null && match.Groups != null && match.Groups.Count == 2)
            {
                instanceName = match.Groups[1].Value;
            }
            return instanceName;
        }

        private static Dictionary<string, string> GetConfigParameter(string commandLineString)
        {
            string pattern = @"/configparameter=""?(\w+)=([\w %]+)""?";
            RegexOptions options = RegexOptions.IgnoreCase;
            Regex regex = new Regex(pattern, options);
            // Each match is taken from the whole command line, so a quoted value keeps its spaces.
            MatchCollection matches = regex.Matches(commandLineString);

            Dictionary<string, string> configParameters = new Dictionary<string, string>();
            foreach (Match match in matches)
            {
                if (match != null && match.Groups != null && match.Groups.Count == 3)
                {
                    // Dictionary.Add throws ArgumentException when the same key is passed twice
                    // with /ConfigParameter.
                    configParameters.Add(match.Groups[1].Value, match.Groups[2].Value.Trim());
                }
            }

            // As a good practice to the base service.. we will be adding the default ServiceDefaultPort to the parameters
            // and use it internally from base service..
            if (!commandLineString.Contains("PrintSchedulerPort"))
            {
                // The default port comes from app config, falling back to
                // ServiceConstants.DefaultServicePort, so every result carries a
                // PrintSchedulerPort entry.
                int printSchedulerPort = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
                configParameters.Add("PrintSchedulerPort", printSchedulerPort.ToString());
            }
            return configParameters;
        }

        /// <summary>
        /// Shows help text.
        /// </summary>
        private static void DisplayHelpText()
        {
            // Command line help.
            string appName = Assembly.GetExecutingAssembly().GetName().Name;
            string versionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // appName fills both {0} and {2} of the help text, with the version in {1}.
            Console.WriteLine(Resource.IDS_Help, appName, versionString, appName);
        }

        /// <summary>
        /// Performs the install or uninstall of the service.
        /// </summary>
        /// <param name="runMode">The mode in which we are running (install or uninstall).</param>
        /// <param name="args">The arguments.</param>
        /// <param name="instanceName">Name of the service instance.</param>
        private static void DoInstall(RunMode runMode, string[] args, string instanceName, Dictionary<string, string> configParameters)
        {
            // This object will contain our installers and the needed capabilities to do the work.
            System.Configuration.Install.TransactedInstaller transactionalInstaller = new System.Configuration.Install.TransactedInstaller();

            // Uses this classes location in the debugger as the location of this service.
            PrintSchedulerInstaller installer = new PrintSchedulerInstaller(instanceName);

            // Add our serviceInstaller (from above) to the Installers collection.
            transactionalInstaller.Installers.Add(installer);

            // I get everything but the name of the exe... so lets add that here.
            string executablePath = Assembly.GetExecutingAssembly().Location;

            // /assemblypath sets the executable the installer registers; /Service is appended so
            // the service control manager starts it in service mode.
            string startupCommand = string.Format("/assemblypath={0} /Service ", executablePath);
            if (!string.IsNullOrEmpty(instanceName))
            {
                // The instance name is quoted so the registered command line matches the
                // /InstanceName pattern parsed at startup.
                startupCommand = string.Format("{0} /InstanceName=\"{1}\"", startupCommand, instanceName);
            }

            // Copy our incoming args array to an array that is one larger and insert our new info into that array.
            string[] installerArgs = new string[args.Length + 2];
            installerArgs[0] = executablePath;
            args.CopyTo(installerArgs, 1);
            installerArgs[installerArgs.Length - 1] = startupCommand;

            // Create a context object that is seeded with the command and the startup directory
            transactionalInstaller.Context = new InstallContext("", installerArgs);

            try
            {
                if (runMode == RunMode.Install)
                {
                    // Run the install process
                    transactionalInstaller.Install(new Hashtable());
                }
                else
                {
                    // Run the uninstall process.
                    transactionalInstaller.Uninstall(null);
                }
            }
            catch (Exception ex)
            {
                // Only errors that carry an inner exception are printed; others end the call
                // silently.
                if (ex.InnerException != null)
                {
                    Console.WriteLine(string.Format(runMode == RunMode.Install ? Resource.IDS_ErrorInstallService : Resource.IDS_ErrorUninstallingService, ex.InnerException.Message));
                }
            }

            // Release resources
            installer.Dispose();
            // Both objects are disposed whether or not the install or uninstall succeeded, since
            // the exception is caught above.
            transactionalInstaller.Dispose();
        }

        /// <summary>
        /// Performs the install or uninstall of the service with elevated permissions
        /// </summary>
        /// <param name="runMode">The mode in which we are running (install or uninstall).</param>
        /// <param name="args">The arguments.</param>
        /// <param name="runningAsAdmin">This flag would be passed on as True, when this command is being called from an Elevated Mode already</param>
        /// <param name="instanceName">Name of the service instance.</param>
        private static void DoInstall(RunMode runMode, string[] args, bool runningAsAdmin, string instanceName, Dictionary<string, string> configParameters)
        {
            bool doingInstall = true;

            // Elevation is attempted only when UAC is supported and enabled, this process is not
            // elevated and /elevated was not passed.
            if (Elevation.UACSupported() && Elevation.UACEnabled() && !Elevation.IsElevated() && !runningAsAdmin)
            {
                try
                {
                    // I get everything but the name of the exe... so lets add that here.
                    var thisAssembly = Assembly.GetExecutingAssembly();
                    // The original arguments are passed on so the elevated copy performs the same
                    // install or uninstall.
                    Process elevatedProgram = Elevation.RunElevatedProcess(thisAssembly.Location, args);
                    bool alreadyResponded = false;
                    // The loop ends once the elevated process reports it is responding or has
                    // exited; other errors reading Responding are ignored and it polls once a second.
                    while (true)
                    {
                        try
                        {
                            if (elevatedProgram.Responding == true)
                            {
                                alreadyResponded = true;
                                break;
                            }
                        }
                        catch
                        {
                            if (elevatedProgram.HasExited)
                            {
                                alreadyResponded = true;
                                break;
                            }
                        }
                        finally
                        {
                            Thread.Sleep(1000);
                        }
                    }

                    if (alreadyResponded)
                    {
                        // The elevated copy does the work, so this process skips its own install.
                        doingInstall = false;
                    }
                }
                catch (Elevation.ElevationException)
                {
                    // this means that we failed to elevate properly in this context
                }
                catch (Exception)
                {
                }
            }
            // Reached when no elevation was needed or elevation threw, in which case the install
            // runs in this process.
            if (doingInstall)
            {
                DoInstall(runMode, args, instanceName, configParameters);
            }
        }
    }
}
