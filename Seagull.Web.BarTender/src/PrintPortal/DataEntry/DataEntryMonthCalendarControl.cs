/*
 * Handles a month-calendar date field on a data-entry form, adding display and date-format
 * settings to the date handling it inherits.
 */
using System;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Seagull.IO;
using Seagull.Forms;
namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntryMonthCalendarControl : DateTimeDataEntryControl
	{
		public DataEntryMonthCalendarControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders defaultReadingOrder, String tempFilesPath)
			: base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
		{
		}

		public override bool IsInputControl()
		{
			return true;
		}

		public override string GetInputControlClientID()
		{
			// The input's client ID is always the control ID plus "_I".
			return ID.ToString() + "_I";
		}

		protected override void ParseProperties()
		{
			base.ParseProperties();

		    // Without the attribute, dates show the full month name, a two-digit day and a
		    // four-digit year; week numbers, the today marker and the data-source format are all
		    // off by default.
		    Properties.FormatPattern = _dataEntryFormElement.AttributeAsString("FormatPattern", "MMMM dd, yyyy");
            Properties.ShowWeekNumbers = _dataEntryFormElement.AttributeAsBool("ShowWeekNumbers", false);
            Properties.ShowToday = _dataEntryFormElement.AttributeAsBool("ShowToday", false);
            Properties.UseDataSourceFormat = _dataEntryFormElement.AttributeAsBool("UseDataSourceFormat", false);
		}
	}
}
