/*
 * Carries the startup license check result as a message: whether any modules were found, whether
 * none, some or all of them are unlicensed, and a trial flag set by the publisher.
 */
namespace Seagull.Administration.Messages
{
    public class UnlicensedFeatureMessage
    {
        public UnlicensedFeatureMessage(bool installedFeaturesFound, UnlicensedFeaturesFound unlicensedFeaturesFound, bool isExpiredTrial)
        {
            InstalledFeaturesFound = installedFeaturesFound;
            UnlicensedFeaturesFound = unlicensedFeaturesFound;
            IsExpiredTrial = isExpiredTrial;
        }

        public bool InstalledFeaturesFound { get; private set; }

        public UnlicensedFeaturesFound UnlicensedFeaturesFound { get; private set; }

        public bool IsExpiredTrial { get; private set; }
    }
}
