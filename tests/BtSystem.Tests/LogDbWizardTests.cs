using System.Collections.Generic;
using System.Diagnostics;
using Seagull.BtSystem.DatabaseWizard;
using Seagull.BtSystem.Wizard.LogDb;
using Xunit;

namespace BtSystem.Tests
{
    public class LogDbWizardTests
    {
        private static readonly string Exe = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Seagull.BtSystem.Wizard.LogDb.exe");
        private static readonly string Log = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LogDbWizard.log");

        private static int RunWizard(string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo("mono", "\"" + Exe + "\" " + arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void UnlicensedRunEndsAtTheLicenceCheck()
        {
            System.IO.File.Delete(Log);

            // Aborted before the silent setup, which would log its connection error.
            Assert.Equal(0, RunWizard("/Silent /EnableMaintenance=True"));
            Assert.False(System.IO.File.Exists(Log));
        }

        [Fact]
        public void SetupWithoutAReachableServerFailsAndLogsTheConnectionError()
        {
            System.IO.File.Delete(Log);
            // Begins just behind the licence check: the silent run's setup, in a domain entered through the wizard (whose
            // configuration reads the entry assembly's folder) by a silent start, which ends at the check.
            var domain = System.AppDomain.CreateDomain("Wizard", null, System.AppDomain.CurrentDomain.SetupInformation);
            domain.ExecuteAssembly(Exe, new[] { "/Silent" });
            domain.DoCallBack(SilentSetup);
            System.AppDomain.Unload(domain);

            Assert.Contains("Error:", System.IO.File.ReadAllText(Log));
        }

        private static void SilentSetup()
        {
            var wizard = new LogDBWizardProgram();
            Assert.True(wizard.EvaluateBaseParameters(new[] { "/Silent", "/EnableMaintenance=True" }));
            Assert.False(wizard.Setup());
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
            Assert.True(blocks[0].HasSelectDatabase);
            Assert.False(blocks[1].HasSelectDatabase);
            Assert.Equal(new[] { "CREATE TABLE [T] ([A] int)", "INSERT INTO [T] VALUES (1)" },
                blocks[1].Text.Split(new[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(3, blocks[1].StartLine);
        }
    }
}
