/*
 * A radio button list control that reads its auto-size, layout, border style and spacing from the
 * form element's XML attributes. The base item-list parsing runs first. The control's size is then
 * grown by 5 along the axis its layout uses.
 */
using System;
using Seagull.IO;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.Data;
using DevExpress.Web;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryRadioButtonControl : ControlItemsDataEntryControl
    {
        public DataEntryRadioButtonControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {

        }

        public override bool IsInputControl()
        {
            return true;
        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            Properties.AutoSize = _dataEntryFormElement.AttributeAsBool("AutoSize", true);
            Properties.Layout = _dataEntryFormElement.AttributeAsString("Layout", "Vertical");
            Properties.BorderStyle = _dataEntryFormElement.AttributeAsString("BorderStyle", "None");
            // The stored spacing is one less than the attribute. The default of 4 stores 3, and an
            // attribute of 0 stores -1.
            Properties.Spacing = _dataEntryFormElement.AttributeAsInt("Spacing", 4) - 1;
            
            // The comparison ignores case, so "HORIZONTAL" matches. Any other value, including the
            // default "Vertical", takes the else branch.
            if (Properties.Layout.ToLowerInvariant() == "horizontal")
            {
                // Width and Right both grow by 5, so a horizontal list is widened on the right
                // edge.
                this.Width = this.Width + 5;
                this.Right = this.Right + 5;
            }
            else
            {
                this.Height = this.Height + 5;
                this.Bottom = this.Bottom + 5;
            }
        }
    }
}
