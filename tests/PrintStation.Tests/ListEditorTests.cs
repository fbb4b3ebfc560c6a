using PrintStation.Controls.ListEditor.DataLayer;
using Xunit;
using Distinction = PrintStation.Controls.ListEditor.DataLayer.ListEditorPanelListCollection.Distinction;

namespace PrintStation.Tests
{
    // The rows of the list editor, as ListEditorPanel adds, renames, moves and deletes them (the panel itself is a
    // UserControl, which Mono cannot load).
    public class ListEditorTests
    {
        private static ListEditorPanelListItem Row(string name)
        {
            return new ListEditorPanelListItem { NameToDisplay = name };
        }

        [Fact]
        public void AddsEditsAndRemovesItems()
        {
            var list = new ListEditorPanelListCollection();
            Assert.Equal(0, list.InsertItemAfter(-1, Row("HTTP"), Distinction.EnforceUniqueness));
            Assert.Equal(1, list.InsertItemAfter(0, Row("HTTP"), Distinction.EnforceUniqueness));
            Assert.Equal(2, list.InsertItemAfter(1, Row("HTTP"), Distinction.EnforceUniqueness));
            Assert.Equal(new[] { "HTTP", "HTTP (1)", "HTTP (2)" }, new[] { list[0].NameToDisplay, list[1].NameToDisplay, list[2].NameToDisplay });

            // an edit that takes another row's name is not unique (the row itself counts once)
            list[2].NameToDisplay = "http";
            Assert.False(list.IsUniqueName(list[2].NameToDisplay, 1));
            list[2].NameToDisplay = "Telnet";
            Assert.True(list.IsUniqueName(list[2].NameToDisplay, 1));

            Assert.Equal(1, list.Swap(2, 1));
            Assert.Equal("Telnet", list[1].NameToDisplay);

            // deleting the last row selects the one before it; deleting inside selects the next
            Assert.Equal(1, list.DeleteAt(2));
            Assert.Equal(0, list.DeleteAt(0));
            Assert.Equal("Telnet", list[0].NameToDisplay);
            Assert.Equal(-1, list.DeleteAt(0));
        }

        [Fact]
        public void DuplicatesStayWhenAllowed()
        {
            var list = new ListEditorPanelListCollection();
            list.InsertItemAt(0, Row("HTTP"), Distinction.AllowDuplicates);
            list.InsertItemAt(5, Row("HTTP"), Distinction.AllowDuplicates);
            Assert.Equal("HTTP", list[1].NameToDisplay);
        }
    }
}
