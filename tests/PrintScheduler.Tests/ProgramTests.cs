using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Seagull.Services.PrintScheduler;
using Xunit;

namespace PrintScheduler.Tests
{
    /// <summary>PrintScheduler.Service.exe run from its command line.</summary>
    public class ProgramTests
    {
        [Fact]
        public void HelpPrintsTheUsage()
        {
            using (var program = Start("/help"))
            {
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();

                Assert.Contains("Usage: PrintScheduler.Service.exe [OPTIONS]", output);
                Assert.Contains("/Console  - Runs the PrintScheduler.Service Windows Service in console mode", output);
            }
        }

        [Fact]
        public void ConsoleServesOnLoopbackUntilEnter()
        {
            int port = LoopbackScheduler.FreePort();
            using (var program = Start("/console /InstanceName=Console /ConfigParameter=PrintSchedulerPort=" + port))
            {
                string output = string.Empty, line;
                while ((line = program.StandardOutput.ReadLine()) != null && line != "All services are running.")
                {
                    output += line + "\n";
                }
                Assert.NotNull(line);
                Assert.Contains("listens at net.tcp://127.0.0.1:" + port + "/PrintScheduler/Console", output);

                using (var client = PrintSchedulerServiceClient.CreateClient(null, port, "Console", TokenImpersonationLevel.Identification))
                {
                    Assert.Equal(1, client.GetPrintServiceInfo().PrintEngineCount);
                }
                program.StandardInput.WriteLine();

                Assert.True(program.WaitForExit(30000));
                Assert.Equal(0, program.ExitCode);
            }
        }

        [Theory]
        [InlineData("/install")]
        [InlineData("/uninstall")]
        public void InstallAndUninstallGoThroughWithoutAServiceManager(string command)
        {
            using (var program = Start(command))
            {
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();

                Assert.Equal(0, program.ExitCode);
                Assert.DoesNotContain("An error occurred", output);
            }
        }

        private static Process Start(string arguments)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "out", "PrintScheduler.Service.exe")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            }
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "out", "PrintScheduler.Service.exe") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            return Process.Start(start);
        }
    }
}
