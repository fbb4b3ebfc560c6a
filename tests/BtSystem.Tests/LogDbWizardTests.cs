using System.Collections.Generic;
using System.Diagnostics;
using Seagull.BtSystem.Wizard.LogDb;
using Xunit;

namespace BtSystem.Tests
{
    public class LogDbWizardTests
    {
        private static int RunWizard(string arguments)
        {
            string exe = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Seagull.BtSystem.Wizard.LogDb.exe");
            using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void SilentRunWithoutAReachableServerEndsAbortedAndLogsTheConnectionError()
        {
            string log = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LogDbWizard.log");
            System.IO.File.Delete(log);

            Assert.Equal(0, RunWizard("/Silent /EnableMaintenance=True"));
            Assert.Contains("Error:", System.IO.File.ReadAllText(log));
        }

        [Fact]
        public void UnknownSwitchOrUnreadableValueEndsWithMinusOne()
        {
            Assert.Equal(255, RunWizard("/Bogus"));
            Assert.Equal(255, RunWizard("/EnableMaintenance=maybe"));
        }

        [Fact]
        public void ScriptIsSplitIntoBatchesAtGo()
        {
            var parser = new SQLScriptParser();
            var blocks = new List<SQLScriptBlock>();
            var block = new SQLScriptBlock();
            foreach (string line in new[] { "USE [$(dbname)]", "GO", "CREATE TABLE [T] ([A] int)", "INSERT INTO [T] VALUES (1)", "  go  " })
            {
                parser.ParseLine(line, block);
                if (block.Complete)
                {
                    blocks.Add(block);
                    block = new SQLScriptBlock();
                }
            }

            Assert.Equal(2, blocks.Count);
            Assert.Equal("USE [$(dbname)]", blocks[0].Text.Trim());
            Assert.Equal(new[] { "CREATE TABLE [T] ([A] int)", "INSERT INTO [T] VALUES (1)" },
                blocks[1].Text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(3, blocks[1].StartLine);
        }
    }
}
