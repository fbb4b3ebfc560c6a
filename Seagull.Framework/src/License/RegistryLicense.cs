namespace Seagull.Framework.License
{
    public static class LicenseConstants
    {
        public enum ActivationState
        {
            NotActivated,
            Activated,
        }
    }

    /// <summary>
    /// The product's licence as this machine holds it: validity, activation, trial and edition. The product's code
    /// names no registry key or file that holds its licence, so there is nothing to read: the licence is not valid,
    /// not activated, no trial runs, and no edition is licensed.
    /// </summary>
    public class RegistryLicense
    {
        public bool IsValid
        {
            get { return false; }
        }

        public LicenseConstants.ActivationState ActivationState
        {
            get { return LicenseConstants.ActivationState.NotActivated; }
        }

        public bool IsTrial
        {
            get { return false; }
        }

        public bool IsTrialExpired
        {
            get { return false; }
        }

        public bool IsEditionAutomationOrBetter
        {
            get { return false; }
        }
    }
}
