using System.Globalization;
using BatchMaker;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.UI;
using Xunit;

namespace BtSystem.Tests
{
    public class BatchMakerTests
    {
        [Fact]
        public void LanguageChangeIsAppliedKeptAndAnnouncedOnce()
        {
            CultureInfo before = GeneralPreferences.CurrentCulture;
            int changed = 0;
            DelegateCulture count = c => changed++;
            GeneralPreferences.LanguageChanged += count;
            try
            {
                GeneralPreferences.CurrentCulture = new CultureInfo("de-DE");
                GeneralPreferences.CurrentCulture = new CultureInfo("de-DE");

                Assert.Equal(1, changed);
                Assert.Equal("de-DE", UiHelper.CurrentCulture.Name);
                Assert.Equal("de-DE", BtStrings.Culture.Name);
            }
            finally
            {
                GeneralPreferences.LanguageChanged -= count;
                GeneralPreferences.CurrentCulture = before;
            }
        }

        [Fact]
        public void StartWithAnUnknownLanguageReportsItAndFails()
        {
            CultureInfo before = GeneralPreferences.CurrentCulture;
            var error = new System.IO.StringWriter();
            System.IO.TextWriter console = System.Console.Error;
            System.Console.SetError(error);
            try
            {
                object exitCode = typeof(GeneralPreferences).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "/Language=xx-NOPE-1" } });

                Assert.Equal(-1, exitCode);
                Assert.StartsWith("/Language=xx-NOPE-1: ", error.ToString());
                Assert.Equal(before, GeneralPreferences.CurrentCulture);
            }
            finally
            {
                System.Console.SetError(console);
            }
        }
    }
}
