using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Integrations.Tests
{
    // Serial jobs on a socat pseudo-terminal pair: the job runs on one end in a child mono process that preloads
    // pty-modem-lines.c (Mono's SerialPort.Open sets modem lines a pty refuses); the test talks on the other end.
    public class SerialTests : IDisposable
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(SerialTests).Assembly.Location);
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "is-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;

        public SerialTests()
        {
            Directory.CreateDirectory(_dir);
            _socat = Process.Start("socat", $"pty,raw,echo=0,link={_dir}/job pty,raw,echo=0,link={_dir}/peer");
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(_dir, "peer")); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            _socat.Kill();
            Directory.Delete(_dir, true);
        }

        // Runs the file's first job in the child and gives its wait result, status and last error.
        private Task<string> RunJob(string job)
        {
            string shim = Path.Combine(Bin, "pty-modem-lines.so"), runner = Path.Combine(Bin, "run-job.exe");
            if (!File.Exists(shim))
                Process.Start("cc", $"-shared -fPIC -o {shim} {Path.Combine(Bin, "pty-modem-lines.c")} -ldl").WaitForExit();
            if (!File.Exists(runner))
                new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(new[] { "System.dll", "System.Xml.dll", Path.Combine(Bin, "Seagull.Integrations.dll") }, runner) { GenerateExecutable = true },
                    "class Run { static void Main(string[] a) { var job = Seagull.Integrations.IntegrationFile.FromXML(System.IO.File.ReadAllText(a[0])).Actions[0]; job.Run(false);" +
                    " System.Console.Write(job.Wait(20000) + \" \" + job.Status + \" \" + job.LastErrorMessage); System.Environment.Exit(0); } }");
            File.WriteAllText(Path.Combine(_dir, "job.xml"), $"<IntegrationFile><ActionGroup><Actions>{job}</Actions></ActionGroup></IntegrationFile>");
            var start = new ProcessStartInfo("mono", $"{runner} {_dir}/job.xml") { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["LD_PRELOAD"] = shim;
            var child = Process.Start(start);
            return child.StandardOutput.ReadToEndAsync();
        }

        private void Send(string text)
        {
            using (var writer = new FileStream(Path.Combine(_dir, "peer"), FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                writer.Write(System.Text.Encoding.ASCII.GetBytes(text), 0, text.Length);
        }

        private string Port => $@"<Port PortName=""{_dir}/job"" BaudRate=""9600"" />";

        private string Save(string value) => $@"<SaveFileAction Name=""Save""><Source><Value>{value}</Value></Source><File Path=""{_dir}/saved.txt""><FileSystem.System /></File></SaveFileAction>";

        [Fact]
        public void SerialTriggerWelcomesRunsItsActionsAndAnswers()
        {
            var job = RunJob($@"<SerialPortIntegration Name=""Serial"" MaxTriggerCount=""1"">{Port}<WelcomeMessage>ready&#10;</WelcomeMessage><ResponseMessage>ok %EventData%&#10;</ResponseMessage>
                <TriggerEvent.CharacterSequence><CharacterSequence>#</CharacterSequence></TriggerEvent.CharacterSequence><ActionGroup><Actions>{Save("%EventData%")}</Actions></ActionGroup></SerialPortIntegration>");
            using (var peer = new FileStream(Path.Combine(_dir, "peer"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var reader = new StreamReader(peer);
                var welcome = Task.Run(() => reader.ReadLine());
                Assert.True(welcome.Wait(20000), job.IsCompleted ? job.Result : "no welcome");
                Assert.Equal("ready", welcome.Result);
                Send("box#");
                var answer = Task.Run(() => reader.ReadLine());
                Assert.True(answer.Wait(20000), job.IsCompleted ? job.Result : "no answer");
                Assert.Equal("ok box", answer.Result);
            }

            Assert.Equal("Completed RanToCompletion ", job.Result);
            Assert.Equal("box", File.ReadAllText(Path.Combine(_dir, "saved.txt")));
        }

        [Fact]
        public void WriteAndReadSerialPortActionsTalkToThePeer()
        {
            var job = RunJob($@"<ActionGroup Name=""Test""><Actions><WriteSerialPortAction Name=""Write"">{Port}<Message><Value>send&#10;</Value></Message></WriteSerialPortAction>
                <ReadSerialPortAction Name=""Read"">{Port}<TriggerEvent.CharacterSequence><CharacterSequence>#</CharacterSequence></TriggerEvent.CharacterSequence></ReadSerialPortAction>{Save("%EventData%")}</Actions></ActionGroup>");
            using (var peer = new FileStream(Path.Combine(_dir, "peer"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var request = Task.Run(() => new StreamReader(peer).ReadLine());
                Assert.True(request.Wait(20000), job.IsCompleted ? job.Result : "nothing written");
                Assert.Equal("send", request.Result);
                Send("box#");
            }

            Assert.Equal("Completed RanToCompletion ", job.Result);
            Assert.Equal("box", File.ReadAllText(Path.Combine(_dir, "saved.txt")));
        }
    }
}
