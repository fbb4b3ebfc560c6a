using System;
using System.IO;
using System.Linq;
using System.Threading;
using Seagull.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class FileTriggerTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "it-" + Guid.NewGuid().ToString("N"));

        public FileTriggerTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "in"));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        internal static Integration LoadIntegration(string integrationXml)
        {
            var file = IntegrationFile.FromXML("<IntegrationFile><ActionGroup RunMethod=\"Sequential\"><Actions>" + integrationXml + "</Actions></ActionGroup></IntegrationFile>");
            return (Integration)file.Actions[0];
        }

        internal static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            for (int waited = 0; waited < milliseconds; waited += 50)
            {
                if (condition())
                    return true;
                Thread.Sleep(50);
            }
            return condition();
        }

        private Integration FileTrigger(string detection, string actions)
        {
            return LoadIntegration($@"<FileTriggerIntegration Name=""Drop"" DetectionMethod=""Polling"" PollingInterval=""200"" Filter=""*.txt"" {detection}>
                <ActionGroup RunMethod=""Sequential""><Actions>{actions}</Actions></ActionGroup>
                <ScanFolder Path=""{_dir}/in"" /></FileTriggerIntegration>");
        }

        private const string TransformAndSave = @"
            <SetVariablesAction Name=""Who""><Variables><Variable Name=""Who"" Type=""System.String, mscorlib"">there</Variable></Variables></SetVariablesAction>
            <StringTransformAction Name=""Replace"" AllowNewTextVariables=""true""><Source><Value>%EventData%</Value></Source><SearchText>world</SearchText><NewText>%Who%</NewText><OutputVariableName>EventData</OutputVariableName></StringTransformAction>
            <SaveFileAction Name=""Save""><Source><Value>%EventData%</Value></Source><File Path=""{0}/out.txt""><FileSystem.System /></File></SaveFileAction>";

        [Theory]
        [InlineData("DetectionAction=\"Delete\"", null)]
        [InlineData("DetectionAction=\"Rename\" DetectionExtension=\"done\"", "a.done")]
        [InlineData("DetectionAction=\"Move\" DetectionExtension=\"done\"", "moved/a.done")]
        public void DroppedFileRunsTheActionsThenIsDeletedRenamedOrMoved(string detection, string leftAs)
        {
            if (leftAs == "moved/a.done")
                detection += $" ><MoveToFolder Path=\"file://{_dir}/moved\" /";
            Directory.CreateDirectory(Path.Combine(_dir, "moved"));
            var integration = FileTrigger(detection, string.Format(TransformAndSave, _dir));

            integration.Run();
            // Written beside the folder, then moved in whole, so the poll never sees a half-written file.
            File.WriteAllText(Path.Combine(_dir, "a.tmp"), "hello world");
            File.Move(Path.Combine(_dir, "a.tmp"), Path.Combine(_dir, "in", "a.txt"));
            try
            {
                Assert.True(WaitFor(() => File.Exists(Path.Combine(_dir, "out.txt")) && new FileInfo(Path.Combine(_dir, "out.txt")).Length > 0 && !File.Exists(Path.Combine(_dir, "in", "a.txt"))), integration.Actions.LastErrorMessage);
                Assert.Equal("hello there", File.ReadAllText(Path.Combine(_dir, "out.txt")));
                if (leftAs != null)
                    Assert.True(WaitFor(() => File.Exists(Path.Combine(_dir, leftAs.StartsWith("moved") ? "" : "in", leftAs))), "not " + leftAs);
            }
            finally
            {
                integration.Cancel();
            }
        }
    }
}
