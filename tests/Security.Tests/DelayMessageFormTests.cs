using System.Diagnostics;
using Seagull.Security;
using Xunit;

namespace Security.Tests
{
    public class DelayMessageFormTests
    {
        [Fact]
        public void CountdownDialogClosesItselfAfterItsTime()
        {
            var watch = Stopwatch.StartNew();
            using (var form = new DelayMessageForm(1))
            {
                form.ShowDialog();
                Assert.False(form.Visible);
            }
            Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 30);
        }
    }
}
