using System;
using System.IO;
using System.Security;
using System.Text;
using Seagull.Integrations;
using Seagull.Integrations.Actions;
using Xunit;

namespace Integrations.Tests
{
    public class ActionOutputTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "im-" + Guid.NewGuid().ToString("N"));

        public ActionOutputTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private ActionGroup RunGroup(string action)
        {
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=""Test""><Actions>{action}
                <SaveFileAction Name=""Save""><Source><Value>%Out%</Value></Source><File Path=""{_dir}/out.txt""><FileSystem.System /></File></SaveFileAction>
                </Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            var group = (ActionGroup)file.Actions[0];
            group.RunSynchronously(false);
            return group;
        }

        // An empty search text and a search text ending in "*" at the end of the text used to throw; a search that
        // is still open at the end of the text used to drop the text from where it began.
        [Theory]
        [InlineData("abc", "Literal", "", "x", "abc")]
        [InlineData("order 12", "Wildcards", "12*", "X", "order X")]
        [InlineData("abc", "Literal", "c&#13;&#10;x", "X", "abc")]
        public void StringTransformKeepsTheTextItDoesNotReplace(string source, string syntax, string search, string newText, string expected)
        {
            var group = RunGroup($@"<StringTransformAction Name=""Transform"" SearchSyntax=""{syntax}""><Source><Value>{source}</Value></Source><SearchText>{search}</SearchText><NewText>{newText}</NewText><OutputVariableName>Out</OutputVariableName></StringTransformAction>");

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Equal(expected, File.ReadAllText(Path.Combine(_dir, "out.txt")));
        }

        // A stylesheet file that cannot be loaded used to pass the source through as the result of a successful run.
        [Fact]
        public void XslTransformFailsOnAStylesheetFileThatIsNotXml()
        {
            File.WriteAllText(Path.Combine(_dir, "bad.xsl"), "not a stylesheet");
            var group = RunGroup($@"<XslTransformAction Name=""Xsl"" TransformType=""Custom"" TransformOutputVariable=""Out""><Source><Value>{SecurityElement.Escape(@"<order qty=""12""/>")}</Value></Source>
                <XSL><DataSystem.File><File Path=""{_dir}/bad.xsl""><FileSystem.System /></File></DataSystem.File></XSL></XslTransformAction>");

            Assert.Equal(IntegrationActionStatus.Faulted, group.Status);
            Assert.False(File.Exists(Path.Combine(_dir, "out.txt")));
        }

        // The body used to be encoded as UTF-8 and then labelled with the chosen charset.
        [Fact]
        public void MailAlternateBodyIsEncodedInTheCharsetItNames()
        {
            var body = new MailAlternateBody { Source = new DataTarget { Value = "caf\u00e9" }, ContentEncoding = ActionTextEncoding.USWesternEurope_8859_1 };

            using (var view = body.ToAlternateView())
            {
                var bytes = new MemoryStream();
                view.ContentStream.CopyTo(bytes);
                Assert.Equal("iso-8859-1", view.ContentType.CharSet);
                Assert.Equal(Encoding.GetEncoding(28591).GetBytes("caf\u00e9"), bytes.ToArray());
            }
        }
    }
}
