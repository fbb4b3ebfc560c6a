/*
 * Makes a time picker input control on top of the shared date-time control. It reports itself as
 * an input control and builds its client element ID from its own ID with an _I suffix. After the
 * base parsing, it sets the back colour from BackgroundColor, defaulting to white.
 */
using System.Xml.Linq;
using System.Drawing;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryTimePickerControl : DateTimeDataEntryControl
    {
        //Constructor
        public DataEntryTimePickerControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {
        }

        public override bool IsInputControl()
        {
            return true;
        }

        public override string GetInputControlClientID()
        {
            // For ID 7 this gives "7_I".
            return this.ID.ToString() + "_I";
        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            this.BackColor = this._dataEntryFormElement.AttributeAsColor("BackgroundColor", Color.White); 
        }
    }
}
