using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO;


namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
  /// <summary>
  /// This class represents a data entry form control.
  /// </summary>
  public class DataEntryFormControl : DataEntryControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DataEntryFormControl"/> class.
    /// </summary>
    /// <param name="documentArchive">An instance of the document archive from which to load needed data entry control related resources.</param>
    /// <param name="dataEntryFormElement">The data entry form element.</param>
    /// <param name="tempFilesPath">The temporary files virtual path.</param>
    public DataEntryFormControl(XArchive documentArchive, XElement dataEntryFormElement, string tempFilesPath)
      : base(documentArchive, dataEntryFormElement, null, null, tempFilesPath)
    {
      // The form is the root control, so it passes no data source and no reading order to the
      // base; its own ID and back color are read here instead.
      ID = _dataEntryFormElement.AttributeAsGuid("ID");
      // When the element has no BackgroundColor attribute, a light gray of 240, 240, 240 is used.
      BackColor = _dataEntryFormElement.AttributeAsColor("BackgroundColor", Color.FromArgb(240, 240, 240));
    }

    /// <summary>
    /// Gets the default read order, determined by the locale.
    /// </summary>
    public DataEntryControl.ReadingOrders DefaultReadingOrder
    {
      get
      {
        // The read order is derived from the parsed RightToLeft property, so it reflects the value
        // set during property parsing.
        return (Properties.RightToLeft) ? ReadingOrders.RightToLeft : ReadingOrders.LeftToRight;
      }
    }

    /// <summary>
    /// Parses generic data entry control properties.
    /// </summary>
    protected override void ParseProperties()
    {
      // Base properties are parsed first so the form-specific values below are layered over them.
      base.ParseProperties();

      Properties.Title = _dataEntryFormElement.AttributeAsString("Title", global::Seagull.Web.BarTender.Properties.Resources.DataEntryForm);
      Properties.FullScreen = _dataEntryFormElement.AttributeAsBool("FullScreen", false);
      Properties.Border = _dataEntryFormElement.AttributeAsBool("Border", false);
      // Position is lowercased so later comparisons can ignore the case written in the layout.
      Properties.Position = _dataEntryFormElement.AttributeAsString("Position", "TopLeft").ToLowerInvariant();
      Properties.ShowResetButton = _dataEntryFormElement.AttributeAsBool("ResetButton", false);
      Properties.ShowClearButton = _dataEntryFormElement.AttributeAsBool("ClearButton", false);
      string backgroundImagePath = _dataEntryFormElement.AttributeAsString("FillImage", string.Empty);
      // An absent or empty FillImage leaves the path empty and skips extraction from the document
      // archive.
      Properties.BackgroundImagePath = (string.IsNullOrEmpty(backgroundImagePath)) ? string.Empty : ExtractImage(backgroundImagePath);

      string tabOrderStyle = _dataEntryFormElement.AttributeAsString("TabOrderStyle", "LeftToRightTopToBottom");
      // Matching is done on the lowercased name, so any casing of a style name is accepted.
      switch (tabOrderStyle.ToLowerInvariant())
      {
        case "lefttorighttoptobottom":
          Properties.TabOrder = TabOrderStyle.LeftToRightTopToBottom;
          break;

        case "toptobottomlefttoright":
          Properties.TabOrder = TabOrderStyle.TopToBottomLeftToRight;
          break;

        case "righttolefttoptobottom":
          Properties.TabOrder = TabOrderStyle.RightToLeftTopToBottom;
          break;

        case "toptobottomrighttoleft":
          Properties.TabOrder = TabOrderStyle.TopToBottomRightToLeft;
          break;

        // The layout spells this value "ManuallySpecified", which maps to the shorter Manual
        // member.
        case "manuallyspecified":
          Properties.TabOrder = TabOrderStyle.Manual;
          break;

        // An unknown style is logged and falls back to left to right, top to bottom, so parsing
        // continues instead of failing.
        default:
          Log.Error("Unrecognized tab order style {0}", tabOrderStyle);
          Properties.TabOrder = TabOrderStyle.LeftToRightTopToBottom;
          break;
      }

    }


    /// <summary>
    /// Describes the order in which editable controls should receive input focus, when using a keyboard.
    /// </summary>
    public enum TabOrderStyle
    {
      /// <summary>
      /// The tab order should put the left to right top to bottom.
      /// </summary>
      LeftToRightTopToBottom = 0,

      /// <summary>
      /// The tab order should put the top to bottom left to right.
      /// </summary>
      TopToBottomLeftToRight = 1,

      /// <summary>
      /// The tab order should put the right to left top to bottom.
      /// </summary>
      RightToLeftTopToBottom = 2,

      /// <summary>
      /// The tab order should put the top to bottom right to left.
      /// </summary>
      TopToBottomRightToLeft = 3,

      /// <summary>
      /// The order in which control gain focus, when using the tab key, 
      /// matches the order controls were created, using the TabOrder property.
      /// </summary>
      Manual = 4
    }
  }
}
