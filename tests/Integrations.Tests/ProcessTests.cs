using System;
using System.IO;
using System.Linq;
using Seagull.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class ProcessTests
    {
        // Shell (cmd.exe), PowerShell and the VB compiler are Windows hosts: the actions fail with what the code reports.
        // The command script's %RUN% finds its program through shell32 and cmd.exe too.
        [Theory]
        [InlineData(@"<ShellCommandAction Name=""Sh""><Command><Value>/bin/echo hi</Value></Command></ShellCommandAction>", "a file name has not been provided")]
        [InlineData(@"<PowerShellCommandAction Name=""Ps""><Command><Value>Write-Output hi</Value></Command></PowerShellCommandAction>", "PowerShell is not installed")]
        [InlineData(@"<ScriptAction Name=""Vb"" Type=""VB""><Script><Value>Public Sub Main()
End Sub</Value></Script></ScriptAction>", "vbnc")]
        [InlineData(@"<IntegrationCommandScriptAction Name=""Cmd""><Script><Value>%RUN% /bin/echo hi</Value></Script></IntegrationCommandScriptAction>", "a file name has not been provided")]
        public void WindowsHostedActionsReportTheMissingHost(string xml, string report)
        {
            var file = IntegrationFile.FromXML($"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=\"Test\"><Actions>{xml}</Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            var group = (ActionGroup)file.Actions[0];

            group.RunSynchronously(false);

            Assert.Equal(IntegrationActionStatus.Faulted, group[0].Status);
            Assert.Contains(report, group[0].LastErrorMessage);
        }
    
        [Fact]
        public void CommandScriptSetsVariablesWritesEchoesAndStopsAtEnd()
        {
            string saved = Path.Combine(Path.GetTempPath(), "ie-" + Guid.NewGuid().ToString("N") + ".txt");
            var file = IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=""Test""><Actions>
                <IntegrationCommandScriptAction Name=""Script"" MessagingEnabled=""true"" MinimumMessageLevel=""Info""><Script><Value>%SET% Item=bolt
%ECHO% got %Item%
%WAIT% 10
%END%
%SET% Item=nut</Value></Script></IntegrationCommandScriptAction>
                <SaveFileAction Name=""Save""><Source><Value>%Item%</Value></Source><File Path=""{saved}""><FileSystem.System /></File></SaveFileAction></Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            var group = (ActionGroup)file.Actions[0];

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            Assert.Contains(group[0].MessageCollection.ToList(), m => m.Text == "got bolt");
            Assert.Equal("bolt", File.ReadAllText(saved));
            File.Delete(saved);
        }
    }
}
