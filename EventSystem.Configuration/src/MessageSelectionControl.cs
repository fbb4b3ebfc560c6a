using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using Seagull.Framework.Filters;
using Seagull.Framework.XML;
using AxXtremeReportControl;
using XtremeReportControl;

namespace EventSystem.Configuration
{
    /// <summary>
    ///   Lists the messages of a messages assembly (its Messages.Xml), one record per message with the
    ///   message ID as Tag, and selects those whose IDs the filter's value names ("101, 205").
    /// </summary>
    public class MessageSelectionControl : UserControl
    {
        private readonly AxReportControl _report = new AxReportControl();

        public MessageSelectionControl()
        {
            _report.Dock = DockStyle.Fill;
            _report.MultipleSelection = true;
            _report.Columns.Add(0, "Message", 260, true);
            _report.Columns.Add(1, "Category", 120, true);
            _report.Columns.Add(2, "Severity", 80, true);
            _report.Columns.Add(3, "ID", 50, true);
            Controls.Add(_report);
        }

        public ResourceManager MessagesResource { get; set; }

        public FilterItem Filter { get; set; }

        public ReportSelectedRows SelectedRows
        {
            get { return _report.SelectedRows; }
        }

        public void DoPropExchange(PropExchange propExchange)
        {
            _report.DoPropExchange(propExchange);
        }

        public void UpdateView()
        {
            _report.Records.DeleteAll();
            XmlDocument messages = new SafeXmlDocument();
            messages.LoadXml(MessagesResource.GetObject("Messages.Xml") as string);
            foreach (XmlElement message in messages.GetElementsByTagName("Message"))
            {
                string category = message.GetAttribute("Category");
                ReportRecord record = _report.Records.Add();
                record.Tag = message.GetAttribute("ID");
                record.AddItem(MessagesResource.GetString(category + "_" + message.GetAttribute("Name")) ?? message.GetAttribute("Name"));
                record.AddItem(MessagesResource.GetString(category) ?? category);
                record.AddItem(message.GetAttribute("Severity"));
                record.AddItem(message.GetAttribute("ID"));
            }
            _report.Populate();

            List<string> selected = new List<string>();
            if (Filter != null && !string.IsNullOrEmpty(Filter.Value))
                foreach (string id in Filter.Value.Split(','))
                    selected.Add(id.Trim());
            foreach (ReportRow row in _report.Rows)
                if (!row.GroupRow && selected.Contains(row.Record.Tag as string))
                    row.Selected = true;
        }
    }
}
