using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Messaging;
using System.Reflection;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using Seagull.Framework;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.OS;
using Seagull.Framework.Services;
using Seagull.Framework.Services.Host;
using Seagull.Services.Hosts.Integration.Messaging;
using Seagull.Services.Hosts.Integration.WindowsService.Properties;
using Seagull.Services.Hosts.PrintScheduler;

namespace Seagull.Services.Hosts.Integration.WindowsService
{
    static class Program
    {
        #region Private Fields

        private static Log _log = new Log();

        private static string[] _validCommandLineSwitches = new string[] { "/help", "/console", "/service", "/uninstall", "/install",
                "/elevated", "/instancename", "/printscheduler", "/purgemessagequeues" };

        private static string _defaultServiceInstanceName = AppConfigExtensions.Get<string>("ServiceSettings.DefaultInstanceName", "Service");
        private static string _testInstanceNameSuffix = "-Test";

        private enum RunMode
        {
            Service,
            Console,
            Install,
            Uninstall
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Entry point for the service.
        /// </summary>
        /// <param name="args">Command line arguments/switches.</param>
        private static void Main(string[] args)
        {
            // With no arguments at all, only the help text is shown and nothing is installed or
            // started.
            if (args.Length > 0)
            {
                // capture the raw command line before anything gets parsed or evaluated.
                string commandLineString = System.Environment.CommandLine;
                // get the instance name out of the command line (or used the default)
                string instanceName = GetInstanceName(commandLineString);
                _log.Info("Service Command Line: " + commandLineString);
                if (!string.IsNullOrWhiteSpace(instanceName))
                {
                    _log.Info("Service Instance Name: " + instanceName);
                }

                if (!string.IsNullOrWhiteSpace(instanceName))
                {
                    // The instance name is published as a process environment variable so that it
                    // is visible to code that runs later in this process and to child processes it
                    // starts.
                    System.Environment.SetEnvironmentVariable("InstanceName", instanceName);
                }

                // Parse command lines
                var invalidCommandLine = ValidateCommandLineArgs(args);
                // The validator sends back true for a bad command line. Anything it rejects stops
                // the run before any switch takes effect.
                if (invalidCommandLine)
                {
                    _log.Error("An unsupported command line option has been specified. Command Line: {0}", commandLineString);
                    DisplayHelpText();
                    return;
                }

                var displayHelp = args.Contains("/help", StringComparer.InvariantCultureIgnoreCase);
                var runAsConsole = args.Contains("/console", StringComparer.InvariantCultureIgnoreCase);
                var runAsService = args.Contains("/service", StringComparer.InvariantCultureIgnoreCase);
                var doUninstall = args.Contains("/uninstall", StringComparer.InvariantCultureIgnoreCase);
                var doInstall = args.Contains("/install", StringComparer.InvariantCultureIgnoreCase);
                // When /elevated is present, the UAC relaunch in DoInstall is skipped and the
                // install runs in this process.
                var runningAsAdmin = args.Contains("/elevated", StringComparer.InvariantCultureIgnoreCase);//overriding elevation checking here as this may cause authentication issue when attempting to elevate
                var startWithPrintScheduler = args.Contains("/printscheduler", StringComparer.InvariantCultureIgnoreCase);
                var doPurgeMessageQueues = args.Contains("/purgemessagequeues", StringComparer.InvariantCultureIgnoreCase);

                //check for conflicts
                if (doInstall)
                {
                    // Install and uninstall conflict, so they are rejected together before help or
                    // purge are looked at.
                    if (doUninstall)
                    {
                        _log.Error("Install and uninstall options can not be specified at the same time.");
                        DisplayHelpText();
                        return;
                    }
                }

                if (displayHelp)
                {
                    DisplayHelpText();
                    return;
                }

                // Purging runs in place of every other action and returns afterwards. The queue
                // paths come from app settings, and each queue logs its own failure, so one bad
                // path does not stop the others.
                if (doPurgeMessageQueues)
                {
                    bool isPrivateQueue = true;
                    PurgeQueue(ConfigurationManager.AppSettings["MessageQueue.Messaging"], isPrivateQueue);
                    PurgeQueue(ConfigurationManager.AppSettings["MessageQueue.Logging"], isPrivateQueue);
                    PurgeQueue(ConfigurationManager.AppSettings["MessageQueue.Routing"], isPrivateQueue);
                    return;
                }

                // /console alone is not enough. One of /install, /uninstall or /service must also
                // be present, so the console branch below is reached only when /service was given
                // too.
                if (!doInstall && !doUninstall && !runAsService)
                {
                    _log.Error("/Service must be specified in the command line..");
                    DisplayHelpText();
                    return;
                }

                // get the config parameters out of the command line
                Dictionary<string, string> configParameters = GetConfigParameters(commandLineString);

                // perform any administration related tasks
                if (doUninstall)
                {
                    // An instance name that is still blank falls back to the configured default,
                    // so installers never receive an empty name.
                    if (string.IsNullOrWhiteSpace(instanceName))
                    {
                        instanceName = _defaultServiceInstanceName;
                    }
                    DoInstall(RunMode.Uninstall, args, runningAsAdmin, instanceName, configParameters);
                    return;
                }
                else if (doInstall)
                {
                    if (string.IsNullOrWhiteSpace(instanceName))
                    {
                        instanceName = _defaultServiceInstanceName;
                    }
                    DoInstall(RunMode.Install, args, runningAsAdmin, instanceName, configParameters);
                    return;
                }

                // startup as service
                if (runAsConsole)
                {
                    try
                    {
                        if (!ValidateNetTcpPortSharingServiceIsRunning())
                        {
                            //If NetTcpPortSharing is not running, do NOT start the service host.
                        }
                        else if (runAsService && IsServiceInstanceRunning(instanceName, commandLineString))
                        {
                            //If service is running, do NOT start the service host.
                        }
                        else
                        {
                            if (string.IsNullOrWhiteSpace(instanceName))
                            {
                                instanceName = _defaultServiceInstanceName;
                            }
                            // This is set before the services are built, because
                            // GetConfigParameters leaves a literal
                            // "%IntegrationServiceRepository%" placeholder for this name.
                            System.Environment.SetEnvironmentVariable("IntegrationServiceRepository", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                            // Only the default instance gets a deployment repository. This matches
                            // the rule that only the default instance hosts the deployment
                            // service.
                            if (string.Compare(instanceName, _defaultServiceInstanceName, true) == 0)
                            {
                                System.Environment.SetEnvironmentVariable("DeploymentServiceRepository", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                            }
                            StartWcfServicesInConsole(instanceName, startWithPrintScheduler, configParameters);
                            // Ends the process here: threads of closed WCF connections can keep it from exiting.
                            Environment.Exit(0);
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex.FlattenMessage());
                    }
                }
                // startup as service
                else if (runAsService)
                {
                    if (string.IsNullOrWhiteSpace(instanceName))
                    {
                        instanceName = _defaultServiceInstanceName;
                    }

                    System.Environment.SetEnvironmentVariable("IntegrationServiceRepository", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    if (string.Compare(instanceName, _defaultServiceInstanceName, true) == 0)
                    {
                        System.Environment.SetEnvironmentVariable("DeploymentServiceRepository", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                    }
                    StartService(instanceName, commandLineString, runAsService, startWithPrintScheduler, configParameters);
                }
                else
                {
                    DisplayHelpText();
                }
            }
            else
            {
                // Display help if no arguments specified.
                DisplayHelpText();
            }
        }


        /// <summary>
        /// Ensures correct command line parameters have been specified..
        /// </summary>
        /// <param name="args">Command line arguments to validate.</param>
        /// <returns>Boolean indicating whether the specified command line arguments are valid.</returns>
        private static bool ValidateCommandLineArgs(string[] args)
        {
            var invalidCommandLine = false;
            Boolean instanceNameSpecified = false;
            Boolean configParameterSpecified = false;
            Int32 instanceNameSpecifiedCount = 0;

            // One argument or none passes unchecked. A lone unknown switch is therefore not
            // reported here, and it then falls through to the later checks in Main.
            if (args == null || args.Count() <= 1)
            {
                return false;
            }

            foreach (var commandLineSwitch in args)
            {
                // The known switches are stored in lower case, so each argument is lowered before
                // the lookup, which makes the switches case-insensitive.
                var lowerCommandLineSwitch = commandLineSwitch.ToLower();
                if (!_validCommandLineSwitches.Contains(lowerCommandLineSwitch))
                {
                    if (lowerCommandLineSwitch.StartsWith("/instancename="))
                    {
                        // This accepts /InstanceName=name or /InstanceName="name", where the name
                        // is made of word characters and hyphens.
                        Regex regEx = new Regex(@"/InstanceName=""?([\w-]+)""?", RegexOptions.IgnoreCase);
                        instanceNameSpecified = regEx.Match(commandLineSwitch).Success;
                        if (instanceNameSpecified)
                        {
                            instanceNameSpecifiedCount++;
                        }
                    }

                    if (lowerCommandLineSwitch.StartsWith("/configparameter="))
                    {
                        // The value may hold word characters, spaces and percent signs, so a
                        // placeholder such as %Var% is allowed.
                        Regex regEx = new Regex(@"/ConfigParameter=""?(\w+)=([\w  %]+)""?", RegexOptions.IgnoreCase);
                        configParameterSpecified = regEx.Match(commandLineSwitch).Success;
                    }

                    // && binds tighter than ||. An argument is invalid when it matches neither
                    // pattern, or once more than one instance name has been seen. The count is
                    // kept across all arguments.
                    if (!instanceNameSpecified && !configParameterSpecified || instanceNameSpecifiedCount > 1)
                    {
                        invalidCommandLine = true;
                        break;
                    }
                    // The flags are reset for each argument so that a match on one argument cannot
                    // excuse the next.
                    instanceNameSpecified = false;
                    configParameterSpecified = false;
                }
            }

            return invalidCommandLine;
        }

        /// <summary>
        /// Start the service
        /// </summary>
        /// <param name="instanceName"></param>
        /// <param name="includePrintScheduler"></param>
        /// <param name="configParameters"></param>
        /// <param name="commandLineString"></param>
        /// <param name="serviceSwitch"></param>
        private static void StartService(string instanceName, string commandLineString, bool serviceSwitch, bool includePrintScheduler, Dictionary<string, string> configParameters)
        {
            // Without NetTcpPortSharing the service host is never built, and the method returns
            // quietly after the error is logged.
            if (!ValidateNetTcpPortSharingServiceIsRunning())
            {
                //If NetTcpPortSharing is not running, do NOT start the service host.
                return;
            }

            try
            {
                var service = new WcfWindowsServiceBase();

                if (!string.IsNullOrEmpty(instanceName))
                {
                    service.ServiceName = instanceName;
                }

                // Every instance also hosts a companion test instance. For example, "Service" also
                // gets "Service-Test".
                string testInstanceName = instanceName + _testInstanceNameSuffix;

                service.AddWcfService(new IntegrationWCFServices(instanceName, configParameters));
                service.AddWcfService(new IntegrationWCFServices(testInstanceName, configParameters));

                if (includePrintScheduler)
                {
                    service.AddWcfService(new PrintSchedulerWCFService(instanceName, configParameters));
                }

                //Only the default instance will be allowed to perform deployment to directories, etc.
                if (string.Compare(instanceName, _defaultServiceInstanceName, true) == 0)
                {
                    service.AddWcfService(new IntegrationDeploymentWCFServices(instanceName, configParameters));
                }

                ServiceBase[] servicesToRun = new ServiceBase[] { service };

                // This blocks until the service control manager stops the service.
                ServiceBase.Run(servicesToRun);
            }
            catch (Exception communicationException)
            {
                // Only the exception message is logged. The process then ends without rethrowing.
                _log.Error(Resources.IDS_ErrorStartingService, communicationException.Message);
            }
        }

        /// <summary>
        /// Determines if the instance specified in the command line is already running
        /// </summary>
        /// <param name="commandLineString"></param>
        /// <param name="instanceName"></param>
        /// <returns></returns>
        private static bool IsServiceInstanceRunning(string instanceName, string commandLineString)
        {
            bool runningServiceFound = false;
            string clInstanceName = string.Empty;
            ServiceController serviceController = new ServiceController();

            try
            {
                // check whether the service is already running
                serviceController.ServiceName = Resources.IDS_ServiceName;
                // The SCM name combines the resource name and the instance, for example
                // "Integration Service (Service)".
                if (!string.IsNullOrEmpty(instanceName))
                {
                    serviceController.ServiceName = string.Format("{0} ({1})", serviceController.ServiceName, instanceName);
                }
                // A service that is still starting counts as running, so the user is offered the
                // chance to stop it.
                if (serviceController.Status == ServiceControllerStatus.Running || serviceController.Status == ServiceControllerStatus.StartPending)
                {
                    System.Console.Write(Resources.IDS_ServiceAlreadyRunning);

                    string response = System.Console.ReadLine().Trim();

                    if (response.Equals("yes", System.StringComparison.CurrentCultureIgnoreCase) || response.Equals("y", System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        // wait up to 10 seconds for the service to finish starting.
                        serviceController.Refresh();
                        Stopwatch stopWatch = Stopwatch.StartNew();
                        // Polls every 50 ms for up to 10 seconds so that a service in StartPending
                        // can reach a state where Stop is accepted.
                        while (serviceController.Status == ServiceControllerStatus.StartPending && stopWatch.Elapsed < TimeSpan.FromSeconds(10))
                        {
                            Thread.Sleep(50);
                            serviceController.Refresh();
                        }
                        stopWatch.Stop();

                        System.Console.Write(Resources.IDS_Stopping_Services);
                        serviceController.Stop();
                        // wait up to 10 seconds for the service to stop.
                        stopWatch = Stopwatch.StartNew();
                        serviceController.Refresh();
                        // Polls every 500 ms for up to 10 seconds and prints a dot each time as
                        // progress.
                        while (serviceController.Status == ServiceControllerStatus.StopPending && stopWatch.Elapsed < TimeSpan.FromSeconds(10))
                        {
                            Thread.Sleep(500);
                            System.Console.Write(".");
                            serviceController.Refresh();
                        }
                        System.Console.WriteLine("");
                        stopWatch.Stop();

                        // A service that has not reached Stopped is treated as still running, so
                        // the caller will not start a second host.
                        if (serviceController.Status != ServiceControllerStatus.Stopped)
                        {
                            System.Console.WriteLine(Resources.IDS_CouldNotStopService);
                            return true;
                        }
                    }
                    else
                    {
                        // Any answer other than yes or y leaves the service running and blocks the
                        // console start.
                        return true;
                    }
                }
            }
            catch (InvalidOperationException)
            {

            }
            catch (NotImplementedException)
            {
                // No service control manager on this host (Mono): no service is running.
            }

            var currentProcessId = System.Diagnostics.Process.GetCurrentProcess().Id;

            // get the config parameters out of the command line
            Dictionary<string, string> processConfigParameters = GetConfigParameters(commandLineString);

            // Iterate over the processes running that match the a name of the current process to determine if the any of the other processes that appear to match the criteria
            // are actually equal.
            var processName = @"Integration.Service.exe";
            // The WMI query finds every process with this image name, which includes other console
            // hosts that are not registered services.
            var query = string.Format("select CommandLine, ProcessId from Win32_Process where Name='{0}'", processName);

            System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query);

            ManagementObjectCollection moCollection;
            try
            {
                moCollection = searcher.Get();
            }
            catch (NotImplementedException)
            {
                // No WMI on this host (Mono): no other process of the service can be seen.
                return runningServiceFound;
            }

            foreach (ManagementObject obj in moCollection)
            {
                var currentCommandLine = System.Convert.ToString(obj["CommandLine"]);
                // WMI reports ProcessId as an unsigned 32-bit value. Comparing it with the int
                // process id widens both sides, so equal ids still match.
                var currentProcessProcessId = System.Convert.ToUInt32(obj["ProcessId"]);

                // if the process id returned is equal to the current id then skip as the processes match themselves.
                if (currentProcessId != currentProcessProcessId)
                {
                    clInstanceName = GetInstanceName(currentCommandLine);

                    // Another process is a duplicate only if it has the same instance name,
                    // ignoring case, and the same config parameters.
                    if (clInstanceName.Equals(instanceName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Dictionary<string, string> clConfigParameters = GetConfigParameters(currentCommandLine);

                        // Both sides come from GetConfigParameters, so the added defaults take
                        // part in the comparison.
                        if (CompareConfigParameters(processConfigParameters, clConfigParameters))
                        {
                            runningServiceFound = true;

                            System.Console.Write(Resources.IDS_ConsoleServiceAlreadyRunning);
                            break;
                        }
                    }
                }
            }

            return runningServiceFound;
        }

        /// <summary>
        /// Compare both sets of config parameters - manually comparing each entry.
        /// </summary>
        /// <param name="expectedConfigParameters"></param>
        /// <param name="processConfigParameters"></param>
        /// <returns></returns>
        private static bool CompareConfigParameters(Dictionary<string, string> expectedConfigParameters, Dictionary<string, string> processConfigParameters)
        {
            // A null set and an empty set are treated as equal. Two nulls are also equal.
            if (expectedConfigParameters == null && processConfigParameters == null)
            {
                return true;
            }

            if (expectedConfigParameters == null && processConfigParameters.Count == 0)
            {
                return true;
            }

            if (processConfigParameters == null && expectedConfigParameters.Count == 0)
            {
                return true;
            }

            // From here on, a null set against a non-empty set is unequal.
            if (expectedConfigParameters == null || processConfigParameters == null)
            {
                return false;
            }

            // With equal counts, every expected key being present means the key sets match. Values
            // are compared case-insensitively, while keys use the dictionary's default comparer.
            if (expectedConfigParameters.Count != processConfigParameters.Count)
            {
                return false;
            }

            foreach (var keyValuePair in expectedConfigParameters)
            {
                if (!processConfigParameters.ContainsKey(keyValuePair.Key) ||
                    !keyValuePair.Value.Equals(processConfigParameters[keyValuePair.Key], StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines if the instance specified in the command line is already running
        /// </summary>
        /// <param name="commandLineString"></param>
        /// <returns></returns>
        private static string GetInstanceName(string commandLineString)
        {
            // The default instance name is returned when the command line has no /InstanceName.
            string instanceName = _defaultServiceInstanceName;

            string instanceNameRegExPattern = @"\s*/InstanceName=""?([\w-]+)""?\s*";
            Regex instanceNameRegEx = new Regex(instanceNameRegExPattern, RegexOptions.IgnoreCase);
            Match instanceNameMatch = instanceNameRegEx.Match(commandLineString);
            // Group 1 holds the name without the surrounding quotes.
            if (instanceNameMatch != null && instanceNameMatch.Groups != null && instanceNameMatch.Groups.Count == 2)
            {
                instanceName = instanceNameMatch.Groups[1].Value;
            }

            return instanceName;
        }

        /// <summary>
        /// Read all of the config parameters specified in the command line - there may be more than 1.
        /// </summary>
        /// <param name="commandLineString"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetConfigParameters(string commandLineString)
        {
            Regex configParameterRegEx = new Regex(@"/configparameter=""?(\w+)=([\w %]+)""?", RegexOptions.IgnoreCase);
            // Each match is taken from the whole command line, so a quoted value keeps its spaces.
            var commandLineSwitches = configParameterRegEx.Matches(commandLineString);
            var configParameters = new Dictionary<string, string>();

            foreach (Match configParameterMatch in commandLineSwitches)
            {
                if (configParameterMatch != null && configParameterMatch.Groups != null &&
                    configParameterMatch.Groups.Count == 3)
                {
                    // Dictionary.Add throws on a duplicate key. The same parameter name given
                    // twice raises an ArgumentException here.
                    configParameters.Add(configParameterMatch.Groups[1].Value, configParameterMatch.Groups[2].Value.Trim());
                }
            }

            // This is a case-sensitive substring test on the whole command line. The name
            // appearing anywhere in it suppresses the default.
            if (!commandLineString.Contains("IntegrationPort"))
            {
                // The default port comes from app config and falls back to the built-in constant.
                var integrationServicePort = AppConfigExtensions.Get<int>("ServiceSettings.DefaultPort", ServiceConstants.DefaultServicePort);
                configParameters.Add("IntegrationPort", integrationServicePort.ToString());
            }

            if (!commandLineString.Contains("IntegrationServiceRepository"))
            {
                // A literal %...% placeholder is stored here and nothing in this method expands
                // it. Main sets the matching environment variable before starting the services.
                configParameters.Add("IntegrationServiceRepository", "%IntegrationServiceRepository%");
            }

            if (!commandLineString.Contains("DeploymentServiceRepository"))
            {
                configParameters.Add("DeploymentServiceRepository", "%DeploymentServiceRepository%");
            }

            return configParameters;
        }

        /// <summary>
        /// Prints out the command line text used to control this console application.
        /// </summary>
        static void DisplayHelpText()
        {
            var executingAssemblyName = Assembly.GetExecutingAssembly().GetName().Name;
            var executingAssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            _log.Info(string.Format(Resources.IDS_Help, executingAssemblyName, executingAssemblyVersion, executingAssemblyName));
        }

        /// <summary>
        /// Performs an install based on the provided run mode and arguments.
        /// </summary>
        /// <param name="runMode">Specifies whether the installation should be performed or reverted.</param>
        /// <param name="args">Arguments that were used to call the application (passed because of installer limitations).</param>
        static void DoInstall(RunMode runMode, string[] args, string instanceName, Dictionary<string, string> configParameters)
        {
            // Order: the service itself, then port sharing, then the file association, then the
            // message queues. Uninstall follows the same order, and each step logs and continues
            // if it fails.
            InstallIntegrationService(runMode, args, instanceName, configParameters);
            Install(new NetTcpPortSharingInstaller(), runMode, args, instanceName, configParameters);
            Install(new IntegrationBuilderFileAssociationInstaller(), runMode, args, instanceName, configParameters);
            Install(new IntegrationMessageQueueInstaller(instanceName), runMode, args, instanceName, configParameters);
        }

        /// <summary>
        /// Performs an install based on the provided run mode and arguments.
        /// </summary>
        /// <param name="runMode">Specifies whether the installation should be performed or reverted.</param>
        /// <param name="args">Arguments that were used to call the application (passed because of installer limitations).</param>
        /// 
        static void DoInstall(RunMode runMode, string[] args, bool runningAsAdmin, string instanceName, Dictionary<string, string> configParameters)
        {
            bool requiresElevation = true;
            // The process relaunches itself elevated only when UAC is supported and enabled, this
            // process is not elevated, and /elevated was not passed.
            if (Elevation.UACSupported() && Elevation.UACEnabled() && !Elevation.IsElevated() && !runningAsAdmin)
            {
                try
                {
                    var executingAssemblyFullPath = Assembly.GetExecutingAssembly().Location;
                    var process = Elevation.RunElevatedProcess(executingAssemblyFullPath, args);
                    // Checks once per second and leaves when the elevated process reports
                    // Responding or has exited. Other exceptions from that check are swallowed.
                    while (true)
                    {
                        try
                        {
                            if (process.Responding)
                            {
                                // The elevated child does the work, so this process skips the
                                // install.
                                requiresElevation = false;
                                break;
                            }
                        }
                        catch
                        {
                            if (process.HasExited)
                            {
                                // The elevated child ran and has ended, so this process skips the install.
                                requiresElevation = false;
                                break;
                            }
                        }
                        finally
                        {
                            Thread.Sleep(1000);
                        }
                    }
                }
                catch (Elevation.ElevationException)
                {
                }
                catch (Exception ex)
                {
                    _log.Error(ex.FlattenMessage());
                }
            }
            // If elevation was not needed, was refused, or failed, the install runs in this
            // process.
            if (requiresElevation)
            {
                DoInstall(runMode, args, instanceName, configParameters);
            }
        }

        /// <summary>
        /// Performs an install/uninstall for the main integration service.
        /// </summary>
        /// <param name="runMode">Specifies whether the installation should be performed or reverted.</param>
        /// <param name="args">Arguments that were used to call the application (passed because of installer limitations).</param>
        static void InstallIntegrationService(RunMode runMode, string[] args, string instanceName, Dictionary<string, string> configParameters)
        {
            TransactedInstaller installProcess = new TransactedInstaller();
            IntegrationServiceInstaller integrationServiceInstaller = new IntegrationServiceInstaller(instanceName);

            installProcess.Installers.Add(integrationServiceInstaller);

            var integrationServicePath = Assembly.GetExecutingAssembly().Location;


            //The install context is used for any custom uninstalling that needs to occur such as registry entry removal.
            var installcontextParameters = string.Format("/assemblypath={0} /Service ", integrationServicePath);
            if (!string.IsNullOrEmpty(instanceName))
            {
                installcontextParameters = string.Format("{0} /InstanceName=\"{1}\"", installcontextParameters, instanceName);
            }
            // The array holds the assembly path, every original argument, and then the context
            // string, which is why its length is args.Length + 2.
            string[] commandLineArgs = new string[args.Length + 2];
            commandLineArgs[0] = integrationServicePath;
            args.CopyTo(commandLineArgs, 1);
            commandLineArgs[commandLineArgs.Length - 1] = installcontextParameters;
            // InstallContext reads "/name=value" entries such as assemblypath and InstanceName
            // from these arguments.
            installProcess.Context = new InstallContext("", commandLineArgs);

            try
            {
                if (runMode == RunMode.Install)
                {
                    installProcess.Install(new System.Collections.Hashtable());
                }
                else
                {
                    // Uninstall is called with no saved state.
                    installProcess.Uninstall(null);
                }
            }
            catch (Exception e)
            {
                // Only failures that carry an inner exception are logged. Others are dropped
                // without a message.
                if (e.InnerException != null)
                {
                    _log.Error(e.FlattenMessage());
                }
            }

            integrationServiceInstaller.Dispose();
            installProcess.Dispose();
        }

        /// <summary>
        /// Performs an install using the specified installer.
        /// </summary>
        /// <param name="installer">Installer to use for the installation process.</param>
        /// <param name="runMode">Specifies whether the installation should be performed or reverted.</param>
        /// <param name="args">Arguments that were used to call the application (passed because of installer limitations).</param>
        static void Install(System.Configuration.Install.Installer installer, RunMode runMode, string[] args, string instanceName, Dictionary<string, string> configParameters)
        {
            TransactedInstaller installProcess = new TransactedInstaller();
            installProcess.Installers.Add(installer);

            try
            {
                if (runMode == RunMode.Install)
                {
                    installProcess.Install(new System.Collections.Hashtable());
                }
                else
                {
                    installProcess.Uninstall(null);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex.FlattenMessage());
            }

            installer.Dispose();
            installProcess.Dispose();
        }

        /// <summary>
        /// Determines if the NetTcpPortSharing service is installed and running.
        /// </summary>
        /// <returns></returns>
        private static bool ValidateNetTcpPortSharingServiceIsRunning()
        {
            if (!IsNetTcpPortSharingServiceRunning())
            {
                _log.Error(Resources.IDS_NetTcpPortSharingServiceNotRunning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines if the NetTcpPortSharing service is installed and running.
        /// </summary>
        /// <returns></returns>
        private static bool IsNetTcpPortSharingServiceRunning()
        {
            try
            {
                // A missing service makes ServiceController throw. That is caught below and
                // reported as not running.
                ServiceController sc = new ServiceController("NetTcpPortSharing");
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Running:
                    // A service that is still starting counts as running.
                    case ServiceControllerStatus.StartPending:
                        return true;
                    default:
                        return false;
                }
            }
            catch (NotImplementedException)
            {
                // No service control manager on this host (Mono), so no port sharing service: each
                // service listens on a port of its own.
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts all of the WCF services for the integration service and optionally the print scheduler service.
        /// </summary>
        static void StartWcfServicesInConsole(string instanceName, bool includePrintScheduler, Dictionary<string, string> configParameters)
        {
            // The test companion ("-Test" suffix) starts next to the main instance, as it does in
            // service mode.
            var integrationServicesForDefaultInstance = new IntegrationWCFServices(instanceName, configParameters);
            integrationServicesForDefaultInstance.Start();

            var integrationServicesForTestInstance = new IntegrationWCFServices(instanceName + _testInstanceNameSuffix, configParameters);
            integrationServicesForTestInstance.Start();

            PrintSchedulerWCFService printSchedulerWCFService = null;
            if (includePrintScheduler)
            {
                printSchedulerWCFService = new PrintSchedulerWCFService(instanceName, configParameters);
                printSchedulerWCFService.RunInConsole = true;
                // The print scheduler is given this console's main window handle as its parent
                // window.
                printSchedulerWCFService.ParentWindow = Process.GetCurrentProcess().MainWindowHandle;
                printSchedulerWCFService.Start();
            }

            IntegrationDeploymentWCFServices integrationDeploymentWCFServices = null;
            //Only the default instance will be allowed to perform deployment to directories, etc.
            if (string.Compare(instanceName, _defaultServiceInstanceName, true) == 0)
            {
                integrationDeploymentWCFServices = new IntegrationDeploymentWCFServices(instanceName, configParameters);
                integrationDeploymentWCFServices.Start();
            }

            _log.Info("All services are running.");
            _log.Info("Press <ENTER> to terminate service.");
            // Blocks until Enter is pressed. The services are then stopped in the order they were
            // started.
            System.Console.ReadLine();

            integrationServicesForDefaultInstance.Stop();
            integrationServicesForTestInstance.Stop();
            if (printSchedulerWCFService != null)
            {
                printSchedulerWCFService.Stop();
            }

            if (integrationDeploymentWCFServices != null)
            {
                integrationDeploymentWCFServices.Stop();
            }
        }

        /// <summary>
        /// Purges a specified message queue.
        /// </summary>
        /// <param name="queuePath">MSMQ path to the queue.</param>
        /// <param name="transactional">Specifies whether transactions should be used when purging the queue.</param>
        private static void PurgeQueue(string queuePath, bool transactional)
        {
            try
            {
                // The second argument of the MessageQueue constructor asks for exclusive receive
                // access to the queue.
                using (MessageQueue messageQueue = new MessageQueue(queuePath, transactional))
                {
                    messageQueue.Purge();
                    messageQueue.Close();
                    _log.Info("Message queue {0} purged.", queuePath);
                }
            }
            catch (Exception ex)
            {

                _log.Error("Failed to purge MSMQ queue for path {0}. Details: {1}", queuePath, ex.FlattenMessage());
            }
        }
        #endregion
    }
}
