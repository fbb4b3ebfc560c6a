/*
 * Turns a static image element of a data entry form into a control. After the base class parses
 * the shared properties, it extracts the image named by the Image attribute and stores the result
 * as the background image path. A control that is one unit wide or tall is then grown to two.
 */
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryStaticImageControl : DataEntryControl
    {
        //Constructor
        public DataEntryStaticImageControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {

        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            string imageName = _dataEntryFormElement.AttributeAsString("Image", string.Empty);

            // An empty or missing Image attribute leaves the path empty and skips ExtractImage.
            this.Properties.BackgroundImagePath = string.IsNullOrEmpty(imageName) ? string.Empty : this.ExtractImage(imageName);

            // 1 wide control doesn't work, so make it 2 wide.
            if (this.Width == 1)
            {
                // Right moves by one along with Width. For example, Width 1 at Right 10 becomes
                // Width 2 at Right 11.
                this.Width = 2;
                this.Right = this.Right + 1;
            }
            else if (this.Height == 1)
            {
                // Because this is an else-if, a control that is both 1 wide and 1 tall only gets
                // its width changed.
                this.Height = 2;
                this.Bottom = this.Bottom + 1;
            }
        }
    }
}
