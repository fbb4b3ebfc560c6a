/*
 * Date-picker data-entry control that reports itself as an input control, with a client input
 * element id of its own id plus "_I". After the base parsing runs, it reads week-number,
 * today-button and background settings from the form element. It turns the clock on only when the
 * format pattern in use contains one of the listed format letters.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using DevExpress.Web.Mvc;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntryDatePickerControl : DateTimeDataEntryControl
	{
		public DataEntryDatePickerControl(Seagull.IO.XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement,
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
			return ID.ToString() + "_I";
		}

		protected override void ParseProperties()
		{
			base.ParseProperties();

			Properties.ShowWeekNumbers = _dataEntryFormElement.AttributeAsBool("ShowWeekNumbers", false);
			Properties.WeekNumberRule = _dataEntryFormElement.AttributeAsString("WeekNumberRule", String.Empty);
			Properties.ShowToday = _dataEntryFormElement.AttributeAsBool("ShowToday", false);

			// The data-source pattern is checked when UseDataSourceFormat is set; otherwise the
			// control's own pattern is checked.
			string formatPattern = (Properties.UseDataSourceFormat) ? Properties.DataSourceFormatPattern : Properties.FormatPattern;
			// These letters include the standard .NET time specifiers, such as H, m, s and t.
			Properties.ShowClock = Seagull.Data.Formatting.DateTimeTypeFormatter.PatternContainsSpecifier(formatPattern, "FfUuGgOoRrHhmst");

            // A missing attribute gives a white background.
            this.BackColor = _dataEntryFormElement.AttributeAsColor("BackgroundColor", Color.White);
		}
	}
}
