/*
 * Represents a line or divider on a data-entry form; it reads the divider text and works out its
 * orientation from the rotation angle.
 */
using System;
using System.Xml.Linq;
using Seagull.IO;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
	public class DataEntryLineControl : DataEntryControl
	{
		public DataEntryLineControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders defaultReadingOrder, String tempFilesPath)
			: base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
		{
		}

		protected override void ParseProperties()
		{
			base.ParseProperties();

            Properties.DividerText = _dataEntryFormElement.AttributeAsString("DividerText", String.Empty);

            decimal angle = _dataEntryFormElement.AttributeAsDecimal("Rotation.Angle", 0);
            // Both bands include their ends, so 45, 90, 135 and 270 are vertical while 0 and 180
            // are horizontal; the angle is used as given, so -90 falls in neither band.
            Properties.IsVertical = (angle >= 45 && angle <= 135) || (angle >= 225 && angle <= 315);
		}
	}
}
