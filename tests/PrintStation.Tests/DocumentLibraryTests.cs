using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using PrintStation.DocumentLibrary;
using PrintStation.DocumentLibrary.Events;
using PrintStation.DocumentLibrary.FileTypes;
using PrintStation.Support;
using Seagull.BarTender.Print;
using Seagull.BarTender.PrintServer;
using Seagull.BarTender.PrintServer.Tasks;
using Xunit;

namespace PrintStation.Tests
{
    // The document library as the program's start opens it (a site over a folder, filtered to command files), and the
    // print the wizard starts for a command file (the wizard's windows need PresentationFramework, which Mono lacks).
    public class DocumentLibraryTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ps-" + Guid.NewGuid().ToString("N"));

        public DocumentLibraryTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Labels"));
            Environment.SetEnvironmentVariable("BARTENDER_SPOOL", Path.Combine(_dir, "spool"));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string At(string name)
        {
            return Path.Combine(_dir, name);
        }

        [Fact]
        public void SiteDataIsFilteredToCommandFilesAndFollowsItsSource()
        {
            File.WriteAllText(At("job.btxml"), "<XMLScript/>");
            File.WriteAllText(At("run.btbat"), "<XMLScript/>");
            File.WriteAllText(At("notes.txt"), "text");

            var site = new Site("Library", _dir);
            var library = new FilteredSiteData(site.Data, new CommandFileFilter());
            Assert.Equal(new[] { "job.btxml", "notes.txt", "run.btbat" }, site.Data.Files.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "job.btxml", "run.btbat" }, library.Files.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Labels" }, library.Folders.Select(f => f.Name));
            Assert.IsType<FileTypeBtBatch>(library.Files.Single(f => f.Name == "run.btbat").FileInfo.Custom["FileType"]);

            // a file added to or removed from the folder reaches the filtered view and its watchers; one that fails the
            // filter doesn't
            var changes = new BlockingCollection<FilesChangedEventArgs>();
            library.FilesChanged += (sender, e) => changes.Add(e);
            File.WriteAllText(At("more.txt"), "text");
            File.WriteAllText(At("more.btxml"), "<XMLScript/>");
            FilesChangedEventArgs change;
            Assert.True(changes.TryTake(out change, TimeSpan.FromSeconds(20)));
            Assert.Equal(LibraryChangeAction.Add, change.Action);
            Assert.Equal("more.btxml", change.File.Name);
            File.Delete(At("job.btxml"));
            Assert.True(changes.TryTake(out change, TimeSpan.FromSeconds(20)));
            Assert.Equal(LibraryChangeAction.Delete, change.Action);
            Assert.Equal(new[] { "more.btxml", "run.btbat" }, library.Files.Select(f => f.Name).OrderBy(n => n));
        }

        [Fact]
        public void CommandFileIsParsedAndPrintedByTheTaskManager()
        {
            File.WriteAllText(At("A.btw"), "label");
            File.WriteAllText(At("job.btxml"), "<?xml version=\"1.0\"?><XMLScript Version=\"2.0\"><Command><Print><Format>" + At("A.btw") +
                "</Format><PrintSetup><Printer>Shipping</Printer></PrintSetup></Print></Command></XMLScript>");

            // as the wizard's printing page queues it
            var task = new XMLScriptTask(At("job.btxml"), XMLSourceType.Filename);
            var done = new ManualResetEventSlim();
            task.Completed += (sender, e) => done.Set();
            task.ErrorOccurred += (sender, e) => done.Set();
            TaskManagerSingleton.GetInstance().TaskQueue.QueueTask(task);

            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal(TaskStatus.Completed, task.Status);
            Assert.Contains("Document=" + At("A.btw"), File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, "spool", "Shipping")).Single()));
        }
    }
}
