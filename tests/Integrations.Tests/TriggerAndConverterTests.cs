using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Seagull.Integrations;
using Seagull.Integrations.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class TriggerAndConverterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "im-" + Guid.NewGuid().ToString("N"));

        public TriggerAndConverterTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void CommandLineWithTwoDocumentsAndAnLfDataFileKeepsTheRecordsAndDeletesTheFileAfterTheLast()
        {
            string data = Path.Combine(_dir, "data.txt");
            File.WriteAllText(data, "a,1\nb,2\n");

            string btxml = new BtCommandLineToBtXmlTransformer().Transform($"\"C:\\Program Files\\Seagull\\BarTender.exe\" /F=one.btw /F=two.btw /D={data} /DD /P");

            Assert.Equal(2, Regex.Matches(btxml, "<TextData><!\\[CDATA\\[a,1\\s+b,2").Count);
            Assert.False(File.Exists(data));
        }

        [Fact]
        public void CsvOfBothRecordSetsKeepsAnEmptyFirstFieldAndQuotesALineBreak()
        {
            foreach (DataSet set in new DataSet[] { new DbRecordSet(), new BarTender.Services.Integrations.DbRecordSet() })
            {
                var table = set.Tables.Add();
                table.Columns.Add("A");
                table.Columns.Add("B");
                table.Rows.Add("", "x\ny");

                Assert.Equal("A,B" + Environment.NewLine + ",\"x\ny\"" + Environment.NewLine, set.ToString());
            }
        }

        [Fact]
        public void WeeklyScheduleTakesTheNextDayOfTheSameWeekAcrossTheMonthEnd()
        {
            var schedule = new ScheduledEventIntegration { ScheduleMethod = ScheduleMethod.Weekly, DaysOfWeek = DaysOfTheWeek.Tuesday | DaysOfTheWeek.Thursday,
                StartTime = new DateTime(2024, 1, 1, 9, 0, 0), WeeksInterval = 2 };

            // Run on Tuesday 30 January; Thursday 1 February is in the same week.
            Assert.Equal(new DateTime(2024, 2, 1, 9, 0, 0), ScheduledEventIntegration.GetNextSchedule(schedule, new DateTime(2024, 1, 30, 9, 0, 1), false));
        }

        [Fact]
        public void FieldValueDetectionMatchesADateFieldWrittenInAnotherForm()
        {
            var detection = new FieldValueChangeDbDetectionMethod { Value = "2024-01-02 00:00:00" };

            Assert.True(detection.IsMatchRow(new DateTime(2024, 1, 2).ToString()));
        }

        [Fact]
        public void HttpTriggerTakesAQueryAfterTheTrailingSlashOfItsAddress()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{port}{WebRequestIntegration.GetUrlPathPrefix("Orders")}");
            http.Start();
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions>
                <WebRequestIntegration Name=""Http"" Port=""{port}"" ServiceName=""Orders""><ActionGroup><Actions>
                <SaveFileAction Name=""Save""><Source><Value>%crate%</Value></Source><File Path=""{_dir}/http.txt""><FileSystem.System /></File></SaveFileAction>
                </Actions></ActionGroup></WebRequestIntegration></Actions></ActionGroup></IntegrationFile>");
            var trigger = (WebRequestIntegration)file.Actions[0];
            var state = new WebRequestIntegrationState(new ActionContext(), trigger) { ServiceName = trigger.ServiceName, Listener = http };
            var client = System.Threading.Tasks.Task.Run(() => new WebClient().DownloadString($"http://127.0.0.1:{port}/Integration/Orders/Execute/?crate=5"));

            trigger.HandleRequest(state, http.GetContext);

            client.Wait();
            http.Stop();
            Assert.Equal("5", File.ReadAllText(Path.Combine(_dir, "http.txt")));
        }

        [Fact]
        public void CharacterSequenceFindsATerminatorThatFollowsAPartOfItself()
        {
            var trigger = new CharacterSequenceStreamDataEvent("\r\n", false);
            trigger.AppendBuffer("box\r\r\nnext");

            Assert.True(trigger.ProcessData(true));
            Assert.Equal("box\r", trigger.StringRead.ToString());
        }
    }
}
