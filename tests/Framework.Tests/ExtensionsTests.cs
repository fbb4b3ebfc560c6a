using System.Linq;
using System.Xml;
using Seagull.Framework.Extensions;
using Xunit;

namespace Framework.Tests
{
    public class ExtensionsTests
    {
        [Fact]
        public void ZippedTextUnzipsToTheSameText()
        {
            string text = string.Concat(Enumerable.Range(0, 20000).Select(i => "Label \u00fc " + i + "\n"));

            string zipped = text.Zip();

            Assert.True(zipped.Length < text.Length);
            Assert.Equal(text, zipped.UnZip());
        }

        [Fact]
        public void UnescapeTurnsEscapeSequencesIntoCharacters()
        {
            Assert.Equal("a\tb\r\n\\A\u00e9", @"a\tb\r\n\\\x41\u00e9".Unescape());
        }

        [Fact]
        public void UnescapeKeepsShortHexAndUnknownEscapesAsWritten()
        {
            Assert.Equal(@"\x4G \q \", @"\x4G \q \".Unescape());
        }

        [Fact]
        public void XmlNodeValuesAreReadAsTheTypeAsked()
        {
            var document = new XmlDocument();
            document.LoadXml("<Printer copies=\"3\"><Speed>1.5</Speed></Printer>");

            Assert.Equal(3, document.DocumentElement.GetAttributeValue<int>("copies"));
            Assert.Equal(1.5, document.DocumentElement["Speed"].GetValue<double>());
        }

        [Fact]
        public void XmlNodeValueFollowsTheGivenCultureAndAMissingAttributeIsNull()
        {
            var document = new XmlDocument();
            document.LoadXml("<Printer><Speed>1,5</Speed></Printer>");

            Assert.Equal(1.5, document.DocumentElement["Speed"].GetValue<double>("de-DE"));
            Assert.Null(document.DocumentElement.GetAttributeValue<string>("copies"));
        }
    }
}
