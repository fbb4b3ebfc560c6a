using System.Xml.Linq;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
  /// <summary>
  /// This class represents a data entry group box.
  /// </summary>
  public class DataEntryGroupboxControl : DataEntryControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DataEntryGroupboxControl"/> class.
    /// </summary>
    /// <param name="documentArchive">An instance of the document archive from which to load needed data entry control related resources.</param>
    /// <param name="dataEntryFormElement">The data entry form element.</param>
    /// <param name="dataSourceElement">The data source element.</param>
    /// <param name="defaultReadingOrder">The reading order.</param>
    /// <param name="tempFilesPath">The temporary files virtual path.</param>
    public DataEntryGroupboxControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, ReadingOrders defaultReadingOrder, string tempFilesPath)
      : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
    {
      // A group box shows its Text attribute as its caption, with "Group Box" when the attribute
      // is absent.
      Value = _dataEntryFormElement.AttributeAsString("Text", "Group Box");
    }

    /// <summary>
    /// Parses generic data entry control properties.
    /// </summary>
    protected override void ParseProperties()
    {
      // A group box adds no properties of its own beyond the generic ones.
      base.ParseProperties();
    }
  }
}
