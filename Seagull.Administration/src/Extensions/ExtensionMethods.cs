using System;
using System.Runtime.CompilerServices;
using Seagull.BtSystem.Support;
using static Seagull.Security.Licensing;

namespace Seagull.Administration.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Maps the <see cref="BtEdition" /> to the matching <see cref="BarTenderEditions" />
        /// </summary>
        /// <param name="edition">A <see cref="BtEdition" /> value indicating the edition to map</param>
        /// <param name="isTrial">A <see cref="Boolean" /> value indicating if currently running in Trial mode.</param>
        /// <returns>A <see cref="BarTenderEditions" /> representing the BarTender edition</returns>
        public static BarTenderEditions ToAllowedBarTenderEdition(this BtEdition edition, bool isTrial = false)
        {
            var allowedBarTenderEdition = BarTenderEditions.NoBarTender;

            if (isTrial)
            {
                allowedBarTenderEdition = BarTenderEditions.Trial;
            }
            else
            {
                switch (edition)
                {
                    case BtEdition.Automation:
                        allowedBarTenderEdition = BarTenderEditions.Automation;
                        break;
                    case BtEdition.Enterprise:
                        allowedBarTenderEdition = BarTenderEditions.Enterprise;
                        break;
                    case BtEdition.Basic:
                        allowedBarTenderEdition = BarTenderEditions.Basic;
                        break;
                    case BtEdition.HwFree:
                        allowedBarTenderEdition = BarTenderEditions.HardwareFree;
                        break;
                    case BtEdition.Standard:
                        allowedBarTenderEdition = BarTenderEditions.Standard;
                        break;
                    case BtEdition.Professional:
                        allowedBarTenderEdition = BarTenderEditions.Professional;
                        break;
                }
            }
            return allowedBarTenderEdition;
        }
    }
}
