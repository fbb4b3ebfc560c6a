using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using Seagull.Data.Core;
using Seagull.Wpf.Mvvm.Services;
using TorraTia;
using TorraTia.ConnectionDialog.Model;
using TorraTia.DataAccess;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;
using TorraTia.ViewModels;
using TorraTia.Wizard.Model;
using Xunit;

namespace TorraTia.Tests
{
    // The connections the wizard's pages build (its record set of each type, made by the wizard's factory) and
    // their test through the data layer, as the page does before it moves on; the wizard's windows need
    // PresentationFramework, which Mono lacks.
    public class ConnectionWizardTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "torratia-" + Guid.NewGuid().ToString("N"));
        private readonly DbSchemaEngine _engine = new DbSchemaEngine();
        private readonly ConfigurationFactoryBase _factory = new ConfigurationFactoryBase();

        public ConnectionWizardTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ODBCINI", null);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void TextFileConnectionIsBuiltTestedAndWrittenToTheSetup()
        {
            string file = Path.Combine(_dir, "parts.csv");
            File.WriteAllText(file, "Part,Qty\r\nA-1,4\r\nB-2,7\r\n");
            RecordSetDescriptor recordSet = _factory.CreateRecordSetDescriptor(ConnectionType.TextFile);
            var connection = (ITextFileConnectionDescriptor)recordSet.Connection;
            connection.PathName = file;
            connection.CodePage = 65001;
            connection.Delimitation = Seagull.Data.TextFileClient.DelimitationType.Comma;
            connection.FirstRecordIsHeader = true;

            Exception error;
            Assert.True(_engine.TestConnection(connection, out error, false), error == null ? null : error.Message);
            List<TableDescriptor> tables;
            Assert.True(_engine.ListTables(connection, out tables, out error));
            Assert.Single(tables);
            Assert.True(_engine.ListColumns(connection, tables, out error));
            Assert.Equal(new[] { "Part", "Qty" }, tables[0].Columns.Select(c => c.Name));

            recordSet.SelectedTables.Add(tables[0]);
            string setup = _engine.GenerateDatabaseSetupDataXml(recordSet, out error);
            Assert.Contains("parts.csv", setup);
        }

        [Fact]
        public void OdbcConnectionIsBuiltAndTested()
        {
            string database = Path.Combine(_dir, "shop.db");
            string connectionString = "Driver=SQLite3;Database=" + database;
            using (var db = new OdbcConnection(connectionString))
            {
                db.Open();
                using (var create = db.CreateCommand())
                {
                    create.CommandText = "CREATE TABLE Orders (Id INTEGER, Customer TEXT)";
                    create.ExecuteNonQuery();
                }
            }
            IDatabaseConnectionDescriptor connection = _factory.CreateConnectionDescriptor(ConnectionType.ODBC, connectionString);

            Exception error;
            Assert.True(_engine.TestConnection(connection, out error, false), error == null ? null : error.Message);
            Assert.Equal(database, connection.DatabaseName);

            IDatabaseConnectionDescriptor broken = _factory.CreateConnectionDescriptor(ConnectionType.ODBC, "Driver=No Such Driver");
            Assert.False(_engine.TestConnection(broken, out error, false));
            Assert.NotNull(error);
        }

        // a page of the wizard, shown (activated) as the wizard shows it; the notices it gives the user are kept (the
        // wizard's container also injects its message box, a WPF type that Mono can't load)
        private T Page<T>(List<string> notices) where T : IActivate
        {
            IoC.GetInstance = (service, key) => new Notices(notices);
            var page = (T)Activator.CreateInstance(typeof(T), new DatabaseWizardOptions(), _engine, new EventAggregator());
            page.Activate();
            return page;
        }

        private class Notices : INotification
        {
            private readonly List<string> _notices;
            public Notices(List<string> notices) { _notices = notices; }
            public NotificationResult Notify(string message) { return Notify(message, null); }
            public NotificationResult Notify(string message, string caption) { return Notify(message, caption, NotificationResultOption.Ok); }
            public NotificationResult Notify(string message, string caption, NotificationResultOption option) { return Notify(message, caption, option, NotificationImage.None); }
            public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image) { return Notify(message, caption, option, image, NotificationResult.Ok); }
            public NotificationResult Notify(string message, string caption, NotificationResultOption option, NotificationImage image, NotificationResult defaultResult) { _notices.Add(caption + ": " + message); return defaultResult; }
        }

        [Fact]
        public void OdbcPageListsTheDataSourcesAndConnectsByTheOneChosen()
        {
            // a data source of the user, where the driver manager reads them
            string ini = Path.Combine(_dir, "odbc.ini");
            File.WriteAllText(ini, "[Shop]\nDriver=SQLite3\nDatabase=" + Path.Combine(_dir, "shop.db") + "\n");
            Environment.SetEnvironmentVariable("ODBCINI", ini);
            var page = Page<ODBCSelectionPageViewModel>(null);
            Assert.False(page.CanMoveNext);

            var shop = page.DataSourceList.Single(source => source.DisplayName == "Shop");
            Assert.Equal(Resources.ODBC_Type_User, shop.Description);
            page.SelectedDataSource = shop;
            Assert.True(page.DataSource);
            Assert.True(page.CanMoveNext);
            Exception error;
            Assert.True(_engine.TestConnection(page.Connection, out error, false), error == null ? null : error.Message);

            // the file data source chosen instead, before its file is
            page.FileDataSource = true;
            Assert.False(page.DataSource);
            Assert.False(page.CanMoveNext);
        }

        [Fact]
        public void ServerPageTestsItsConnectionAndSaysWhyItFailed()
        {
            var notices = new List<string>();
            var page = Page<SqlServerConnectionPageViewModel>(notices);
            page.Connection.ConnectionTimeout = 2;
            page.ConnectionPanel.ServerNameControl = "127.0.0.1,1";
            page.ConnectionPanel.DatabaseName = "Shop";
            Assert.Equal("Shop", page.Connection.DatabaseName);
            Assert.True(page.CanMoveNext);

            page.ConnectionPanel.TestConnection();
            Assert.StartsWith(Resources.ConnectionFailed + ": ", notices.Single());
            Assert.Null(page.ConnectionPanel.DatabaseNames);
        }

        [Fact]
        public void ConnectionPageShowsItIsBusyWhileItsCheckRunsThenWhetherTheConnectionOpened()
        {
            string file = Path.Combine(_dir, "parts.csv");
            File.WriteAllText(file, "Part,Qty\r\nA-1,4\r\n");
            var page = Page<TextFileFormatPageViewModel>(null);
            var text = (ITextFileConnectionDescriptor)page.Connection;
            text.PathName = file;
            text.CodePage = 65001;
            page.SelectedDelimitation = page.Delimitations.Single(option => option.Value == Seagull.Data.TextFileClient.DelimitationType.Comma);
            page.FirstRecordIsHeader = true;
            Assert.Null(page.StatusIndicator);

            IEnumerator<IResult> steps = page.ValidateTransition().GetEnumerator();
            Assert.True(steps.MoveNext());
            Assert.True(page.BusyIndicator.ShowBusy);
            Assert.Equal(Resources.ConnectingText, page.BusyIndicator.Message);
            while (steps.MoveNext())
            {
            }
            Assert.True(page.IsTransitionValid);
            Assert.False(page.BusyIndicator.ShowBusy);
            Assert.Equal(Resources.ConnectionPassed, page.StatusIndicator.StatusMessage);
            Assert.EndsWith("Check.png", page.StatusIndicator.ImageSource);
        }

        // the text file job as the wizard goes: the file, then its format, then (fixed width) its column widths, whose
        // preview reads the file's rows; the connection opens on the last of these pages
        [Fact]
        public void TextFileGoesFromItsFileThroughItsFormatAndColumnWidthsToAnOpenedConnection()
        {
            string file = Path.Combine(_dir, "parts.txt");
            File.WriteAllText(file, "Part Qty\r\nA-1    4\r\nB-22  17\r\n");
            var options = new DatabaseWizardOptions();
            IoC.GetInstance = (service, key) => Activator.CreateInstance(service, options, _engine, new EventAggregator());
            var textPage = IoC.Get<TextConnectionPageViewModel>();
            textPage.Activate();
            textPage.FileName = file;
            Assert.True(textPage.CanMoveNext);
            Assert.True(Leave(textPage));
            Assert.Null(textPage.StatusIndicator);

            var formatPage = (TextFileFormatPageViewModel)textPage.NextPage;
            formatPage.Activate();
            Assert.False(formatPage.CanMoveNext);
            formatPage.SelectedDelimitation = formatPage.Delimitations.Single(option => option.Value == Seagull.Data.TextFileClient.DelimitationType.FixedWidth);
            formatPage.FirstRecordIsHeader = true;
            Assert.True(formatPage.CanMoveNext);
            Assert.True(Leave(formatPage));

            var widthsPage = (TextColumnWidthsPageViewModel)formatPage.NextPage;
            widthsPage.Activate();
            Assert.False(widthsPage.CanMoveNext);
            Assert.True(widthsPage.FileColumnPreviewPanel.HasNoPreviewData);
            widthsPage.ColumnWidthPanel.FieldWidths = "5,3";
            Assert.True(widthsPage.CanMoveNext);
            System.Data.DataView rows = widthsPage.FileColumnPreviewPanel.PreviewData;
            Assert.Equal(new[] { "Part", "Qty" }, rows.Table.Columns.Cast<System.Data.DataColumn>().Select(column => column.ColumnName));
            Assert.Equal(new[] { "A-1 4", "B-22 17" }, rows.Cast<System.Data.DataRowView>().Select(row => row["Part"] + " " + row["Qty"]));

            Assert.True(Leave(widthsPage));
            Assert.Equal(Resources.ConnectionPassed, widthsPage.StatusIndicator.StatusMessage);
            Assert.IsType<SqlTypePageViewModel>(widthsPage.NextPage);
            Assert.Same(options.TextFileRecordSet, options.SelectedRecordSet);
        }

        // the connection page's replacement run: the file the user picks on the wizard's text file page reaches the
        // record set the connection page gave the wizard, the one it then merges or publishes (the wizard's
        // ShowDialog hands its options the run mode and that record set, then shows the page of its type in a window)
        [Fact]
        public void ReplacementRunEditsTheRecordSetItWasGiven()
        {
            string file = Path.Combine(_dir, "moved.csv");
            File.WriteAllText(file, "Part,Qty\r\n");
            var options = new DatabaseWizardOptions { RunMode = WizardRunMode.ReplaceConnection };
            IoC.GetInstance = (service, key) => Activator.CreateInstance(service, options, _engine, new EventAggregator());
            RecordSetDescriptor newRecordSet = options.CreateBlankRecordSet(ConnectionType.TextFile);
            newRecordSet.Connection = options.CreateConnectionDescriptor(ConnectionType.TextFile);
            options.SelectedRecordSet = newRecordSet;

            var page = (TextConnectionPageViewModel)ConfigurationScreenFactory.GetWizardPage(ConnectionType.TextFile);
            page.Activate();
            page.FileName = file;
            Assert.True(page.CanMoveNext);
            Assert.Equal(file, ((ITextFileConnectionDescriptor)newRecordSet.Connection).PathName);
            Assert.Same(newRecordSet, options.SelectedRecordSet);
        }

        private static bool Leave(Seagull.WizardFramework.IValidateTransition page)
        {
            foreach (IResult step in page.ValidateTransition())
            {
            }
            return page.IsTransitionValid;
        }

        [Fact]
        public void TablesArePickedOnTheTablePageAndTheirColumnsReadWhenTheWizardFinishes()
        {
            var options = new DatabaseWizardOptions();
            RecordSetDescriptor recordSet = options.TextFileRecordSet;
            var text = (ITextFileConnectionDescriptor)recordSet.Connection;
            text.PathName = Path.Combine(_dir, "parts.csv");
            File.WriteAllText(text.PathName, "Part,Qty\r\nA-1,4\r\n");
            text.CodePage = 65001;
            text.Delimitation = Seagull.Data.TextFileClient.DelimitationType.Comma;
            text.FirstRecordIsHeader = true;
            List<TableDescriptor> tables;
            Exception error;
            Assert.True(_engine.ListTables(text, out tables, out error));
            options.SelectedRecordSet = recordSet;
            options.LoadedTables = tables;
            var page = new TableSelectionPageViewModel(options, _engine, new EventAggregator());
            page.Activate();
            Assert.False(page.CanFinish);

            var tableList = page.TableSelectionComponent;
            tableList.SelectedAllItem = tableList.AllItems.Single();
            tableList.Add();
            Assert.True(page.CanFinish);
            TableDescriptor parts = recordSet.SelectedTables.Single();
            Assert.Null(parts.Columns);

            foreach (IResult step in page.ValidateTransition())
            {
            }
            Assert.True(page.IsTransitionValid);
            Assert.Equal(new[] { "Part", "Qty" }, parts.Columns.Select(column => column.Name));

            tableList.SelectedInUseItem = tableList.InUseItems.Single();
            tableList.Remove();
            Assert.False(page.CanFinish);
            Assert.Empty(recordSet.SelectedTables);
        }

        // a record set over a text file, its table and columns read as the wizard reads them
        private RecordSetDescriptor TextRecordSet(string name, string file)
        {
            RecordSetDescriptor recordSet = _factory.CreateRecordSetDescriptor(ConnectionType.TextFile);
            recordSet.Name = name;
            var text = (ITextFileConnectionDescriptor)recordSet.Connection;
            text.PathName = file;
            text.CodePage = 65001;
            text.Delimitation = Seagull.Data.TextFileClient.DelimitationType.Comma;
            text.FirstRecordIsHeader = true;
            List<TableDescriptor> tables;
            Exception error;
            Assert.True(_engine.ListTables(text, out tables, out error));
            Assert.True(_engine.ListColumns(text, tables, out error));
            tables[0].ParentRecordSet = recordSet;
            recordSet.SelectedTables.Add(tables[0]);
            return recordSet;
        }

        // the setup dialog's record sets (added as its connection page adds them) and the fields a design uses: a
        // field keeps to its own record set, and follows it when it is renamed
        [Fact]
        public void UsedFieldsKeepToTheirOwnRecordSetAndFollowItsRename()
        {
            string file = Path.Combine(_dir, "parts.csv");
            File.WriteAllText(file, "Part,Qty\r\nA-1,4\r\n");
            var options = new DatabaseConnectionDialogOptions();
            var root = new RecordSetContainer(_dir, true);
            options.InitializeRecordSets(root, null);
            options.AddRecordSet(root, TextRecordSet("First", file));
            RecordSetDescriptor second = TextRecordSet("Second", file);
            options.AddRecordSet(root, second);
            string table = second.SelectedTables[0].Name;
            var updates = new List<FieldNameChange>();

            options.InitializeRecordSets(root, new List<FieldNameChange> { new FieldNameChange { OldName = new FieldName("Second", table, "Qty", "\"", "\"") } });
            options.GetFieldNameUpdates(updates);
            Assert.Empty(updates);

            options.InitializeRecordSets(root, new List<FieldNameChange> { new FieldNameChange { OldName = new FieldName("Second", table, "Qty", "\"", "\"") } });
            Assert.True(options.RenameRecordSet(second, "Third"));
            options.GetFieldNameUpdates(updates);
            Assert.Equal("Third", updates.Single().CurrentName.RecordSetName);
            Assert.Equal("Qty", updates.Single().CurrentName.ColumnName);
        }

        // record sets of one file get names of their own; the names this build's resources give every generated
        // name alike, which must still end
        [Fact]
        public void RecordSetsOfTheSameNameGetGeneratedNamesThatSkipTakenOnes()
        {
            string file = Path.Combine(_dir, "parts.csv");
            File.WriteAllText(file, "Part,Qty\r\n");
            var options = new DatabaseConnectionDialogOptions();
            var root = new RecordSetContainer(_dir, true);
            options.InitializeRecordSets(root, null);
            Assert.True(Task.Run(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    options.AddRecordSet(root, TextRecordSet("parts", file));
                }
            }).Wait(TimeSpan.FromSeconds(30)));

            var names = new UniqueNameManager(new NumericNameTransformer(string.Empty, "Set {0}"));
            Assert.Equal("Set 1", names.ReserveName("Set 1"));
            Assert.Equal("Set 2", names.ReserveNewName());
        }

        // the sort field list of the setup dialog's sort order page, loaded and saved as the page does (the page
        // itself is parented by the dialog, a type Mono can't load), on a record set whose columns were read again
        // (as its refresh reads them) after its sort order was
        [Fact]
        public void SortOrderPageKeepsTheSortOrderOfColumnsReadAgain()
        {
            string file = Path.Combine(_dir, "parts.csv");
            File.WriteAllText(file, "Part,Qty\r\nA-1,4\r\n");
            RecordSetDescriptor recordSet = TextRecordSet("parts", file);
            ColumnDescriptor qty = recordSet.SelectedTables[0].Columns.Single(column => column.Name == "Qty");
            qty.SortDescending = true;
            recordSet.OrderBy = new List<ColumnDescriptor> { qty };
            Exception error;
            Assert.True(_engine.ListColumns(recordSet.Connection, recordSet.SelectedTables, out error));
            Assert.NotSame(qty, recordSet.SelectedTables[0].Columns.Single(column => column.Name == "Qty"));

            var sortFields = new TorraTia.Components.ViewModels.SortFieldSelectionComponentViewModel(_engine, recordSet.Connection);
            sortFields.InitializeFields(recordSet.SelectedTables[0].Columns, recordSet.OrderBy, false);
            recordSet.OrderBy = sortFields.SortFields;
            ColumnDescriptor sort = recordSet.OrderBy.Single();
            Assert.Equal("Qty", sort.Name);
            Assert.True(sort.SortDescending);
        }

        // a column as the schema providers make it, before it is put in its table, named for a query's text
        [Fact]
        public void ColumnOutsideATableIsNamedInQuotes()
        {
            var helper = new DefaultSyntaxHelper(ConnectionType.TextFile);
            ColumnDescriptor column = new DescriptorFactory(helper).CreateColumnDescriptor();
            column.Name = "Unit Price";
            Assert.Equal(helper.QuoteName("Unit Price"), column.QuotedEscapedRecordSetParentedName);
        }

        [Fact]
        public void SapSupportIsNotOfferedUnlicensed()
        {
            // the host offers SAP IDoc editing; the licence (none on this machine) decides
            var options = new DatabaseConfigurationOptions { SAPTypeEditHandler = (parent, e) => { } };
            MethodInfo determine = typeof(DatabaseConfigurationManager).GetMethod("DetermineSAPSupport", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.False((bool)determine.Invoke(new DatabaseConfigurationManager(), new object[] { options }));
        }
    }
}
