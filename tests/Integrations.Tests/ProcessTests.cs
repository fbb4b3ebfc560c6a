using Seagull.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class ProcessTests
    {
        // Shell (cmd.exe), PowerShell and the VB compiler are Windows hosts: the actions fail with what the code reports.
        [Theory]
        [InlineData(@"<ShellCommandAction Name=""Sh""><Command><Value>/bin/echo hi</Value></Command></ShellCommandAction>", "a file name has not been provided")]
        [InlineData(@"<PowerShellCommandAction Name=""Ps""><Command><Value>Write-Output hi</Value></Command></PowerShellCommandAction>", "PowerShell is not installed")]
        [InlineData(@"<ScriptAction Name=""Vb"" Type=""VB""><Script><Value>Public Sub Main()
End Sub</Value></Script></ScriptAction>", "vbnc")]
        public void WindowsHostedActionsReportTheMissingHost(string xml, string report)
        {
            var file = IntegrationFile.FromXML($"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=\"Test\"><Actions>{xml}</Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>");
            var group = (ActionGroup)file.Actions[0];

            group.RunSynchronously(false);

            Assert.Equal(IntegrationActionStatus.Faulted, group[0].Status);
            Assert.Contains(report, group[0].LastErrorMessage);
        }
    }
}
