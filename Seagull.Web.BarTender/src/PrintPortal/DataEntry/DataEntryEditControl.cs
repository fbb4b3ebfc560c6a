/*
 * A text entry control for the data entry form that reads its line count, read-only, password,
 * word wrap, scroll bar and background settings from the form element's attributes. It also turns
 * the form's control items into a dictionary of values. Each property is set after the base class
 * has parsed its own properties.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
  public class DataEntryEditControl : ControlItemsDataEntryControl
  {
    public DataEntryEditControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders defaultReadingOrder, string tempFilesPath)
      : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
    {
    }

    public override bool IsInputControl()
    {
      return true;
    }

    public override string GetInputControlClientID()
    {
      return Properties.Lines > 1 ? ID.ToString() : $"{ID}_I";
    }

    protected override void ParseProperties()
    {
      // The base parse runs first, so any values it sets for these properties are overwritten
      // here.
      base.ParseProperties();

      Properties.Lines = _dataEntryFormElement.AttributeAsInt("Lines", 3);
      Properties.ReadOnly = _dataEntryFormElement.AttributeAsBool("ReadOnly", false);
      Properties.Password = _dataEntryFormElement.AttributeAsBool("Password", false);
      // Only the first character of the attribute is kept, so "#!" gives '#'.
      Properties.PasswordCharacter = _dataEntryFormElement.AttributeAsString("PasswordCharacter", "*")[0];
      Properties.WordWrap = _dataEntryFormElement.AttributeAsBool("WordWrap", true);
      // The enum is split into two independent flags; any other value leaves ScrollX and ScrollY
      // as they were.
      switch (_dataEntryFormElement.AttributeAsScrollBars("ScrollBars", ScrollBars.Both))
      {
      case ScrollBars.Both:
        Properties.ScrollX = true;
        Properties.ScrollY = true;
        break;
      case ScrollBars.Horizontal:
        Properties.ScrollX = true;
        Properties.ScrollY = false;
        break;
      case ScrollBars.None:
        Properties.ScrollX = false;
        Properties.ScrollY = false;
        break;
      case ScrollBars.Vertical:
        Properties.ScrollX = false;
        Properties.ScrollY = true;
        break;
      }

      // The default colour depends on ReadOnly, so ReadOnly must be parsed before this line.
      BackColor = _dataEntryFormElement.AttributeAsColor(
        "BackgroundColor",
        Properties.ReadOnly ? System.Drawing.Color.FromArgb(240, 240, 240) : System.Drawing.Color.White);
    }

    protected override System.Collections.Generic.Dictionary<string, string> ParseItemValues(XElement controlItemsElement)
    {
      var returnValue = new System.Collections.Generic.Dictionary<string, string>();
      foreach (var controlItemElement in controlItemsElement.Elements("ControlItem"))
      {
        var value = controlItemElement.Value;
        // Blank or whitespace-only items are skipped entirely.
        if (!String.IsNullOrWhiteSpace(value))
        {
          // Only the text before the first tab is kept as both key and value, so "A\tB" gives "A"
          // mapped to "A". Duplicate keys collapse into one entry.
          if (value.Contains('\t'))
          {
            var splitValue = value.Substring(0, value.IndexOf('\t'));
            returnValue[splitValue] = splitValue;
          }
          else
          {
            returnValue[value] = value;
          }
        }
      }
      return returnValue;
    }
  }
}
