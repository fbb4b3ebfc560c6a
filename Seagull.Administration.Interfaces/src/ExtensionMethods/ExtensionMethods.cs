/*
 * Maps a single BtEdition value to the BarTenderEditions flag that UpdateLicenseStatus tests
 * against a page's Editions mask. A trial takes precedence over the edition.
 */
using Seagull.BtSystem.Support;
using static Seagull.Security.Licensing;


namespace Seagull.Administration.Interfaces.ExtensionMethods
{
  internal static class ExtensionMethods
  {
    #region Methods

    /// <summary>
    /// Trial takes precedence over the edition. Any BtEdition not listed below (no licence, an
    /// expired trial) returns NoBarTender, which no page allows.
    /// </summary>
    public static BarTenderEditions ToAllowedBarTenderEdition( this BtEdition edition, bool isTrial = false )
    {
      // If no branch below assigns a value, this default is returned.
      BarTenderEditions editionFlag = BarTenderEditions.NoBarTender;

      // For example, Standard with isTrial true gives Trial, and Standard with isTrial false gives
      // Standard.
      if ( isTrial )
      {
        editionFlag = BarTenderEditions.Trial;
      }
      else
      {
        // Each listed edition maps one-to-one to the flag of the same name. There is no default
        // case, so any other value keeps NoBarTender.
        switch ( edition )
        {
          case BtEdition.Automation:
            editionFlag = BarTenderEditions.Automation;
            break;
          case BtEdition.Basic:
            editionFlag = BarTenderEditions.Basic;
            break;
          case BtEdition.Enterprise:
            editionFlag = BarTenderEditions.Enterprise;
            break;
          case BtEdition.NamedSeat:
            editionFlag = BarTenderEditions.NamedSeat;
            break;
          case BtEdition.Professional:
            editionFlag = BarTenderEditions.Professional;
            break;
          case BtEdition.Standard:
            editionFlag = BarTenderEditions.Standard;
            break;
        }
      }

      return editionFlag;
    }

    #endregion
  }
}
