using System;
using Seagull.BtSystem.Support;

namespace Seagull.Security
{
    /// <summary>
    /// Edition and trial state are computed once by the static constructor and then only change
    /// when Refresh is called again.
    /// </summary>
    public static class Licensing
    {

        // Stores the edition of the BarTender instance.  This field is populated the first time BarTender
        // checks for a feature.
        private static BtEdition _edition;

        // True if BarTender is running in trial mode.
        private static Boolean _isTrial;

        public static Boolean IsProfessional
        {
            get { return _edition == BtEdition.Professional; }
        }

        public static Boolean IsTrial
        {
            get { return _isTrial; }
        }

        public static Boolean ExpiredTrial
        {
            get { return _edition == BtEdition.ExpiredTrial; }
        }

        public static BtEdition Edition
        {
            get { return _edition; }
        }

        static Licensing()
        {
            Refresh();
        }

        /// <summary>
        /// Re-reads the licensing registry info. An expired trial leaves both _edition and _isTrial
        /// exactly as they were before this call.
        /// </summary>
        public static void Refresh()
        {
            BarTenderLicensingRegistryInfo.Refresh();

            if (!BarTenderLicensingRegistryInfo.IsExpiredTrial())
            {
                // The checks are ordered from highest to lowest edition, so the first match wins.
                // If no check matches, _edition keeps its previous value.
                if (BarTenderLicensingRegistryInfo.IsEnterpriseAutomationEdition())
                    _edition = BtEdition.EnterpriseAutomationEdition;
                else if (BarTenderLicensingRegistryInfo.IsAutomationEdition())
                    _edition = BtEdition.AutomationEdition;
                else if (BarTenderLicensingRegistryInfo.IsPro())
                    _edition = BtEdition.Professional;
                else if (BarTenderLicensingRegistryInfo.IsBasic())
                    _edition = BtEdition.Basic;
                else if (BarTenderLicensingRegistryInfo.IsUltraLite())
                    _edition = BtEdition.UltraLite;

                // This runs only when the trial is not expired. A later valid-trial flag can
                // therefore be set alongside any edition.
                _isTrial = BarTenderLicensingRegistryInfo.ValidTrial;
            }
        }


        /// <summary>
        /// Checks if the requested feature is licensed in the BarTender instance.
        /// </summary>
        /// <param name="requestedFeature">Feature to check.</param>
        /// <returns>True if licensed, False otherwise.</returns>
        public static Boolean IsFeatureLicensed(SecurityFeature requestedFeature)
        {
            // Uses the cached edition and trial flag, so a registry change is not seen until
            // Refresh runs.
            return IsFeatureLicensed(requestedFeature, _edition, _isTrial);
        }

        /// <summary>
        /// Checks if the requested feature is licensed for the specified BarTender Edition
        /// </summary>
        /// <param name="requestedFeature">Feature to check</param>
        /// <param name="edition">Teh edition level to check</param>
        /// <param name="isTrial">Flag is this is a trial or not</param>
        /// <returns>True if licensed, False otherwise.</returns>
        private static Boolean IsFeatureLicensed(SecurityFeature requestedFeature, BtEdition edition, Boolean isTrial)
        {
            // An expired trial has no trial privileges
            if (edition == BtEdition.ExpiredTrial)
                isTrial = false;

            // A feature that is not named in the switch falls through to false and is never
            // licensed.
            Boolean isLicensed = false;
            switch (requestedFeature)
            {
                case SecurityFeature.ConfigAndEnforcement:
                    // Features for config management and enforcement are licensed in AA, EAA, and anytime isTrial == true.
                    if (edition == BtEdition.AutomationEdition || edition == BtEdition.EnterpriseAutomationEdition || isTrial == true)
                        isLicensed = true;

                    break;

                case SecurityFeature.Logging:
                case SecurityFeature.DigitalSignatures:
                    // Features that are licensed not in trial always are EAA.
                    // worth noting though, that having DSig licensed doesn't mean the recipient can check it.
                    // The recipient can always check, because verification is a function that doesn't
                    // depend on licensing in this way.
                    if ((edition == BtEdition.EnterpriseAutomationEdition) || isTrial == true)
                        isLicensed = true;

                    break;

                case SecurityFeature.Encryption:
                    // Encryption is licensed in AA and EAA, and never if in trial.
                    if ((edition == BtEdition.AutomationEdition || edition == BtEdition.EnterpriseAutomationEdition) && isTrial == false)
                        isLicensed = true;

                    break;

                case SecurityFeature.FundamentalPrintFunctions:
                    // Printing is licensed in every edition and anytime isTrial == true; never with no licence or an expired trial.
                    if (edition == BtEdition.UltraLite || edition == BtEdition.Basic || edition == BtEdition.Professional ||
                        edition == BtEdition.AutomationEdition || edition == BtEdition.EnterpriseAutomationEdition || isTrial == true)
                        isLicensed = true;

                    break;
            }
            return isLicensed;
        }

        /// <summary>
        /// Returns  a bit mask combining all BarTender Editions that are allowed to use the Requested Feature
        /// </summary>
        /// <param name="requestedFeature">Feature to check</param>
        /// <returns>A bit mask of the BarTenderEditions that support the requested feature</returns>
        public static BarTenderEditions SupportedEditionsForFeature(SecurityFeature requestedFeature)
        {
            // Builds the mask by asking the same rules for every edition, first without trial and
            // then with it. For example, ConfigAndEnforcement gives AutomationEdition |
            // EnterpriseAutomationEdition | Trial = 0x62.
            BarTenderEditions supportedEditions = BarTenderEditions.None;

            // Always check the bit value expired
            if (IsFeatureLicensed(requestedFeature, BtEdition.ExpiredTrial, false))
                supportedEditions |= BarTenderEditions.ExpiredTrial;

            if (IsFeatureLicensed(requestedFeature, BtEdition.UltraLite, false))
                supportedEditions |= BarTenderEditions.UltraLite;

            if (IsFeatureLicensed(requestedFeature, BtEdition.Basic, false))
                supportedEditions |= BarTenderEditions.Basic;

            if (IsFeatureLicensed(requestedFeature, BtEdition.Professional, false))
                supportedEditions |= BarTenderEditions.Pro;

            if (IsFeatureLicensed(requestedFeature, BtEdition.AutomationEdition, false))
                supportedEditions |= BarTenderEditions.AutomationEdition;

            if (IsFeatureLicensed(requestedFeature, BtEdition.EnterpriseAutomationEdition, false))
                supportedEditions |= BarTenderEditions.EnterpriseAutomationEdition;

            // Every trial check sets the same Trial bit. The bit is present if the feature is
            // licensed in trial under any edition.
            if (IsFeatureLicensed(requestedFeature, BtEdition.UltraLite, true))
                supportedEditions |= BarTenderEditions.Trial;

            if (IsFeatureLicensed(requestedFeature, BtEdition.Basic, true))
                supportedEditions |= BarTenderEditions.Trial;

            if (IsFeatureLicensed(requestedFeature, BtEdition.Professional, true))
                supportedEditions |= BarTenderEditions.Trial;

            if (IsFeatureLicensed(requestedFeature, BtEdition.AutomationEdition, true))
                supportedEditions |= BarTenderEditions.Trial;

            if (IsFeatureLicensed(requestedFeature, BtEdition.EnterpriseAutomationEdition, true))
                supportedEditions |= BarTenderEditions.Trial;
            
            return supportedEditions;
        }

        /// <summary>
        /// Represents all the BarTender Editions which are part of Security
        /// </summary>
        [Flags]
        public enum BarTenderEditions
        {
            /// <summary>
            /// These are single-bit flags so they can be combined. Any is 0x7F. The values do not
            /// match BtEdition, so the mapping is done explicitly in SupportedEditionsForFeature.
            /// </summary>
            None                   = 0x00,
            ExpiredTrial           = 0x01,
            Trial                  = 0x02,
            UltraLite              = 0x04,
            Basic                  = 0x08,
            Pro                    = 0x10,
            AutomationEdition      = 0x20,
            EnterpriseAutomationEdition = 0x40,
            Any = ExpiredTrial | Trial | UltraLite | Basic | Pro | AutomationEdition | EnterpriseAutomationEdition,
            // Names the Administration Console uses (004, 061): aliases, then editions of their own.
            Professional = Pro,
            Automation = AutomationEdition,
            Enterprise = EnterpriseAutomationEdition,
            Standard = 0x80,
            NamedSeat = 0x100,
            HardwareFree = 0x200,
            NoBarTender = 0x400
        }

        public enum SecurityFeature : int
        {
            ConfigAndEnforcement = 0,
            Logging = 1,
            DigitalSignatures = 2,
            Encryption = 3,
            // Names the Administration Console modules use (011, 046): aliases, then a feature of its own.
            Security = ConfigAndEnforcement,
            Signing = DigitalSignatures,
            FundamentalPrintFunctions = 4,
        }
    }
}
