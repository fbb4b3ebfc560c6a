/*
 * A numeric input control for a data-entry form, set up from attributes on its XML form element.
 * The constructor hands all arguments to the base class. ParseProperties first runs the base
 * parsing, then sets read-only state, step size, spinner button style and background colour. The
 * background default is chosen after ReadOnly has been read.
 */
using System;
using System.Drawing;
using Seagull.IO;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.Data;
using DevExpress.Web;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryNumberControl : DataEntryControl
    {
        public DataEntryNumberControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {

        }

        public override bool IsInputControl()
        {
            return true;
        }

        public override string GetInputControlClientID()
        {
            // The client ID is the control ID with "_I" appended, so an ID of "Qty" gives "Qty_I".
            return (this.ID.ToString() + "_I");
        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            Properties.ReadOnly = this._dataEntryFormElement.AttributeAsBool("ReadOnly", false);

            // When the attribute is absent, each step changes the value by 1.
            Properties.Increment = this._dataEntryFormElement.AttributeAsDecimal("Increment", 1);

            // The match is case-sensitive, so a missing, unknown or differently cased value such
            // as "none" falls through to Vertical buttons.
            switch (this._dataEntryFormElement.AttributeAsString("ButtonType", String.Empty))
            {
                case "None":
                    Properties.ButtonMode = ButtonMode.None;
                    break;
                case "Horizontal":
                    Properties.ButtonMode = ButtonMode.Horizontal;
                    break;
                case "PlusMinus":
                    Properties.ButtonMode = ButtonMode.PlusMinus;
                    break;
                case "Calculator":
                    Properties.ButtonMode = ButtonMode.Calculator;
                    break;
                default:
                    Properties.ButtonMode = ButtonMode.Vertical;
                    break;
            }

            // ReadOnly must already be set at this point, because it picks the default: light grey
            // (240, 240, 240) for read-only fields, white otherwise. An explicit BackgroundColor
            // attribute overrides both.
            this.BackColor = _dataEntryFormElement.AttributeAsColor("BackgroundColor", Properties.ReadOnly ? Color.FromArgb(240, 240, 240) : Color.White);
        }
    }
}
