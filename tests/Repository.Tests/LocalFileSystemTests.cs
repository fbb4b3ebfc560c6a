using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Seagull.Repository.FileTargets;
using Xunit;

namespace Repository.Tests
{
    public class LocalFileSystemTests : IDisposable
    {
        private readonly string _dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "RepositoryTests-" + Guid.NewGuid().ToString("N"));

        public LocalFileSystemTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private string At(string name) { return System.IO.Path.Combine(_dir, name); }

        [Fact]
        public void FilesAreWrittenReadListedCopiedRenamedMovedAndDeleted()
        {
            var file = RepositoryFile.FromPath(At("a.txt"), null);
            file.WriteAllText("one", Encoding.ASCII);
            file.AppendText(" two", Encoding.ASCII);
            Assert.Equal("one two", RepositoryFile.FromPath("file://" + At("a.txt"), null).ReadAllText(Encoding.UTF8));

            var copy = file.CopyTo(At("b.txt"), false);
            Assert.Equal("one two", File.ReadAllText(At("b.txt")));
            Assert.Equal(new[] { "a.txt", "b.txt" }, Seagull.Repository.Repository.CreateInstance(_dir, null).GetFiles((CancellationToken?)null).Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "b.txt" }, Seagull.Repository.Repository.CreateInstance(_dir, null).GetFiles("b*", null).Select(f => f.Name));

            copy.Rename("c.txt");
            Assert.Equal("c.txt", copy.Name);
            Directory.CreateDirectory(At("sub"));
            copy.MoveTo(At("sub/d.txt"), false);
            Assert.True(File.Exists(At("sub/d.txt")));
            Assert.Equal(7, copy.FileInfo.Length);

            copy.Delete();
            file.Delete();
            Assert.False(copy.Exists());
            Assert.Empty(Directory.GetFiles(_dir));
        }

        [Fact]
        public void FoldersAreCreatedListedMovedAndDeletedRecursively()
        {
            var folder = RepositoryFolder.NewFolder(At("one/two"), null);
            File.WriteAllText(At("one/two/x.txt"), "x");
            Assert.Equal(new[] { "one" }, RepositoryFolder.FromPath(_dir).GetFolders().Select(f => f.Name));

            var one = RepositoryFolder.FromPath(At("one"), null);
            one.MoveTo(At("moved"), false);
            Assert.True(File.Exists(At("moved/two/x.txt")));
            Assert.Equal(RepositoryItemPermissions.Read | RepositoryItemPermissions.Write, one.GetPermissions());

            one.Delete(true);
            Assert.False(Directory.Exists(At("moved")));
            Assert.False(folder.Exists());
        }

        [Fact]
        public void ReadAllBytesReadsTheFileAsItIsNow()
        {
            var file = RepositoryFile.FromPath(At("a.txt"), null);
            file.WriteAllText("one", Encoding.ASCII);
            Assert.Equal(3, file.FileInfo.Length);
            File.AppendAllText(At("a.txt"), " two");
            Assert.Equal("one two", Encoding.ASCII.GetString(file.ReadAllBytes()));
        }

        [Fact]
        public void CopyOntoAnExistingFileNeedsOverwrite()
        {
            File.WriteAllText(At("a.txt"), "new");
            File.WriteAllText(At("b.txt"), "old");
            var file = RepositoryFile.FromPath(At("a.txt"), null);

            Assert.ThrowsAny<IOException>(() => file.CopyTo(At("b.txt"), false));
            Assert.Equal("old", File.ReadAllText(At("b.txt")));
            file.CopyTo(At("b.txt"), true);
            Assert.Equal("new", File.ReadAllText(At("b.txt")));
        }

        [Fact]
        public void RenameKeepsTheFileInItsFolder()
        {
            Directory.CreateDirectory(At("sub"));
            File.WriteAllText(At("a.txt"), "a");
            var file = RepositoryFile.FromPath(At("a.txt"), null);

            Assert.Throws<RepositoryException>(() => file.Rename(At("sub/a.txt")));
            Assert.True(File.Exists(At("a.txt")));
        }

        [Fact]
        public void MissingItemsAreReportedAsNotFound()
        {
            Assert.Throws<RepositoryFolderNotFoundException>(() => Seagull.Repository.Repository.CreateInstance(At("none"), null));
            Assert.Throws<RepositoryFileNotFoundException>(() => RepositoryFile.FromPath(At("none.txt"), null).FileInfo);
        }

        [Fact]
        public void FileTargetCopiesAndMovesBetweenLocalTargets()
        {
            var source = new FileTarget { Path = At("a.txt") };
            source.Write("data", Encoding.ASCII);
            var destination = new FileTarget { Path = At("b.txt") };

            source.Copy(destination, false);
            Assert.Equal("data", destination.ReadString(Encoding.ASCII));
            Assert.Throws<RepositoryException>(() => new FileTarget { Path = "ftp://localhost/a.txt" }.File);

            destination.Delete();
            source.Move(destination, false);
            Assert.False(source.Exists);
            Assert.True(destination.Exists);
        }

        [Fact]
        public void FileTargetCopiesAndMovesToAFileUri()
        {
            var source = new FileTarget { Path = At("a.txt") };
            source.Write("data", Encoding.ASCII);

            FileTarget.Copy(source, new FileTarget { Path = "file://" + At("b.txt") }, false, null);
            Assert.Equal("data", File.ReadAllText(At("b.txt")));
            FileTarget.Move(source, new FileTarget { Path = "file://" + At("c.txt") }, false, null);
            Assert.Equal("data", File.ReadAllText(At("c.txt")));
            Assert.False(File.Exists(At("a.txt")));
        }

        [Fact]
        public void WatcherReportsACreatedFile()
        {
            using (var created = new ManualResetEventSlim())
            using (var watcher = RepositoryWatcher.CreateInstance(_dir, null))
            {
                string name = null;
                watcher.Created += (sender, e) => { name = e.Name; created.Set(); };
                watcher.EnableRaisingEvents = true;

                File.WriteAllText(At("new.txt"), "x");

                Assert.True(created.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal("new.txt", name);
            }
        }

        [Fact]
        public void PreviewOfAnXmlScriptIsDrawnFromItsLabelFormats()
        {
            File.WriteAllText(At("A.btw"), "label");
            File.WriteAllText(At("B.btw"), "label");
            File.WriteAllText(At("job.btxml"), "<?xml version=\"1.0\"?><XMLScript Version=\"2.0\"><Command><Print><Format>" + At("A.btw") +
                "</Format><Format>" + At("B.btw") + "</Format></Print></Command></XMLScript>");

            using (var preview = (Bitmap)RepositoryFile.FromPath(At("job.btxml"), null).GetPreview(new Size(200, 200), Color.Gray))
            {
                Assert.Equal(new Size(200, 200), preview.Size);
            }
        }
    }
}
