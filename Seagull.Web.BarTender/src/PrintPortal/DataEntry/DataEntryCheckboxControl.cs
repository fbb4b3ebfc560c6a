/*
 * Defines the checkbox data-entry control, which reads its settings from the form element's XML
 * attributes. ParseProperties first runs the base parsing and then adds the checkbox-specific
 * settings to the same Properties object.
 */
using Seagull.Forms;
using Seagull.IO;
using System;
using System.Xml.Linq;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryCheckboxControl : DataEntryControl
    {
        public DataEntryCheckboxControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, String tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {
        }

        /// <summary>
        /// Marks the checkbox as a control that takes user input.
        /// </summary>
        public override bool IsInputControl()
        {
            return true;
        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            // Each attribute falls back to the second argument when it is absent, so a bare
            // element gets the label "Check Box", empty checked and unchecked values, and "Top"
            // for both alignments.
            this.Properties.CheckboxText = this._dataEntryFormElement.AttributeAsString("CheckboxText", "Check Box");
            this.Properties.CheckedValue = this._dataEntryFormElement.AttributeAsString("CheckedValue", String.Empty);
            this.Properties.UncheckedValue = this._dataEntryFormElement.AttributeAsString("UncheckedValue", String.Empty);
            this.Properties.CheckVerticalAlignment = this._dataEntryFormElement.AttributeAsString("CheckVerticalAlignment", "Top");
            this.Properties.TextVerticalAlignment = this._dataEntryFormElement.AttributeAsString("TextVerticalAlignment", "Top");
        }
    }
}
