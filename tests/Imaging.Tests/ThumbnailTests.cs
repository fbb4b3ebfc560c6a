using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Seagull.Drawing.Imaging;
using Xunit;

namespace Imaging.Tests
{
    public class ThumbnailTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ImagingTests-" + Guid.NewGuid().ToString("N"));
        private static readonly Color Background = Color.FromArgb(112, 112, 112);

        public ThumbnailTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private string Script(string body, params string[] labelFilesOnDisk)
        {
            foreach (var label in labelFilesOnDisk)
            {
                File.WriteAllText(Path.Combine(_dir, label), "label");
            }
            var path = Path.Combine(_dir, "job.btxml");
            File.WriteAllText(path, "<?xml version=\"1.0\"?><XMLScript Version=\"2.0\"><Command><Print>" + body + "</Print></Command></XMLScript>");
            return path;
        }

        private static string Formats(params string[] names)
        {
            return string.Concat(names.Select(n => "<Format>" + n + "</Format>"));
        }

        [Fact]
        public void XmlScriptWithEmbeddedThumbnailReturnsThatImage()
        {
            using (var embedded = new Bitmap(40, 30))
            {
                using (var g = Graphics.FromImage(embedded)) g.Clear(Color.Red);
                var script = Script(Formats("A.btw") + Thumbnail.CreateXmlThumbnailTag(embedded), "A.btw");

                using (var image = (Bitmap)Thumbnail.Create(script, Thumbnail.FileType.XmlScript, Background, new Size(200, 200), null))
                {
                    Assert.Equal(new Size(40, 30), image.Size);
                    Assert.Equal(Color.Red.ToArgb(), image.GetPixel(20, 15).ToArgb());
                }
            }
        }

        [Fact]
        public void XmlScriptWithoutThumbnailIsDrawnFromItsLabelFormats()
        {
            var script = Script(Formats("A.btw", "B.btw"), "A.btw", "B.btw");

            using (var image = (Bitmap)Thumbnail.Create(script, Thumbnail.FileType.BarTenderDataExport, Background, new Size(200, 200), null))
            {
                Assert.Equal(new Size(200, 200), image.Size);
                Assert.Equal(Background.ToArgb(), image.GetPixel(1, 1).ToArgb());
                Assert.Contains(Enumerable.Range(0, 200).Select(i => image.GetPixel(i, i).ToArgb()), c => c == Color.White.ToArgb());
            }
        }

        [Fact]
        public void EmptyEmbeddedThumbnailGivesNoImageAndLabelsAreNotUsed()
        {
            var script = Script(Formats("A.btw") + "<Thumbnail src=\"\" />", "A.btw");

            Assert.Null(Thumbnail.Create(script, Thumbnail.FileType.XmlScript, Background, new Size(200, 200), null));
        }

        [Fact]
        public void MoreThanThreeLabelsGetTheExtraLabelsBadge()
        {
            var three = Script(Formats("A.btw", "B.btw", "C.btw"), "A.btw", "B.btw", "C.btw");
            Bitmap withoutBadge = (Bitmap)Thumbnail.Create(three, Thumbnail.FileType.XmlScript, Background, new Size(200, 200), null);
            var four = Script(Formats("A.btw", "B.btw", "C.btw", "D.btw"), "D.btw");
            Bitmap withBadge = (Bitmap)Thumbnail.Create(four, Thumbnail.FileType.BarTenderBatch, Background, new Size(200, 200), null);

            // The document icon sits in the top-right corner, inside the 5% margin.
            Assert.Equal(Background.ToArgb(), withoutBadge.GetPixel(160, 20).ToArgb());
            Assert.NotEqual(Background.ToArgb(), withBadge.GetPixel(160, 20).ToArgb());
        }

        [Fact]
        public void LabelsNotOnDiskComeFromTheGeneratorOrAreSkipped()
        {
            var script = Script(Formats("lib://Labels/A.btw"));
            var generator = new WhiteLabelGenerator();

            Assert.NotNull(Thumbnail.Create(script, Thumbnail.FileType.XmlScript, Background, new Size(100, 100), generator));
            Assert.Equal(new[] { "lib://Labels/A.btw" }, generator.Requested);
            Assert.Null(Thumbnail.Create(script, Thumbnail.FileType.XmlScript, Background, new Size(100, 100), null));
        }

        [Fact]
        public void LabelFormatWithNoFileTypeIsTreatedAsBtw()
        {
            File.WriteAllText(Path.Combine(_dir, "A.btw"), "label");

            Assert.NotNull(Thumbnail.Create(Path.Combine(_dir, "A.btw"), Thumbnail.FileType.None, Background, new Size(80, 60), null));
            Assert.Null(Thumbnail.Create(Path.Combine(_dir, "Missing.btw"), Thumbnail.FileType.None, Background, new Size(80, 60), null));
        }

        [Fact]
        public void LabelNotBesideTheScriptIsFoundInTheUsersDefaultFormatDirectory()
        {
            string formats = Path.Combine(_dir, "Formats");
            Directory.CreateDirectory(formats);
            File.WriteAllText(Path.Combine(formats, "A.btw"), "label");
            var script = Script(Formats("A.btw"));
            const string administrative = @"Software\Seagull Scientific\BarTender\Administrative";
            // The parser looks the value name up upper-cased; Mono's registry, unlike Windows', keeps case.
            const string valueName = "DEFAULT FORMAT DIRECTORY";
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(administrative))
                {
                    key.SetValue(valueName, formats);
                }

                Assert.NotNull(Thumbnail.Create(script, Thumbnail.FileType.XmlScript, Background, new Size(100, 100), null));
            }
            finally
            {
                using (var key = Registry.CurrentUser.OpenSubKey(administrative, true))
                {
                    key.DeleteValue(valueName, false);
                }
            }
        }

        private class WhiteLabelGenerator : IThumbnailGenerator
        {
            public readonly System.Collections.Generic.List<string> Requested = new System.Collections.Generic.List<string>();

            public Bitmap GetThumbnailImage(string filePath, Color backgroundColor, SizeF thumbnailSize)
            {
                Requested.Add(filePath);
                var bitmap = new Bitmap((int)thumbnailSize.Width, (int)thumbnailSize.Height);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(backgroundColor);
                    g.FillRectangle(Brushes.White, 10, 10, bitmap.Width - 20, bitmap.Height - 20);
                }
                return bitmap;
            }
        }
    }
}
