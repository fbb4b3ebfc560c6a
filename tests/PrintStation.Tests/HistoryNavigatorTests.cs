using System;
using System.IO;
using System.Linq;
using PrintStation.DocumentLibrary.FileTypes;
using PrintStation.Support;
using Xunit;

namespace PrintStation.Tests
{
    // The places the main window's history navigator moves between: the site's root (its home) and the folders chosen
    // in the folder list, each shown through the command-file filter (the window and the navigator need
    // PresentationFramework, which Mono lacks).
    public class HistoryNavigatorTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ps-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void AChosenFolderOpensAndHomeIsTheSiteAgain()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Labels", "Old"));
            File.WriteAllText(Path.Combine(_dir, "root.btxml"), "<XMLScript/>");
            File.WriteAllText(Path.Combine(_dir, "Labels", "ship.btbat"), "<XMLScript/>");
            File.WriteAllText(Path.Combine(_dir, "Labels", "notes.txt"), "text");
            var site = new Site("Library", _dir);
            var home = new LocationData(site, site.Data.Path, site.Data.RootFolder);

            var folder = home.Open(new CommandFileFilter()).Folders.Single();
            var labels = new LocationData(site, folder.FullName, folder);
            var opened = labels.Open(new CommandFileFilter());
            Assert.Equal(new[] { "ship.btbat" }, opened.Files.Select(f => f.Name));
            Assert.Equal(new[] { "Old" }, opened.Folders.Select(f => f.Name));

            // choosing the folder shown again adds no place to the history; home is the site's own, watched, list
            Assert.True(labels.AreEqual(new LocationData(site, folder.FullName, null)));
            Assert.False(labels.AreEqual(home));
            var root = home.Open(new CommandFileFilter());
            Assert.Contains("root.btxml", root.Files.Select(f => f.Name));
            Assert.Same(site.Data.RootFolder, root.RootFolder);
        }
    }
}
