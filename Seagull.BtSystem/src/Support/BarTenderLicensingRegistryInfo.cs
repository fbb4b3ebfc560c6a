namespace Seagull.BtSystem.Support
{
    /// <summary>
    /// Licence, edition and trial state of this machine. The product's code names no registry key
    /// or file that holds its licence, so there is nothing to read: every edition check answers
    /// false, no trial is running and Edition is None (unlicensed).
    /// </summary>
    public static class BarTenderLicensingRegistryInfo
    {
        public static void Refresh()
        {
        }

        public static BarTenderEdition Edition
        {
            get { return BarTenderEdition.None; }
        }

        public static bool ValidTrial
        {
            get { return false; }
        }

        public static bool IsValidTrial()
        {
            return ValidTrial;
        }

        public static bool IsExpiredTrial()
        {
            return false;
        }

        /// <summary>The Enterprise edition (the print server's) or a running trial.</summary>
        public static bool IsEPSOrTrial()
        {
            return IsEnterpriseAutomationEdition() || ValidTrial;
        }

        public static bool IsEnterpriseAutomationEdition()
        {
            return Edition == BarTenderEdition.EnterpriseAutomation;
        }

        public static bool IsAutomationEdition()
        {
            return Edition == BarTenderEdition.Automation;
        }

        public static bool IsPro()
        {
            return Edition == BarTenderEdition.Professional;
        }

        public static bool IsBasic()
        {
            return Edition == BarTenderEdition.Basic;
        }

        public static bool IsUltraLite()
        {
            return Edition == BarTenderEdition.UltraLite;
        }
    }
}
