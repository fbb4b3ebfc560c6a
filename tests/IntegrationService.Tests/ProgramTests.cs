using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using Seagull.Services.Integration.Management;
using Seagull.Services.PrintScheduler;
using Xunit;

namespace IntegrationService.Tests
{
    /// <summary>The switches of Integration.Service.exe.</summary>
    public class ProgramTests
    {
        [Fact]
        public void HelpPrintsTheSwitches()
        {
            using (var program = ServiceProcess.Run("/help"))
            {
                string output = program.Process.StandardOutput.ReadToEnd();
                program.Process.WaitForExit();

                Assert.Contains("Allows the user to host Integration.Service version", output);
                Assert.Contains("{/Uninstall | /Install | /Service | /Console } [/PrintScheduler] [/PurgeMessageQueues]", output);
            }
        }

        [Fact]
        public void ConsoleStartsTheServicesAndStopsOnEnter()
        {
            int port = ServiceProcess.FreePortRange();
            using (var program = ServiceProcess.StartConsole(port))
            {
                Assert.EndsWith("All services are running.", program.StartOutput);
                Assert.Contains("listens at net.tcp://127.0.0.1:" + port + "/Integration/Service/Management", program.StartOutput);
                Assert.Contains("listens at net.tcp://127.0.0.1:" + (port + 6) + "/Integration/Service-Test/Management", program.StartOutput);
                Assert.True(new Seagull.Services.Integration.Management.IntegrationService("127.0.0.1", port + 6, "Service-Test").IsAlive());

                Assert.Equal(0, program.Stop());
            }
        }

        [Fact]
        public void ConsoleStartOnABusyPortLogsWhyItFailed()
        {
            int port = ServiceProcess.FreePortRange();
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            try
            {
                using (var program = ServiceProcess.StartConsole(port))
                {
                    Assert.Contains(new SocketException((int)SocketError.AddressAlreadyInUse).Message, program.StartOutput);
                    Assert.True(program.Process.WaitForExit(60000));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void PrintSchedulerIsHostedBeside()
        {
            int port = ServiceProcess.FreePortRange();
            using (var program = ServiceProcess.StartConsole(port, "/PrintScheduler /ConfigParameter=PrintSchedulerPort=" + (port + 10)))
            {
                using (var client = PrintSchedulerServiceClient.CreateClient("127.0.0.1", port + 10, "Service", TokenImpersonationLevel.Identification))
                {
                    Assert.Equal(1, client.GetPrintServiceInfo().PrintEngineCount);
                }
                Assert.Equal(0, program.Stop());
            }
        }

        [Theory]
        [InlineData("/install", "")]
        [InlineData("/uninstall", "")]
        [InlineData("/purgemessagequeues", "Failed to purge MSMQ queue for path .\\private$\\Seagull.Integration.Messaging.")]
        public void AdministrationSwitchesReportWhatTheCodeReports(string command, string reported)
        {
            using (var program = ServiceProcess.Run(command))
            {
                string output = program.Process.StandardOutput.ReadToEnd();
                program.Process.WaitForExit();

                Assert.Equal(0, program.Process.ExitCode);
                Assert.Contains(reported, output);
            }
        }
    }
}
