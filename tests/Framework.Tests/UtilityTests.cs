using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DevExpress.Data.Filtering;
using Microsoft.Win32;
using Seagull.Framework.Collections;
using Seagull.Framework.Threading;
using Seagull.Framework.Utility;
using Xunit;

namespace Framework.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void CacheEvictsTheLeastRecentlyUsedEntry()
        {
            var cache = new Cache<string, int>(2);
            cache.Set("a", 1);
            cache.Set("b", 2);
            cache.Get("a");
            cache.Set("c", 3);

            Assert.Equal(1, cache.Get("a"));
            Assert.Null(cache.Get("b"));
            Assert.Equal(3, cache.Get("c"));
        }

        [Fact]
        public void CacheOfNoCapacityStillKeepsTheLastEntry()
        {
            var cache = new Cache<string, int>(0);
            cache.Set("a", 1);
            cache.Set("b", 2);

            Assert.Null(cache.Get("a"));
            Assert.Equal(2, cache.Get("b"));
        }

        [Fact]
        public void NaturalOrderComparesDigitRunsAsNumbers()
        {
            var names = new List<string> { "label10", "Label 2", "label1b", "label1" };

            names.Sort(new NaturalStringComparer(StringComparer.OrdinalIgnoreCase));

            Assert.Equal(new[] { "label1", "label1b", "Label 2", "label10" }, names);
        }

        [Fact]
        public void FileSizeIsShownInTheLargestUnitOrTheLowerLimit()
        {
            var provider = new FileSizeFormatProvider();

            Assert.Equal(1.5m.ToString("N1") + " KB", string.Format(provider, "{0:fs1}", 1536));
            Assert.Equal("512 bytes", string.Format(provider, "{0:fs0}", 512));
            provider.LowerOrderLimit = FileSizeFormatLimit.Megabyte;
            Assert.Equal(0.5m.ToString("N2") + " MB", string.Format(provider, "{0:fs}", 524288));
        }

        [Fact]
        public void RegistryValuesSavedAreReadBack()
        {
            const string root = @"Software\FrameworkTests";
            try
            {
                using (RegistryKey key = RegistryUtility.CreateKey(root, "UserRoot:Settings"))
                {
                    RegistryUtility.SaveInt(key, "Copies", 7);
                    RegistryUtility.SaveBool(key, "Preview", true);
                    RegistryUtility.SaveString(key, "Printer", "Zebra");
                    RegistryUtility.SaveStringArray(key, "Recent", new[] { "a.btw", "b.btw" });
                    RegistryUtility.SaveDictionary(key, "Columns", new Dictionary<string, int> { { "Width", 120 } });
                }
                using (RegistryKey key = RegistryUtility.OpenKeyReadOnly(root, "UserRoot:Settings"))
                {
                    Assert.Equal(7, RegistryUtility.GetInt(key, "Copies", 0));
                    Assert.True(RegistryUtility.GetBool(key, "Preview", false));
                    Assert.Equal("Zebra", RegistryUtility.GetString(key, "Printer", null));
                    Assert.Equal(new[] { "a.btw", "b.btw" }, RegistryUtility.GetStringArray(key, "Recent", null));
                    Assert.Equal(120, RegistryUtility.GetDictionary(key, "Columns", null)["Width"]);
                    Assert.Equal(5, RegistryUtility.GetInt(key, "Missing", 5));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(root, false);
            }
        }

        [Fact]
        public void SavingAnEmptyDictionaryReplacesTheStoredOne()
        {
            const string root = @"Software\FrameworkTests";
            try
            {
                using (RegistryKey key = RegistryUtility.CreateKey(root, "UserRoot:Settings"))
                {
                    RegistryUtility.SaveDictionary(key, "Columns", new Dictionary<string, int> { { "Width", 120 } });
                    RegistryUtility.SaveDictionary(key, "Columns", new Dictionary<string, int>());

                    Assert.Empty(RegistryUtility.GetDictionary(key, "Columns", null));
                }
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(root, false);
            }
        }

        [Fact]
        public void RegistryPathWithoutAKnownRootTagIsRejected()
        {
            Assert.Throws<RegistryUtility.RegistryPathException>(() => RegistryUtility.OpenKeyReadOnly(@"Software\FrameworkTests", "Settings"));
            Assert.Throws<RegistryUtility.RegistryPathException>(() => RegistryUtility.OpenKeyReadOnly(@"Software\FrameworkTests", "Machine:Settings"));
        }

        [Fact]
        public void CountdownExpiresAfterItsIntervalAndRestartsUnlessManual()
        {
            var automatic = CountdownInterval.FromMilliseconds(100);
            var manual = new CountdownInterval(TimeSpan.FromMilliseconds(100), true);
            Assert.False(automatic.Expired);

            Thread.Sleep(200);

            Assert.True(automatic.Test());
            Assert.False(automatic.Test());
            Assert.True(manual.Test());
            Assert.True(manual.Test());
            Assert.Equal(TimeSpan.Zero, manual.Remaining());
            manual.Reset();
            Assert.False(manual.Expired);
        }

        [Fact]
        public void CriteriaWalkerVisitsEachPropertyWithItsGroupPosition()
        {
            var criteria = new GroupOperator(
                new BinaryOperator(new OperandProperty("Name"), new OperandValue("x")),
                new InOperator(new OperandProperty("Copies"), new OperandValue(1), new OperandValue(2)));
            var visited = new List<string>();
            var walker = new DevExpressCriteriaWalker
            {
                OnVisit = (w, op, args) =>
                {
                    var property = op as OperandProperty;
                    if (!ReferenceEquals(property, null))
                    {
                        visited.Add(property.PropertyName + "@" + w.CurrentGroupPosition);
                    }
                    return false;
                }
            };

            Assert.False(walker.Walk(criteria));
            Assert.Equal(new[] { "Name@0", "Copies@1" }, visited);
        }
    }
}
