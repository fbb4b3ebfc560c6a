using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Seagull.Framework.Encryption;
using Seagull.Repository;
using Xunit;

namespace Repository.Tests
{
    /// <summary>
    /// The file and folder jobs through the FTP, SFTP and WebDAV back ends, each against its loopback peer.
    /// </summary>
    public class RemoteRepositoryTests
    {
        /// <summary>Write, append, read, list, copy, rename, move into a new folder, delete; then the folder is removed.</summary>
        private static void FileAndFolderJobs(string folder, RepositorySettings settings)
        {
            var a = RepositoryFile.FromPath(folder + "a.txt", settings);
            a.WriteAllText("one", Encoding.ASCII);
            a.AppendText(" two", Encoding.ASCII);
            Assert.Equal("one two", RepositoryFile.FromPath(folder + "a.txt", settings).ReadAllText(Encoding.ASCII));

            var b = a.CopyTo(folder + "b.txt", false);
            Assert.Equal(new[] { "a.txt", "b.txt" }, Seagull.Repository.Repository.CreateInstance(folder, settings).GetFiles((CancellationToken?)null).Select(f => f.Name).OrderBy(n => n));

            b.Rename("c.txt");
            Assert.Equal("c.txt", b.Name);
            var sub = RepositoryFolder.NewFolder(folder + "sub/", settings);
            b.MoveTo(folder + "sub/d.txt", false);
            Assert.Equal("one two", RepositoryFile.FromPath(folder + "sub/d.txt", settings).ReadAllText(Encoding.ASCII));
            Assert.Equal(new[] { "sub" }, RepositoryFolder.FromPath(folder, settings).GetFolders().Select(f => f.Name.Trim('/')));

            a.Delete();
            Assert.False(a.Exists());
            sub.Delete(true);
            Assert.False(sub.Exists());
        }

        /// <summary>A polling watcher on the folder reports a file made in it after it started.</summary>
        private static void WatcherSeesACreatedFile(string folder, RepositorySettings settings)
        {
            using (var created = new ManualResetEventSlim())
            using (var watcher = RepositoryWatcher.CreateInstance(folder, settings))
            {
                string name = null;
                watcher.Created += (sender, e) => { name = e.Name; created.Set(); };
                watcher.EnableRaisingEvents = true;
                Thread.Sleep(1000);

                RepositoryFile.FromPath(folder + "new.txt", settings).WriteAllText("x", Encoding.ASCII);

                Assert.True(created.Wait(TimeSpan.FromSeconds(15)));
                Assert.Equal("new.txt", name);
            }
        }

        [Fact]
        public void FtpFilesAndFolders()
        {
            using (var peer = LoopbackPeer.Ftp(2121))
            {
                FileAndFolderJobs("ftp://" + LoopbackPeer.Host + ":2121/pub/", null);
                Assert.Empty(Directory.GetFileSystemEntries(peer.At("root/pub")));
            }
        }

        [Fact]
        public void FtpAppendedUtf8TextHasNoByteOrderMark()
        {
            using (var peer = LoopbackPeer.Ftp(2121))
            {
                var file = RepositoryFile.FromPath("ftp://" + LoopbackPeer.Host + ":2121/pub/order.txt", null);
                file.AppendText("SKU=K-9;", Encoding.UTF8);
                file.AppendText("QTY=12", Encoding.UTF8);
                Assert.Equal("SKU=K-9;QTY=12", File.ReadAllText(peer.At("root/pub/order.txt"), new UTF8Encoding(false)));
            }
        }

        [Fact]
        public void FtpPermissionProbeKeepsTheFileContent()
        {
            using (var peer = LoopbackPeer.Ftp(2121))
            {
                var file = RepositoryFile.FromPath("ftp://" + LoopbackPeer.Host + ":2121/pub/a.txt", null);
                file.WriteAllText("abc", Encoding.ASCII);
                Assert.Equal(RepositoryItemPermissions.Read | RepositoryItemPermissions.Write, file.GetPermissions());
                Assert.Equal("abc", File.ReadAllText(peer.At("root/pub/a.txt")));
            }
        }

        [Fact]
        public void FtpListingDatesAreReadOnANonEnglishHost()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            using (var peer = LoopbackPeer.Ftp(2121))
            {
                var now = DateTime.UtcNow;
                var written = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
                File.WriteAllText(peer.At("root/pub/a.txt"), "x");
                File.SetLastWriteTimeUtc(peer.At("root/pub/a.txt"), written);
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
                try
                {
                    var info = RepositoryFile.FromPath("ftp://" + LoopbackPeer.Host + ":2121/pub/a.txt", null).FileInfo;
                    Assert.Equal(written, info.LastWriteTime.ToUniversalTime());
                }
                finally { Thread.CurrentThread.CurrentCulture = culture; }
            }
        }

        /// <summary>vsftpd dates an entry older than six months "Jan 01  2020"; that is read as UTC, as recent entries are.</summary>
        [Fact]
        public void FtpListingDatesOfAPastYearAreReadAsUtc()
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            using (var peer = LoopbackPeer.Ftp(2121))
            {
                var written = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                Directory.CreateDirectory(peer.At("root/pub/old"));
                File.WriteAllText(peer.At("root/pub/a.txt"), "x");
                Directory.SetLastWriteTimeUtc(peer.At("root/pub/old"), written);
                File.SetLastWriteTimeUtc(peer.At("root/pub/a.txt"), written);
                Environment.SetEnvironmentVariable("TZ", "Europe/Paris");
                TimeZoneInfo.ClearCachedData();
                try
                {
                    Assert.Equal(written, RepositoryFolder.FromPath("ftp://" + LoopbackPeer.Host + ":2121/pub/old", null).DirectoryInfo.LastWriteTime.ToUniversalTime());
                    Assert.Equal(written, RepositoryFile.FromPath("ftp://" + LoopbackPeer.Host + ":2121/pub/a.txt", null).FileInfo.LastWriteTime.ToUniversalTime());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TZ", tz);
                    TimeZoneInfo.ClearCachedData();
                }
            }
        }

        /// <summary>A folder with the sticky bit ("drwxrwxrwt"), as a shared temp folder has, is listed as a folder.</summary>
        [Fact]
        public void FtpListingKeepsAStickyFolder()
        {
            using (var peer = LoopbackPeer.Ftp(2121))
            {
                Directory.CreateDirectory(peer.At("root/pub/tmp"));
                LoopbackPeer.Run("chmod", "1777 " + peer.At("root/pub/tmp"));
                var pub = RepositoryFolder.FromPath("ftp://" + LoopbackPeer.Host + ":2121/pub/", null);
                Assert.Equal(new[] { "tmp" }, pub.GetFolders().Select(f => f.Name.Trim('/')));
                Assert.Empty(pub.GetFiles());
            }
        }

        /// <summary>A watcher disposed from its own event stops without reporting an error.</summary>
        [Fact]
        public void FtpWatcherDisposedFromAnEventReportsNoError()
        {
            using (var peer = LoopbackPeer.Ftp(2121))
            using (var created = new ManualResetEventSlim())
            {
                Exception error = null;
                var watcher = RepositoryWatcher.CreateInstance("ftp://" + LoopbackPeer.Host + ":2121/pub/", null);
                watcher.Created += (sender, e) => { watcher.Dispose(); created.Set(); };
                watcher.Error += (sender, e) => error = e.Exception;
                watcher.EnableRaisingEvents = true;
                Thread.Sleep(1000);

                File.WriteAllText(peer.At("root/pub/new.txt"), "x");

                Assert.True(created.Wait(TimeSpan.FromSeconds(15)));
                Thread.Sleep(500);
                Assert.Null(error);
                Assert.False(watcher.EnableRaisingEvents);
            }
        }

        [Fact]
        public void FtpWatcherSeesACreatedFile()
        {
            using (LoopbackPeer.Ftp(2121))
            {
                WatcherSeesACreatedFile("ftp://" + LoopbackPeer.Host + ":2121/pub/", null);
            }
        }

        [Fact]
        public void FtpWatcherWithSubfoldersSeesAFileCreatedInOne()
        {
            using (var peer = LoopbackPeer.Ftp(2121))
            {
                RepositoryFolder.NewFolder("ftp://" + LoopbackPeer.Host + ":2121/pub/sub/", null);
                using (var created = new ManualResetEventSlim())
                using (var watcher = RepositoryWatcher.CreateInstance("ftp://" + LoopbackPeer.Host + ":2121/pub/", null))
                {
                    string path = null;
                    watcher.IncludeSubdirectories = true;
                    watcher.Created += (sender, e) => { path = e.FullPath; created.Set(); };
                    watcher.EnableRaisingEvents = true;
                    Thread.Sleep(1000);

                    File.WriteAllText(peer.At("root/pub/sub/new.txt"), "x");

                    Assert.True(created.Wait(TimeSpan.FromSeconds(15)));
                    Assert.EndsWith("/pub/sub/new.txt", path);
                }
            }
        }

        [Fact]
        public void SftpFilesAndFolders()
        {
            using (var peer = LoopbackPeer.Sftp(2222))
            {
                var settings = new RepositorySettings
                {
                    Authorization = new AuthorizationSettings { UserName = Environment.UserName, PublicKeyFile = peer.At("id") }
                };
                FileAndFolderJobs("sftp://" + LoopbackPeer.Host + ":2222" + peer.At("data") + "/", settings);
                Assert.Empty(Directory.GetFileSystemEntries(peer.At("data")));
            }
        }

        [Fact]
        public void WebDavFilesAndFolders()
        {
            using (var peer = LoopbackPeer.WebDav(8088))
            {
                FileAndFolderJobs("webdav://" + LoopbackPeer.Host + ":8088/", new RepositorySettings());
                Assert.Empty(Directory.GetFileSystemEntries(peer.At("dav")));
            }
        }

        [Fact]
        public void WebDavLockIsExclusive()
        {
            using (LoopbackPeer.WebDav(8088))
            {
                string path = "webdav://" + LoopbackPeer.Host + ":8088/a.txt";
                var file = RepositoryFile.FromPath(path, null);
                file.WriteAllText("a", Encoding.ASCII);

                Assert.True(file.Lock());
                Assert.False(RepositoryFile.FromPath(path, null).Lock());
                file.Unlock();
                Assert.True(RepositoryFile.FromPath(path, null).Lock());
            }
        }

        [Fact]
        public void WebDavWatcherSeesACreatedFile()
        {
            using (LoopbackPeer.WebDav(8088))
            {
                WatcherSeesACreatedFile("webdav://" + LoopbackPeer.Host + ":8088/", null);
            }
        }

        /// <summary>A watcher of the folder and its subfolders reports a renamed subfolder, and is stopped from that event without error.</summary>
        [Fact]
        public void WebDavWatcherSeesARenamedFolder()
        {
            using (var peer = LoopbackPeer.WebDav(8088))
            using (var renamed = new ManualResetEventSlim())
            using (var watcher = RepositoryWatcher.CreateInstance("webdav://" + LoopbackPeer.Host + ":8088/", null))
            {
                Directory.CreateDirectory(peer.At("dav/f"));
                string name = null;
                Exception error = null;
                watcher.IncludeSubdirectories = true;
                watcher.Renamed += (sender, e) => { name = e.Name; watcher.EnableRaisingEvents = false; renamed.Set(); };
                watcher.Error += (sender, e) => error = e.Exception;
                watcher.EnableRaisingEvents = true;
                Thread.Sleep(1000);

                Directory.Move(peer.At("dav/f"), peer.At("dav/g"));

                Assert.True(renamed.Wait(TimeSpan.FromSeconds(15)), "no rename: " + error);
                Thread.Sleep(500);
                Assert.Null(error);
                Assert.Equal("g", name);
            }
        }

        /// <summary>A watcher of the folder and its subfolders with a file-name filter reports a matching file made in a subfolder.</summary>
        [Fact]
        public void DropboxWatcherWithAFilterSeesAFileCreatedInASubfolder()
        {
            using (new LoopbackDropbox())
            {
                RepositoryFolder.NewFolder("dropbox://acct/docs", null);
                RepositoryFolder.NewFolder("dropbox://acct/docs/sub", null);
                using (var created = new ManualResetEventSlim())
                using (var watcher = RepositoryWatcher.CreateInstance("dropbox://acct/docs", null))
                {
                    string path = null;
                    watcher.Filter = "*.txt";
                    watcher.IncludeSubdirectories = true;
                    watcher.Created += (sender, e) => { path = e.FullPath; created.Set(); };
                    watcher.EnableRaisingEvents = true;
                    Thread.Sleep(1000);

                    RepositoryFile.FromPath("dropbox://acct/docs/sub/new.txt", null).WriteAllText("x", Encoding.ASCII);

                    Assert.True(created.Wait(TimeSpan.FromSeconds(15)));
                    Assert.EndsWith("/docs/sub/new.txt", path);
                }
            }
        }

        [Fact]
        public void DropboxFilesAndFolders()
        {
            using (var peer = new LoopbackDropbox())
            {
                var folder = RepositoryFolder.NewFolder("dropbox://acct/docs", null);
                var file = RepositoryFile.FromPath("dropbox://acct/docs/a.txt", null);
                file.WriteAllText("one", Encoding.ASCII);
                file.AppendText(" two", Encoding.ASCII);
                Assert.Equal("one two", RepositoryFile.FromPath("dropbox://acct/docs/a.txt", null).ReadAllText(Encoding.ASCII));
                Assert.Equal(new[] { "docs" }, Seagull.Repository.Repository.CreateInstance("dropbox://acct/", null).GetFolders((CancellationToken?)null).Select(f => f.Name));
                Assert.Equal(new[] { "a.txt" }, folder.GetFiles().Select(f => f.Name));
                Assert.Empty(folder.GetFiles("a"));

                file.Rename("b.txt");
                Assert.Equal(new[] { "/docs", "/docs/b.txt" }, peer.Paths.OrderBy(p => p));
                folder.Delete(true);
                Assert.Empty(peer.Paths);
            }
        }
    }
}
