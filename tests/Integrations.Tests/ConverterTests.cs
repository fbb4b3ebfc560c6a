using System;
using System.IO;
using System.Reflection;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Seagull.Integrations;
using Seagull.Integrations.Converter;
using Seagull.Integrations.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class ConverterTests
    {
        /// <summary>A task-list file as the legacy program writes it: MFC header, then the task list encrypted with its Blowfish key.</summary>
        private static byte[] TaskListFile(string taskListXml)
        {
            // Whitespace after the root pads the UTF-16 text to whole Blowfish blocks.
            while (taskListXml.Length % 4 != 0)
                taskListXml += " ";
            byte[] plain = Encoding.Unicode.GetBytes(taskListXml);
            var key = (byte[])typeof(TaskListToIntegrationFileConverter).GetMethod("GetCmdrEncryptKey", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var engine = new BlowfishEngine();
            engine.Init(true, new KeyParameter(key));
            var encrypted = new byte[plain.Length];
            for (int offset = 0; offset < plain.Length; offset += 8)
                engine.ProcessBlock(plain, offset, encrypted, offset);

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Encoding.ASCII.GetBytes("\r\nCommander Version:9.10\r\nConfiguration Version:80100\r\n\x1a"));
            writer.Write(80100u);
            writer.Write(0u);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write(1u);
            writer.Write((uint)encrypted.Length);
            writer.Write(encrypted);
            return stream.ToArray();
        }

        [Fact]
        public void EncryptedTaskListBecomesAnIntegrationFile()
        {
            var converter = new TaskListToIntegrationFileConverter();

            bool converted = converter.Convert(TaskListFile(@"<JobServer><JobHandlers><JobHandler><Name>Orders</Name><Enabled>1</Enabled>
                <Monitor><SetID>{4211A9B3-2732-49d8-A1D2-E11BB1912B29}</SetID><Properties><DetectionType>1</DetectionType><PostAction>1</PostAction>
                <ScanInterval>2000</ScanInterval><ScanFolder>C:\Orders</ScanFolder><ScanFilter>*.txt</ScanFilter><RenameExtension>bak</RenameExtension><LockTimeout>60</LockTimeout></Properties></Monitor>
                </JobHandler></JobHandlers></JobServer>"), "Orders.tl");

            Assert.True(converted, string.Join("\n", converter.Messages));
            var trigger = Assert.IsType<FileTriggerIntegration>(converter.IntegrationFile.Actions[0]);
            Assert.Equal("Orders", trigger.Name);
            Assert.Equal(IntegrationStartupType.Automatic, trigger.StartupType);
            Assert.Equal(DetectionMethod.Polling, trigger.DetectionMethod);
            Assert.Equal(FileAction.Delete, trigger.DetectionAction);
            Assert.Equal(@"C:\Orders", trigger.ScanFolder.Path);
            Assert.Equal("*.txt", trigger.Filter);
            Assert.Equal(2000, trigger.PollingInterval);
        }
    }
}
