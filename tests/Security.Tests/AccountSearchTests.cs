using System.Linq;
using Seagull.Security;
using Xunit;

namespace Security.Tests
{
    public class AccountSearchTests
    {
        [Fact]
        public void WithoutWmiOrDirectoryOnlyBuiltInAccountsAreFound()
        {
            var found = LocalAccountManager.Find("ev");

            var everyone = Assert.Single(found);
            Assert.Equal("S-1-1-0", everyone.SID);
            Assert.Equal(AccountType.Group, everyone.AccountType);
            Assert.Empty(LocalAccountManager.Find("nobody"));
            Assert.False(ActiveDirectoryManager.CanConnect());
        }
    }
}
