/*
 * Dropdown data-entry control that adds the UseTextInputBox flag to the base properties and
 * defaults its background to white. That flag selects which client element id
 * GetInputControlClientID returns.
 */
using System;
using System.Drawing;
using DevExpress.Web.Mvc;
using System.Xml.Linq;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntryDropdownControl : ControlItemsDataEntryControl
	{
		public DataEntryDropdownControl(Seagull.IO.XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement,
			ReadingOrders defaultReadingOrder, String tempFilesPath) : base(documentArchive, dataEntryFormElement, dataSourceElement,
			defaultReadingOrder, tempFilesPath)
		{
		}

		public override bool IsInputControl()
		{
			return true;
		}

		public override string GetInputControlClientID()
		{
			// With a text input box, the input element's id is the control id plus "_I"; otherwise
			// it is the control id itself.
			if (Properties.UseTextInputBox)
				return ID.ToString() + "_I";
			else
				return ID.ToString();
		}

		protected override void ParseProperties()
		{
			base.ParseProperties();

			// A missing attribute means false, so the unsuffixed id is used.
			Properties.UseTextInputBox = _dataEntryFormElement.AttributeAsBool("UseTextInputBox", false);

            this.BackColor = _dataEntryFormElement.AttributeAsColor("BackgroundColor", Color.White);
		}
	}
}
