using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seagull.Integrations;
using Seagull.Integrations.Actions;
using Xunit;

namespace Integrations.Tests
{
    public class ActionTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ia-" + Guid.NewGuid().ToString("N"));

        public ActionTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string At(string name)
        {
            return Path.Combine(_dir, name);
        }

        private static ActionGroup LoadGroup(string attributes, string actions)
        {
            var file = IntegrationFile.FromXML($"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=\"Test\" {attributes}><Actions>{actions}</Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            return (ActionGroup)file.Actions[0];
        }

        private string Save(string value, string name)
        {
            return $@"<SaveFileAction Name=""Save""><Source><Value>{value}</Value></Source><File Path=""{At(name)}""><FileSystem.System /></File></SaveFileAction>";
        }

        private string TwoFiles(string action, string from, string to, string more = "")
        {
            return $@"<{action} Name=""{action}"" {more}><SourceFile Path=""{At(from)}""><FileSystem.System /></SourceFile><DestinationFile Path=""{At(to)}""><FileSystem.System /></DestinationFile></{action}>";
        }

        [Fact]
        public void FileActionsRunInSequence()
        {
            File.WriteAllText(At("a.txt"), "payload");
            var group = LoadGroup("", $@"
                <CreateFolderAction Name=""Folder""><Folder Path=""{At("sub")}""><FileSystem.System /></Folder></CreateFolderAction>
                {TwoFiles("CopyFileAction", "a.txt", "sub/b.txt")}
                {TwoFiles("RenameFileAction", "sub/b.txt", "sub/c.txt")}
                {TwoFiles("MoveFileAction", "sub/c.txt", "d.txt")}
                <LoadFileAction Name=""Load""><File Path=""{At("d.txt")}""><FileSystem.System /></File></LoadFileAction>
                {Save("[%EventData%]", "e.txt")}
                <DeleteFileAction Name=""Delete""><File Path=""{At("a.txt")}""><FileSystem.System /></File></DeleteFileAction>");

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal("[payload]", File.ReadAllText(At("e.txt")));
            Assert.False(File.Exists(At("a.txt")));
            Assert.False(File.Exists(At("sub/b.txt")) || File.Exists(At("sub/c.txt")));
        }

        [Fact]
        public void RenameWithOverwriteReplacesAnExistingFile()
        {
            File.WriteAllText(At("a.txt"), "new");
            File.WriteAllText(At("b.txt"), "old");
            var group = LoadGroup("", TwoFiles("RenameFileAction", "a.txt", "b.txt", "Overwrite=\"true\""));

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal("new", File.ReadAllText(At("b.txt")));
            Assert.False(File.Exists(At("a.txt")));
        }

        [Fact]
        public void ParallelGroupRunsItsActionsAtOnce()
        {
            var group = LoadGroup("RunMethod=\"Parallel\"", @"
                <DelayAction Name=""One"" DelayMilliseconds=""600"" />
                <DelayAction Name=""Two"" DelayMilliseconds=""600"" />
                <DelayAction Name=""Three"" DelayMilliseconds=""600"" />");

            var watch = Stopwatch.StartNew();
            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.InRange(watch.ElapsedMilliseconds, 550, 1500);
        }

        [Fact]
        public void FailedActionIsRetriedUntilItSucceeds()
        {
            var group = LoadGroup("", TwoFiles("CopyFileAction", "late.txt", "copy.txt", "FailureRetries=\"20\" RetryInterval=\"100\""));
            Task.Delay(300).ContinueWith(t => File.WriteAllText(At("late.txt"), "late"));

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal("late", File.ReadAllText(At("copy.txt")));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FailedActionStopsTheGroupUnlessItsErrorsAreIgnored(bool ignoreErrors)
        {
            var group = LoadGroup("", TwoFiles("CopyFileAction", "missing.txt", "copy.txt", $"IgnoreErrors=\"{ignoreErrors.ToString().ToLower()}\"") + Save("after", "after.txt"));

            group.RunSynchronously(false);

            Assert.Equal(ignoreErrors ? IntegrationActionStatus.RanToCompletion : IntegrationActionStatus.Faulted, group.Status);
            Assert.Equal(ignoreErrors, File.Exists(At("after.txt")));
        }

        [Fact]
        public void LastErrorMessageIsTheLastErrorEvenAfterAnInfo()
        {
            var messages = new ActionMessageCollection();
            messages.Add(new ActionMessage { Level = ActionMessageLevel.Error, Text = "copy failed" });
            messages.Add(new ActionMessage { Level = ActionMessageLevel.Info, Text = "next file" });

            Assert.Equal("copy failed", messages.LastErrorMessage);
        }

        [Fact]
        public void CancelEndsADeploymentWaitingForItsService()
        {
            // Nothing listens on port 1, so the deployment fails and the action waits for the service to start.
            var deploy = new DeploymentAction { Server = "localhost", Port = 1, IntegrationFile = new IntegrationFile() };
            deploy.Run(false);
            Thread.Sleep(500);
            deploy.Cancel();

            Assert.NotEqual(WaitStatus.Timedout, deploy.Wait(10000));
        }
    }
}
