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
        // and the action fails with the scheduler's refusal.
        [Theory]
        [InlineData(@"<BarTenderBatchAction Name=""Batch"" PrintServer=""localhost:{0}/Tests""><BatchXml><Value>&lt;XMLScript Version=""2.0"" /&gt;</Value></BatchXml></BarTenderBatchAction>")]
        [InlineData(@"<BarTenderCommandLineAction Name=""Cmd"" PrintServer=""localhost:{0}/Tests""><CommandLine><Value>/AF=""box.btw"" /P</Value></CommandLine></BarTenderCommandLineAction>")]
        public void PrintActionsReachTheSchedulerAndFailWithItsRefusal(string action)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var host = new PrintSchedulerWCFService("Tests", new Dictionary<string, string> { { "PrintSchedulerPort", port.ToString() } });
            host.Start();
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=""Test""><Actions>{string.Format(action, port)}</Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            var group = (ActionGroup)file.Actions[0];

            group.RunSynchronously(false);
            host.Stop();

            Assert.Equal(IntegrationActionStatus.Faulted, group[0].Status);
            Assert.Contains("requires the Automation or Enterprise Automation edition", group[0].LastErrorMessage);
        }
    }
}
