/*
 * Handles a list-box field on a data-entry form, adding a text-input option and a background
 * colour to the item handling it inherits.
 */
using System;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Seagull.IO;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntryListboxControl : ControlItemsDataEntryControl
	{		
		public DataEntryListboxControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders defaultReadingOrder, String tempFilesPath)
			: base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
		{

		}

		public override bool IsInputControl()
		{
			return true;
		}

		/// <summary>
		/// With UseTextInputBox the client ID gets an "_I" suffix, so ID 7 gives "7_I"; otherwise
		/// it is the bare ID.
		/// </summary>
		public override string GetInputControlClientID()
		{
			if (Properties.UseTextInputBox)
				return ID + "_I";
			return ID.ToString();
		}

		protected override void ParseProperties()
		{
			base.ParseProperties();

            Properties.UseTextInputBox = _dataEntryFormElement.AttributeAsBool("UseTextInputBox", false);
            // The background is white when the BackgroundColor attribute is absent.
            BackColor = _dataEntryFormElement.AttributeAsColor("BackgroundColor", System.Drawing.Color.White);
		}
	}
}
