using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Localization;

namespace Seagull.BtSystem.DevExpressUtil
{
    /// <summary>
    /// The product's grid localizer, made active by the programs; the product holds no translated
    /// grid strings, so it gives the grid's own.
    /// </summary>
    public class SGridLocalizer : GridLocalizer
    {
    }

    /// <summary>The product's editor localizer, as SGridLocalizer.</summary>
    public class SLocalizer : Localizer
    {
    }
}
