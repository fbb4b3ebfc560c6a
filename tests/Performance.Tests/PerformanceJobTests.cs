using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BarTender.Services.Integrations;
using BarTender.Services.Integrations.Actions;
using BarTender.Services.Integrations.Integrations;
using Seagull.Services.Integration.Management;
using Seagull.Services.Performance;
using Xunit;
using Model = BarTender.Services.Integrations;

namespace Performance.Tests
{
    /// <summary>The performance service of a running Integration.Service.exe, asked the way 001's monitor asks.</summary>
    public class PerformanceJobTests
    {
        private const int Port = 5400;

        [Fact]
        public void AnswersTheRunCountsAndTimesOfARunningIntegration()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "out", "Integration.Service.exe")))
                folder = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "out", "Integration.Service.exe") + "\" /service /console /ConfigParameter=IntegrationPort=" + Port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var service = Process.Start(start))
            {
                try
                {
                    string line;
                    while ((line = service.StandardOutput.ReadLine()) != null && line != "All services are running.") { }
                    System.Threading.Tasks.Task.Run(() => service.StandardOutput.ReadToEnd()); // a full pipe would stop its log writes

                    var schedule = new ScheduledEventIntegration { Name = "Schedule", GUID = Guid.NewGuid(), StartupType = IntegrationStartupType.Manual, ScheduleMethod = ScheduleMethod.Immediately };
                    schedule.Actions.Actions.Add(new MessageAction { Name = "Message", GUID = Guid.NewGuid(), Message = new DataTarget { Value = "Counted" } });
                    var file = new Model.IntegrationFile { Name = "Performance " + Guid.NewGuid().ToString("N"), GUID = Guid.NewGuid() };
                    file.Actions.Actions.Add(schedule);
                    var management = new IntegrationService("127.0.0.1", Port, "Service");
                    Seagull.Services.Integration.Management.DeployMethod method;
                    management.DeployIntegrationFileFromContent(new DeploySettings { XMLContent = file.ToXML(), SourcePath = Path.Combine(Path.GetTempPath(), file.Name + ".btin") }, out method);
                    management.StartIntegration(file.GUID, schedule.GUID);

                    var counters = management.GetIntegrationActionCollection(file.GUID, schedule.GUID, schedule.GUID).Single().PerformanceCounterPathNames;
                    var performance = new IntegrationPerformanceService("127.0.0.1", Port + 8, "Service");
                    Assert.True(performance.IsAlive());
                    Assert.True(new IntegrationPerformanceService(null, 0, null).IsAlive()); // the configured endpoint
                    string executions = counters.Single(c => c.Contains("ActionExecutions")), runTime = counters.Single(c => c.Contains("ActionRunTime"));
                    for (int i = 0; i < 60 && performance.GetDataSetCounterLastRecord(executions).Value < 1; i++)
                        Thread.Sleep(500);

                    Assert.Equal(1, performance.GetDataSetCounterLastRecord(executions).Value);
                    var runTimes = performance.GetAllDataRecordsForCounter(runTime);
                    Assert.Single(runTimes);
                    Assert.True(runTimes[0].TimeStamp > DateTime.Now.AddMinutes(-1) && runTimes[0].Value >= 0);
                    Assert.Equal(runTimes, performance.GetDataRecordsSinceOccurrence(runTime, 0), (a, b) => a.Occurrence == b.Occurrence);
                    Assert.Throws<NullReferenceException>(() => performance.GetDataSetCounterLastRecord(file.GUID + "/None"));
                    management.RemoveIntegrationFile(file.GUID); // the store is every service's on this machine
                }
                finally
                {
                    service.StandardInput.WriteLine();
                    if (!service.WaitForExit(60000))
                        service.Kill();
                }
            }
        }
    }
}
