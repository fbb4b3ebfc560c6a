/*
 * Builds the choice list and display settings for a data entry control from the form's
 * ControlItems XML element. ParseProperties runs the base parsing first, then sets the visible
 * line count, the autocomplete flag and whether previous values are the source. It fills
 * ControlValues from ControlItem children, or leaves it empty when autocomplete uses previous
 * values. UpdateControlItemsFromUserAutoCompleteValues later adds a user's stored values to that
 * same dictionary, so ControlValues must already exist when it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Seagull.BarTender.Print;
using Seagull.Web.BarTender.Database;
using Seagull.Forms;
using Seagull.IO;
using Seagull.BarTender.Print.Database;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class ControlItemsDataEntryControl : DataEntryControl
    {
        public ControlItemsDataEntryControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {
        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            XElement controlItemsElement = _dataEntryFormElement.Element("ControlItems");
            // Without the element the defaults apply; UsePreviousValues is not assigned on this
            // path.
            if (controlItemsElement == null)
            {
                // default
                Properties.NumberOfVisibleLines = 3;
                Properties.ControlValues = new Dictionary<string, string>();
                Properties.Autocomplete = false;
                return;
            }

            Properties.NumberOfVisibleLines = controlItemsElement.AttributeAsInt("NumberOfVisibleLines", 3);
            Properties.Autocomplete = controlItemsElement.AttributeAsBool("Autocomplete", false);
            Properties.UsePreviousValues = (controlItemsElement.AttributeAsString("Source", string.Empty) == "PreviousValues");

            // In this case the list starts empty and is meant to be filled from the user's stored
            // values rather than from the XML items.
            if ((Properties.Autocomplete) && (Properties.UsePreviousValues))
            {
                Properties.ControlValues = new Dictionary<string, string>();
            }
            else
            {
                Properties.ControlValues = ParseItemValues(controlItemsElement);
            }
        }

        protected virtual Dictionary<string, string> ParseItemValues(XElement controlItemsElement)
        {
            var items = new Dictionary<string, string>();
            foreach (XElement itemElement in controlItemsElement.Elements("ControlItem"))
            {
                string value = itemElement.Value;
                if (string.IsNullOrWhiteSpace(value))
                    continue;

                // A value such as "A\tB" becomes key "A" with value "B"; text after a second tab
                // is ignored. A later item with the same key replaces an earlier one.
                if (value.Contains("\t"))
                {
                    string[] splitValue = value.Split('\t');
                    items[splitValue[0]] = splitValue[1];
                }
                else
                {
                    items[value] = value;
                }
            }

            return items;
        }

        public void UpdateControlItemsFromUserAutoCompleteValues(Guid formID, UserSetting userSettings)
        {
            var userAutoCompleteValues = userSettings.GetDataEntryAutoCompleteValues(formID, this.Name);
            foreach (string value in userAutoCompleteValues)
            {
                // The indexer is used instead of Add, so a value that is already present is
                // overwritten rather than throwing.
                Properties.ControlValues[value] = value;
            }
        }
    }
}
