using Seagull.Framework.Collections;
using Seagull.Framework.Serialization;
using Seagull.Repository.FileTargets;
using Xunit;

namespace Repository.Tests
{
    public class FileTargetTests
    {
        [Fact]
        public void TargetKeepsItsFileSystemThroughXml()
        {
            var target = new FileTarget { Path = "ftp://files/in/a.xml", FileSystem = new FTPFileSystem { Host = "files", UserName = "user", Port = 2121, UsePassiveMode = true } };

            string xml = Serializer.ToString(target);
            var read = Serializer.FromString<FileTarget>(xml);

            Assert.Contains("<FileSystem.FTP", xml);
            Assert.True(FileTarget.IsSameFileSystem(target, read));
            Assert.Equal(2121, read.FileSystem.Settings.Connection.Port);
            Assert.True(read.FileSystem.Settings.Connection.UsePassiveMode);
            Assert.Equal("user", read.FileSystem.Settings.Authorization.UserName);
        }

        [Fact]
        public void VariableFileSystemResolvesToTheNamedOne()
        {
            var variables = new DynamicConcurrentDictionary();
            variables.Add("Outbox", new SFTPFileSystem { Host = "files", UserName = "user" });
            var target = new FileTarget { Path = "sftp://files/out/a.xml", FileSystem = new VariableFileSystem { Name = "Outbox" } };

            Assert.True(target.FileSystem.IsUnresolvedFileSystem);
            var resolved = target.ResolveFileSystem(variables);
            Assert.IsType<SFTPFileSystem>(resolved.FileSystem);
            Assert.Equal(22, resolved.FileSystem.Settings.Connection.Port);
            Assert.Throws<System.ArgumentException>(() => new FileTarget { FileSystem = new VariableFileSystem { Name = "None" } }.ResolveFileSystem(variables));
        }
    }
}
