using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Maestro.Application;
using Maestro.Library.Networking;
using Xunit;

namespace Maestro.Tests
{
    /// <summary>
    /// Runs the service stand-in as its own process named like the service (a copy of the runtime
    /// named MaestroService, so the program finds the service process by name) and opens the main
    /// window once for the tests.
    /// </summary>
    public class MaestroFixture : IDisposable
    {
        public static readonly string BinDirectory = Path.GetDirectoryName(typeof(MaestroFixture).Assembly.Location);
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "maestro-tests-" + Guid.NewGuid().ToString("N"));
        private Process _service;
        private MainForm _mainForm;

        public MaestroFixture()
        {
            string runtime = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "bin")).FullName, "MaestroService");
            File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);
            Process.Start("chmod", "+x " + runtime).WaitForExit();
            ProcessStartInfo start = new ProcessStartInfo(runtime, "\"" + Path.Combine(BinDirectory, "MaestroService.exe") + "\" /wait")
            {
                UseShellExecute = false,
                WorkingDirectory = BinDirectory,
            };
            start.EnvironmentVariables["XDG_DATA_HOME"] = Folder;
            // The port can stay taken for a while after an earlier run; the service exits then and is started again.
            Assert.True(Pump(() =>
            {
                if (_service == null || _service.HasExited)
                    _service = Process.Start(start);
                try { new PrintManagerProxy("localhost").GetNetworkDataSet(); return true; }
                catch (Maestro.Library.ConnectException) { System.Threading.Thread.Sleep(500); return false; }
            }, 120), "the service stand-in starts");
        }

        public string ServiceDataFolder
        {
            get { return Path.Combine(Folder, "MaestroService"); }
        }

        public MainForm MainForm
        {
            get
            {
                if (_mainForm == null)
                {
                    _mainForm = new MainForm();
                    _mainForm.Show();
                    Assert.True(Pump(() => ComputerNode(ComputerUtility.NodeComputerName) != null, 40), "the local computer shows");
                }
                return _mainForm;
            }
        }

        public TreeNode ComputerNode(string name)
        {
            TreeView tree = Find<TreeView>(_mainForm).Single();
            return tree.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text.StartsWith(name + " ("));
        }

        /// <summary>
        /// Runs the window's messages until the condition holds or the time is up.
        /// </summary>
        public static bool Pump(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    return false;
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }

        public static System.Collections.Generic.IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control control in parent.Controls)
            {
                if (control is T)
                    yield return (T)control;
                foreach (T child in Find<T>(control))
                    yield return child;
            }
        }

        public void Dispose()
        {
            if (_mainForm != null)
                _mainForm.Close();
            if (!_service.HasExited)
                _service.Kill();
            _service.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("Maestro")]
    public class MaestroCollection : ICollectionFixture<MaestroFixture>
    {
    }
}
