/*
 * Builds a dropdown text input control for a data entry form and reads its display settings from
 * the form's XML element. The constructor passes everything to the base class, and the overrides
 * report that the control takes input and give the client IDs of its parts. ParseProperties runs
 * the base parsing first and then fills this control's Properties and BackColor. Attributes that
 * are absent fall back to fixed defaults.
 */
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using System.Xml.Linq;

using Seagull.Forms;
using Seagull.Forms.Controls;
using Seagull.Forms.Controls.DataEntry;
using Seagull.IO;

using Seagull.Security.Permissions;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    /// <summary>
    /// Data entry control for a text input shown in a dropdown.
    /// </summary>
    public class DataEntryDropdownTextInputControl : DataEntryControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataEntryDropdownTextInputControl" /> class.
        /// </summary>
        /// <param name="documentArchive">The document archive.</param>
        /// <param name="dataEntryFormElement">The data entry form element.</param>
        /// <param name="dataSourceElement">The data source element.</param>
        /// <param name="defaultReadingOrder">The default reading order.</param>
        /// <param name="tempFilesPath">The temporary files path.</param>
        public DataEntryDropdownTextInputControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        { }

        /// <summary>
        /// Determines whether this instance is input control.
        /// </summary>
        /// <returns></returns>
        public override bool IsInputControl()
        {
            // Always true, so this control is treated as one that accepts user input.
            return true;
        }

        /// <summary>
        /// GetInputControlClientID
        /// </summary>
        /// <returns></returns>
        public override string GetInputControlClientID()
        {
            // The input part's client ID is the control ID plus "_I", so an ID of "ctl5" gives
            // "ctl5_I".
            return this.ID.ToString() + "_I";
        }

        /// <summary>
        /// GetValueControlClientID
        /// </summary>
        /// <returns></returns>
        public override string GetValueControlClientID()
        {
            // The value is held under a different client ID from the input part, using the
            // "_textArea" suffix, so "ctl5" gives "ctl5_textArea".
            return this.ID.ToString() + "_textArea";
        }

        /// <summary>
        /// Parses the properties.
        /// </summary>
        protected override void ParseProperties()
        {
            // Runs the base parsing before reading this control's own attributes.
            base.ParseProperties();

            // Turns the single ScrollBars setting into separate horizontal and vertical flags. A
            // missing attribute defaults to Both, which enables both flags.
            switch (_dataEntryFormElement.AttributeAsScrollBars("ScrollBars", ScrollBars.Both))
            {
                case ScrollBars.Both:
                    this.Properties.ScrollX = true;
                    this.Properties.ScrollY = true;
                    break;
                case ScrollBars.Horizontal:
                    this.Properties.ScrollX = true;
                    this.Properties.ScrollY = false;
                    break;
                case ScrollBars.None:
                    this.Properties.ScrollX = false;
                    this.Properties.ScrollY = false;
                    break;
                case ScrollBars.Vertical:
                    this.Properties.ScrollX = false;
                    this.Properties.ScrollY = true;
                    break;
            }
            this.Properties.WordWrap = _dataEntryFormElement.AttributeAsBool("WordWrap", true);
            this.Properties.ReadOnly = _dataEntryFormElement.AttributeAsBool("ReadOnly", false);
            this.Properties.ResizableDropdown = _dataEntryFormElement.AttributeAsBool("ResizableDropDown", true);
           
            this.Properties.Password = _dataEntryFormElement.AttributeAsBool("Password", false);
            // Only the first character of the attribute is used, so "#$" gives '#'. The default is
            // '*'.
            this.Properties.PasswordCharacter = _dataEntryFormElement.AttributeAsString("PasswordCharacter", "*")[0];
            // Without attributes, the dropdown is 150 high and 200 wide.
            this.Properties.DropdownHeight = _dataEntryFormElement.AttributeAsMeasurement("DropDownHeight", 150);
            this.Properties.DropdownWidth = _dataEntryFormElement.AttributeAsMeasurement("DropDownWidth", 200);
            // Width has a floor of 200, so 120 becomes 200. Height has no such floor.
            if (this.Properties.DropdownWidth < 200)
            {
                this.Properties.DropdownWidth = 200;
            }
            
            // The default background depends on ReadOnly, so ReadOnly must be parsed first. A
            // read-only control defaults to light gray (245,245,245) and an editable one to white.
            // An explicit BackgroundColor overrides both.
            BackColor = _dataEntryFormElement.AttributeAsColor("BackgroundColor", this.Properties.ReadOnly ? Color.FromArgb(245, 245, 245) : Color.White);
        }



    }
}
