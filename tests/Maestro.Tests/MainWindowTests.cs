using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Maestro.Application;
using Maestro.Application.Computers;
using Maestro.Application.Events;
using Maestro.Library.Networking;
using Maestro.Library.Scripting;
using Seagull.Security;
using EventSystem.Utility;
using AxXtremeReportControl;
using Xunit;

namespace Maestro.Tests
{
    [Collection("Maestro")]
    public class MainWindowTests
    {
        private readonly MaestroFixture _fixture;

        public MainWindowTests(MaestroFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void StartPermissionPassesWithoutSecuritySettings()
        {
            // Settings left on this machine are set aside and put back; the library watches the file, so it is emptied.
            string file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Seagull Security", "SecuritySettings.xml");
            byte[] saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[0]);
            try
            {
                SecurityManager.Instance.ConnectTcp();
                Assert.True(MaestroFixture.Pump(() => SecurityManager.Instance.HasPermission(SecurityPermission.ApplicationStart), 10));
            }
            finally
            {
                if (saved != null)
                    File.WriteAllBytes(file, saved);
                else
                    File.Delete(file);
            }
        }

        [Fact]
        public void MainWindowShowsTheLocalComputerOfTheService()
        {
            MainForm mainForm = _fixture.MainForm;
            Assert.Contains("(ServiceRunning)", _fixture.ComputerNode(ComputerUtility.NodeComputerName).Text);
        }

        [Fact]
        public void AddedComputerShowsAndRemovedComputerLeaves()
        {
            MainForm mainForm = _fixture.MainForm;
            using (AddComputersForm form = new AddComputersForm())
            {
                form.Show();
                MaestroFixture.Find<TextBox>(form).Single(t => t.Multiline).Text = "localhost";
                ((Button)form.AcceptButton).PerformClick();
            }
            Assert.True(MaestroFixture.Pump(() => _fixture.ComputerNode("LOCALHOST") != null, 20));

            // The user selects the computer; the tree is rebuilt by the next refresh and keeps the selection.
            TreeView tree = MaestroFixture.Find<TreeView>(mainForm).Single();
            TreeNode selected = tree.SelectedNode = _fixture.ComputerNode("LOCALHOST");
            Assert.True(MaestroFixture.Pump(() => _fixture.ComputerNode("LOCALHOST") != selected, 20), "a refresh");
            Assert.Same(_fixture.ComputerNode("LOCALHOST"), tree.SelectedNode);

            // Remove Computer from the tree's menu, answered Yes.
            ToolStripItem remove = tree.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Remove Computer");
            tree.ContextMenuStrip.Show(tree, 0, 0);
            Assert.True(remove.Enabled);
            tree.ContextMenuStrip.Close();
            using (Timer answer = new Timer { Interval = 200 })
            {
                answer.Tick += (s, e) =>
                {
                    foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        MaestroFixture.Find<Button>(box).Single(b => b.Text.Replace("&", "") == "Yes").PerformClick();
                };
                answer.Start();
                remove.PerformClick();
            }
            Assert.Null(_fixture.ComputerNode("LOCALHOST"));
            // The service forgot it too: a few refreshes later it is gone still (or again, after a query already under way).
            MaestroFixture.Pump(() => false, 3);
            Assert.True(MaestroFixture.Pump(() => _fixture.ComputerNode("LOCALHOST") == null, 20));
        }

        [Fact]
        public void RefreshGoesOnAfterATickWithEveryQueryThreadBusy()
        {
            MainForm mainForm = _fixture.MainForm;
            object collector = typeof(MainForm).GetField("_collector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mainForm);
            FieldInfo allowed = collector.GetType().GetField("_maximumQueryingThreadsAllowed", BindingFlags.NonPublic | BindingFlags.Instance);
            NetworkPeer local = (NetworkPeer)collector.GetType().GetField("_localPeer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(collector);
            int saved = (int)allowed.GetValue(collector);
            allowed.SetValue(collector, 0);
            MaestroFixture.Pump(() => false, 3);
            System.DateTime before = local.PreviousQueryCompletionTime;
            allowed.SetValue(collector, saved);
            Assert.True(MaestroFixture.Pump(() => local.PreviousQueryCompletionTime > before, 10), "the local service is queried again");
        }

        [Fact]
        public void LocalComputerCannotBeRemoved()
        {
            MainForm mainForm = _fixture.MainForm;
            Assert.False(Actions.RemoveComputerAllowed(new List<string> { (string)_fixture.ComputerNode(ComputerUtility.NodeComputerName).Tag }));
        }

        [Fact]
        public void EventsPaneListsFiltersAndClearsEvents()
        {
            MainForm mainForm = _fixture.MainForm;
            AxReportControl report = MaestroFixture.Find<AxReportControl>(mainForm.EventsPane).Single();
            int before = report.Records.Count;
            EventUtility.RouteEvent(201, "<Event><Computer Name=\"PC1\"/></Event>");
            EventUtility.RouteEvent(202, "<Event><Computer Name=\"PC2\"/></Event>");
            Assert.True(MaestroFixture.Pump(() => report.Records.Count >= before + 2, 20));
            Assert.Contains(report.Rows.Cast<XtremeReportControl.ReportRow>(), r => (string)r.Record[0].Value == "PC2 is offline.");

            mainForm.EventsPane.ShowEvents(true, false, true, false);
            Assert.DoesNotContain(report.Rows.Cast<XtremeReportControl.ReportRow>(), r => (string)r.Record[0].Value == "PC2 is offline.");
            mainForm.EventsPane.ShowEvents(true, true, true, false);

            report.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == "eventsMenu_ClearEvents").PerformClick();
            Assert.Equal(0, report.Rows.Count);
            Assert.Equal(0, DataManager.Instance.GetEventTableCount());
        }

        [Fact]
        public void MessagesLeftOutOfTheEventFilterDoNotShow()
        {
            MainForm mainForm = _fixture.MainForm;
            AxReportControl report = MaestroFixture.Find<AxReportControl>(mainForm.EventsPane).Single();
            string tracked = DataManager.Instance.GetEventFilterString(true);
            DataManager.Instance.SetEventFilterString("201");
            try
            {
                EventUtility.RouteEvent(202, "<Event><Computer Name=\"PC3\"/></Event>");
                EventUtility.RouteEvent(201, "<Event><Computer Name=\"PC3\"/></Event>");
                Assert.True(MaestroFixture.Pump(() => report.Records.Cast<XtremeReportControl.ReportRecord>().Any(r => (string)r[0].Value == "PC3 is online."), 20));
                Assert.DoesNotContain(report.Records.Cast<XtremeReportControl.ReportRecord>(), r => (string)r[0].Value == "PC3 is offline.");
            }
            finally
            {
                DataManager.Instance.SetEventFilterString(tracked);
            }
        }

        [Fact]
        public void PrintScriptIsSentToTheComputerWithTheProgressDialog()
        {
            MainForm mainForm = _fixture.MainForm;
            PrintScriptResult[] results = mainForm.SendPrintScript("<XMLScript Version=\"2.0\"><Command/></XMLScript>", new List<string> { ComputerUtility.NodeComputerName });

            Assert.Null(Assert.Single(results).Exception);
            Assert.Contains(Directory.GetFiles(Path.Combine(_fixture.ServiceDataFolder, "Scripts")),
                f => File.ReadAllText(f).Contains("<Command/>"));
        }

        [Fact]
        public void MalformedPrintScriptComesBackAsItsError()
        {
            MainForm mainForm = _fixture.MainForm;
            PrintScriptResult[] results = mainForm.SendPrintScript("<XMLScript>", new List<string> { ComputerUtility.NodeComputerName });
            Assert.NotNull(Assert.Single(results).Exception);
        }

        [Fact]
        public void PanesGatedByLicenceShowAsUnlicensed()
        {
            MainForm mainForm = _fixture.MainForm;
            TabControl panes = MaestroFixture.Find<TabControl>(mainForm).Single();
            foreach (string pane in new[] { "Recent Jobs", "Inventory" })
                Assert.Equal("The " + pane + " pane is not licensed.", panes.TabPages.Cast<TabPage>().Single(p => p.Text == pane).Controls[0].Text);
            Assert.False(DataManager.Instance.TrackEvent_Inventory());
            Assert.False(DataManager.Instance.TrackEvent_PrinterOrJob(ComputerUtility.NodeComputerName, "Printer"));
        }
    }
}
