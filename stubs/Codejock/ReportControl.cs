// Stand-in for Codejock's Report Control ActiveX (XtremeReportControl / AxXtremeReportControl, v15.3):
// a managed control drawing its records in a details ListView, with the members the suite calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

namespace XtremeReportControl
{
    public interface ReportControlGlobalSettings
    {
        string License { get; set; }
        PropExchange CreatePropExchange();
    }

    public class ReportControlGlobalSettingsClass : ReportControlGlobalSettings
    {
        public string License { get; set; }

        public PropExchange CreatePropExchange()
        {
            return new PropExchange();
        }
    }

    /// <summary>
    /// Carries a control's layout as XML text in Value: loading when created for loading, storing otherwise.
    /// </summary>
    public class PropExchange
    {
        public object Value { get; set; }
        public bool Loading { get; private set; }
        public string Section { get; private set; }

        public void CreateAsXML(bool loading, string section)
        {
            Loading = loading;
            Section = section;
        }
    }

    public class ReportColumn
    {
        internal ReportColumn(int itemIndex, string caption, int width, bool resizable)
        {
            ItemIndex = itemIndex;
            Caption = caption;
            Width = width;
            Visible = true;
            Groupable = true;
            AllowRemove = true;
            SortAscending = true;
        }

        public int ItemIndex { get; private set; }
        public string Caption { get; set; }
        public int Width { get; set; }
        public bool Visible { get; set; }
        public bool Groupable { get; set; }
        public bool AllowRemove { get; set; }
        public bool SortAscending { get; set; }
    }

    public class ReportColumns : IEnumerable
    {
        private readonly List<ReportColumn> _columns = new List<ReportColumn>();

        public ReportColumn Add(int itemIndex, string caption, int width, bool resizable)
        {
            ReportColumn column = new ReportColumn(itemIndex, caption, width, resizable);
            _columns.Add(column);
            return column;
        }

        public int Count { get { return _columns.Count; } }
        public ReportColumn this[int index] { get { return _columns[index]; } }

        public ReportColumn Find(int itemIndex)
        {
            return _columns.Find(c => c.ItemIndex == itemIndex);
        }

        public IEnumerator GetEnumerator() { return _columns.GetEnumerator(); }
    }

    /// <summary>
    /// The columns the rows are grouped by, in order.
    /// </summary>
    public class ReportGroupsOrder : IEnumerable
    {
        private readonly List<ReportColumn> _columns = new List<ReportColumn>();

        public int Count { get { return _columns.Count; } }
        public ReportColumn this[int index] { get { return _columns[index]; } }
        public void Add(ReportColumn column) { _columns.Add(column); }
        public void DeleteAll() { _columns.Clear(); }
        public IEnumerator GetEnumerator() { return _columns.GetEnumerator(); }
    }

    public class ReportRecordItem
    {
        internal ReportRecordItem(object value)
        {
            Value = value;
            Icon = -1;
        }

        public object Value { get; set; }
        public int Icon { get; set; }

        public string Caption
        {
            get { return Value == null ? "" : Value.ToString(); }
        }
    }

    public class ReportRecord : IEnumerable
    {
        private readonly List<ReportRecordItem> _items = new List<ReportRecordItem>();

        internal ReportRecord()
        {
            Visible = true;
        }

        public object Tag { get; set; }
        public bool Visible { get; set; }
        public int ItemCount { get { return _items.Count; } }
        public ReportRecordItem this[int index] { get { return _items[index]; } }

        public ReportRecordItem AddItem(object value)
        {
            ReportRecordItem item = new ReportRecordItem(value);
            _items.Add(item);
            return item;
        }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class ReportRecords : IEnumerable
    {
        private readonly List<ReportRecord> _records = new List<ReportRecord>();

        public int Count { get { return _records.Count; } }
        public ReportRecord this[int index] { get { return _records[index]; } }

        public ReportRecord Add()
        {
            return Insert(_records.Count);
        }

        public ReportRecord Insert(int index)
        {
            ReportRecord record = new ReportRecord();
            _records.Insert(index, record);
            return record;
        }

        public void RemoveAt(int index) { _records.RemoveAt(index); }
        public void DeleteAll() { _records.Clear(); }
        public IEnumerator GetEnumerator() { return _records.GetEnumerator(); }
    }

    /// <summary>
    /// A shown row: a visible record, or a group heading when the rows are grouped.
    /// </summary>
    public class ReportRow
    {
        internal readonly ListViewItem ListItem;

        internal ReportRow(ReportRecord record, ListViewItem listItem)
        {
            Record = record;
            ListItem = listItem;
        }

        public ReportRecord Record { get; private set; }
        public bool GroupRow { get { return Record == null; } }
        public bool Expanded { get; set; }

        public bool Selected
        {
            get { return ListItem.Selected; }
            set { ListItem.Selected = value; }
        }
    }

    public class ReportRows : IEnumerable
    {
        internal readonly List<ReportRow> List = new List<ReportRow>();

        public int Count { get { return List.Count; } }
        public ReportRow this[int index] { get { return List[index]; } }

        public ReportRow FindRow(ReportRecord record)
        {
            return List.Find(r => r.Record == record);
        }

        public IEnumerator GetEnumerator() { return List.GetEnumerator(); }
    }

    public class ReportSelectedRows : IEnumerable
    {
        private readonly ReportRows _rows;

        internal ReportSelectedRows(ReportRows rows)
        {
            _rows = rows;
        }

        public void DeleteAll()
        {
            foreach (ReportRow row in _rows.List)
                row.Selected = false;
        }

        public IEnumerator GetEnumerator() { return _rows.List.FindAll(r => r.Selected).GetEnumerator(); }
    }
}

namespace AxXtremeReportControl
{
    using XtremeReportControl;

    public class AxReportControl : UserControl, ISupportInitialize
    {
        private readonly ListView _list = new ListView();
        private readonly ReportRows _rows = new ReportRows();

        public AxReportControl()
        {
            Columns = new ReportColumns();
            Records = new ReportRecords();
            GroupsOrder = new ReportGroupsOrder();
            SelectedRows = new ReportSelectedRows(_rows);
            Icons = new ImageList();
            _list.View = View.Details;
            _list.FullRowSelect = true;
            _list.HideSelection = false;
            _list.Dock = DockStyle.Fill;
            _list.SmallImageList = Icons;
            _list.SelectedIndexChanged += (s, e) => { if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty); };
            Controls.Add(_list);
        }

        public event EventHandler SelectionChanged;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Populate();
        }

        public ReportColumns Columns { get; private set; }
        public ReportRecords Records { get; private set; }
        public ReportRows Rows { get { return _rows; } }
        public ReportSelectedRows SelectedRows { get; private set; }
        public ReportGroupsOrder GroupsOrder { get; private set; }
        public ImageList Icons { get; private set; }
        public bool ShowGroupBox { get; set; }
        public AxHost.State OcxState { get; set; }

        public bool MultipleSelection
        {
            get { return _list.MultiSelect; }
            set { _list.MultiSelect = value; }
        }

        public override ContextMenuStrip ContextMenuStrip
        {
            get { return _list.ContextMenuStrip; }
            set { _list.ContextMenuStrip = value; }
        }

        public int TopRowIndex
        {
            get { return _list.TopItem == null ? 0 : _list.TopItem.Index; }
            set { if (value >= 0 && value < _list.Items.Count) _list.TopItem = _list.Items[value]; }
        }

        /// <summary>
        /// Shows the visible records in the visible columns, under a heading row per group when grouped.
        /// </summary>
        public void Populate()
        {
            _list.BeginUpdate();
            _list.Items.Clear();
            _list.Columns.Clear();
            _rows.List.Clear();
            List<ReportColumn> shown = new List<ReportColumn>();
            foreach (ReportColumn column in Columns)
            {
                if (column.Visible && !IsGrouped(column))
                {
                    shown.Add(column);
                    _list.Columns.Add(column.Caption, column.Width);
                }
            }
            List<ReportRecord> records = new List<ReportRecord>();
            foreach (ReportRecord record in Records)
                if (record.Visible)
                    records.Add(record);
            if (GroupsOrder.Count > 0)
                records.Sort((a, b) => string.Compare(GroupKey(a), GroupKey(b), StringComparison.CurrentCulture));
            string group = null;
            foreach (ReportRecord record in records)
            {
                if (GroupsOrder.Count > 0 && GroupKey(record) != group)
                {
                    group = GroupKey(record);
                    AddRow(null, new ListViewItem(group));
                }
                ListViewItem item = new ListViewItem();
                for (int i = 0; i < shown.Count; i++)
                {
                    int index = shown[i].ItemIndex;
                    ReportRecordItem value = index < record.ItemCount ? record[index] : null;
                    string text = value == null ? "" : value.Caption;
                    if (i == 0)
                        item.Text = text;
                    else
                        item.SubItems.Add(text);
                }
                if (record.ItemCount > 0 && record[0].Icon != -1)
                    item.ImageKey = record[0].Icon.ToString();
                AddRow(record, item);
            }
            _list.EndUpdate();
        }

        private void AddRow(ReportRecord record, ListViewItem item)
        {
            _list.Items.Add(item);
            _rows.List.Add(new ReportRow(record, item));
        }

        private bool IsGrouped(ReportColumn column)
        {
            foreach (ReportColumn grouped in GroupsOrder)
                if (grouped == column)
                    return true;
            return false;
        }

        private string GroupKey(ReportRecord record)
        {
            List<string> parts = new List<string>();
            foreach (ReportColumn column in GroupsOrder)
                parts.Add(column.ItemIndex < record.ItemCount ? record[column.ItemIndex].Caption : "");
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Stores or loads the layout (column visibility and widths, grouping) as XML in the exchange.
        /// </summary>
        public void DoPropExchange(PropExchange propExchange)
        {
            if (propExchange.Loading)
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(propExchange.Value as string);
                GroupsOrder.DeleteAll();
                foreach (XmlElement element in document.DocumentElement.SelectNodes("Column"))
                {
                    ReportColumn column = Columns.Find(int.Parse(element.GetAttribute("Index")));
                    if (column == null)
                        continue;
                    column.Visible = bool.Parse(element.GetAttribute("Visible"));
                    column.Width = int.Parse(element.GetAttribute("Width"));
                    if (element.GetAttribute("Grouped") == "true")
                        GroupsOrder.Add(column);
                }
                ShowGroupBox = document.DocumentElement.GetAttribute("ShowGroupBox") == "true";
                Populate();
            }
            else
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement(propExchange.Section ?? "Report");
                root.SetAttribute("ShowGroupBox", ShowGroupBox ? "true" : "false");
                document.AppendChild(root);
                foreach (ReportColumn column in Columns)
                {
                    XmlElement element = document.CreateElement("Column");
                    element.SetAttribute("Index", column.ItemIndex.ToString());
                    element.SetAttribute("Visible", column.Visible ? "true" : "false");
                    element.SetAttribute("Width", column.Width.ToString());
                    element.SetAttribute("Grouped", IsGrouped(column) ? "true" : "false");
                    root.AppendChild(element);
                }
                propExchange.Value = document.OuterXml;
            }
        }

        /// <summary>
        /// The row at a point of the control, or null over its empty area.
        /// </summary>
        public ReportRow HitTest(System.Drawing.Point point)
        {
            ListViewItem item = _list.GetItemAt(point.X, point.Y);
            return item == null ? null : _rows.List.Find(r => r.ListItem == item);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
