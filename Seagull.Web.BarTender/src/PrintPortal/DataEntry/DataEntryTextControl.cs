/*
 * Represents a text element of a data entry form that has no data source, so the base constructor
 * receives null for it. The constructor reads the input control name and takes the text of a child
 * Text element as the value. Property parsing adds a drawing style that defaults to Paragraph.
 */
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryTextControl : DataEntryControl
    {
        public string InputControlClientID { get; set; }
        public string InputControlName { get; private set; }

        //Constructor
        public DataEntryTextControl(XArchive documentArchive, XElement dataEntryFormElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath) : base(documentArchive, dataEntryFormElement,(XElement) null, defaultReadingOrder, tempFilesPath)
        {
            // A missing attribute gives an empty name.
            this.InputControlName = this._dataEntryFormElement.AttributeAsString("InputControlName", string.Empty);

            var valueElement = _dataEntryFormElement.Element("Text");

            // Without a Text child, Value keeps whatever the base class gave it.
            if(valueElement != null)
                this.Value = valueElement.Value;
        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            this.Properties.DrawingStyle = this._dataEntryFormElement.AttributeAsString("DrawingStyle", "Paragraph");
        }
    }
}
