using System;
using System.Diagnostics;
using System.Threading;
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

        [Fact]
        public void DialogClosedDuringTheCountdownEndsWithIt()
        {
            // Closed by its owner while counting: the close waits for the countdown, then returns.
            var thread = new Thread(() =>
            {
                using (var form = new DelayMessageForm(2))
                {
                    form.Shown += (s, e) => { Thread.Sleep(500); form.Close(); };
                    form.ShowDialog();
                }
            }) { IsBackground = true };
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromSeconds(30)));
        }
    }
}
