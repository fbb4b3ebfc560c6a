using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;
using Seagull.Data;
using Seagull.Forms.Controls;
using Xunit;

namespace Web.Tests
{
    /// <summary>The data-entry record picker over a text-file record set, in a shown form (run under xvfb-run).</summary>
    public class RecordPickerTests
    {
        private static RecordSet Customers()
        {
            string path = Path.Combine(Path.GetTempPath(), "web1-picker.csv");
            File.WriteAllText(path, "Name,City\r\nAda,Oslo\r\nBo,Rome\r\nCy,Lima\r\nDu,Kyiv\r\nEd,Oslo\r\n");
            return new RecordSet("<DatabaseSetup><DatabaseConnections><DatabaseConnection Name=\"@Db\" Type=\"TextFile\">pathname=" + path +
                ";codepage=65001;delimitation=Comma;first record is header=true</DatabaseConnection></DatabaseConnections><RecordSets>" +
                "<RecordSet Name=\"Rs\" Connection=\"@Db\" Primary=\"true\"><SelectCommand Custom=\"false\">SELECT * FROM [web1-picker]</SelectCommand>" +
                "</RecordSet></RecordSets></DatabaseSetup>", new RecordSetOptions());
        }

        /// <summary>Pumps the form's messages until the picker reports a selection change (its debounce is 200 ms).</summary>
        private static void WaitForChange(Func<int> changes, int before)
        {
            DateTime end = DateTime.Now.AddSeconds(5);
            while (changes() == before && DateTime.Now < end)
            {
                Application.DoEvents();
            }
            Assert.NotEqual(before, changes());
        }

        [Fact]
        public void RecordsAreChosenInTheGridAndReportedAsARange()
        {
            using (Form form = new Form())
            {
                RecordPicker picker = new RecordPicker { Dock = DockStyle.Fill };
                form.Controls.Add(picker);
                int changes = 0;
                picker.RecordSelectionChanged += (s, e) => changes++;
                form.Show();
                picker.RecordSet = Customers();
                Assert.Equal(new[] { "Rs.web1-picker.Name", "Rs.web1-picker.City" }, picker.GridColumns.Where(c => c.Visible).Select(c => c.FieldName));

                int before = changes;
                picker.RecordSelection = "2-3";
                GridView view = picker.GridColumns.First().View;
                Assert.Equal(new[] { 1, 2 }, view.GetSelectedRows());
                WaitForChange(() => changes, before);

                before = changes;
                view.SelectRow(4);
                WaitForChange(() => changes, before);
                Assert.Equal("2-3,5", picker.RecordSelection);
                Assert.Equal("Ed", picker.DataSource.Tables[0].Rows[4][0]);
            }
        }

        [Fact]
        public void QuantityColumnKeepsEachRecordsCopies()
        {
            using (Form form = new Form())
            {
                RecordPicker picker = new RecordPicker { Dock = DockStyle.Fill, SelectionColumn = RecordPicker.SelectionColumnEnum.Quantity };
                form.Controls.Add(picker);
                int changes = 0;
                picker.RecordSelectionChanged += (s, e) => changes++;
                form.Show();
                picker.RecordSet = Customers();
                Assert.Single(picker.GridColumns, c => c.FieldName == "Quantity");

                int before = changes;
                picker.RecordSelection = "1(2),3";
                WaitForChange(() => changes, before);
                GridView view = picker.GridColumns.First().View;
                Assert.Equal(2, view.GetRowCellValue(0, picker.GridColumns.ColumnByFieldName("Quantity")));

                before = changes;
                view.SelectRow(4);
                WaitForChange(() => changes, before);
                Assert.Equal("1(2),3,5", picker.RecordSelection);
            }
        }

        [Fact]
        public void SavedViewIsRestoredByTheNextPicker()
        {
            using (RecordPicker first = new RecordPicker { ViewSettingId = "web1-picker-test" })
            using (RecordPicker next = new RecordPicker { ViewSettingId = "web1-picker-test" })
            {
                first.RecordSet = Customers();
                first.GridColumns.ColumnByFieldName("Rs.web1-picker.City").SortOrder = DevExpress.Data.ColumnSortOrder.Descending;
                first.SaveView();

                next.RecordSet = Customers();
                next.LoadView();
                Assert.Equal("Bo", next.DataSource.Tables[0].Rows[next.GridColumns.First().View.GetDataSourceRowIndex(0)][0]);
            }
        }
    }
}
