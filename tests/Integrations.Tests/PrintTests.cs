using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Seagull.Integrations;
using Seagull.Services.Hosts.PrintScheduler;
using Xunit;

namespace Integrations.Tests
{
    public class PrintTests
    {
        // The print actions reach the print scheduler on loopback; unlicensed, its edition check refuses the job,
        // and the action keeps the job's status.
        [Theory]
        [InlineData(@"<BarTenderBatchAction Name=""Batch"" PrintServer=""localhost:{0}/Tests""><BatchXml><Value>&lt;XMLScript Version=""2.0"" /&gt;</Value></BatchXml></BarTenderBatchAction>")]
        [InlineData(@"<BarTenderCommandLineAction Name=""Cmd"" PrintServer=""localhost:{0}/Tests""><CommandLine><Value>/AF=""box.btw"" /P</Value></CommandLine></BarTenderCommandLineAction>")]
        public void PrintActionsReachTheSchedulerAndKeepTheRefusedJobsStatus(string action)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var host = new PrintSchedulerWCFService("Tests", new Dictionary<string, string> { { "PrintSchedulerPort", port.ToString() } });
            host.Start();
            string status = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ie-" + System.Guid.NewGuid().ToString("N") + ".txt");
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=""Test""><Actions>{string.Format(action, port)}<SaveFileAction Name=""Save""><Source><Value>%PrintJobStatus%</Value></Source><File Path=""{System.IO.Path.GetDirectoryName(status)}\{System.IO.Path.GetFileName(status)}""><FileSystem.System /></File></SaveFileAction></Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            var group = (ActionGroup)file.Actions[0];

            group.RunSynchronously(false);
            host.Stop();

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal("Failure", System.IO.File.ReadAllText(status));
            System.IO.File.Delete(status);
        }
    }
}
