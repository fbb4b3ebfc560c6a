using System;
using System.Data.SqlClient;
using Seagull.Librarian.Core;
using Seagull.Repository;
using Xunit;

namespace Repository.Tests
{
    public class LibrarianTests
    {
        [Fact]
        public void LibraryPathIsResolvedThroughTheVaultToItsDatabase()
        {
            var file = RepositoryFile.FromPath("lib://Labels/Shipping.btw", new RepositorySettings { Librarian = new LibrarianSettings { AllowUnpublishedFiles = true } });

            Assert.Equal("Shipping.btw", file.Name);
            Assert.ThrowsAny<SqlException>(() => file.ReadAllBytes());
            Assert.False(file.Exists());
        }

        [Fact]
        public void LibraryPathsAreSplitIntoSegments()
        {
            var path = new NodeString("lib://Labels/Shipping/a.btw");
            path.Remove();

            Assert.Equal("lib://Labels/Shipping", path.Path);
            Assert.Equal(2, path.Segments);
            Assert.True(NodeString.IsRoot("lib://"));
            Assert.Equal("lib://Labels/a.btw", new VString("lib://Labels\\a.btw;r=3").Path);
        }
    }
}
