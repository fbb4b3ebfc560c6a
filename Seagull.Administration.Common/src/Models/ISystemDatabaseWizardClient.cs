namespace Seagull.Administration.Common.Models
{
    /// <summary>
    /// Interface for page models needing to launch the database wizard
    /// </summary>
    public interface ISystemDatabaseWizardClient
    {
        /// <summary>
        /// Implementers decide how the wizard is launched, for example through
        /// SystemDatabaseWizardHelper.
        /// </summary>
        void LaunchDatabaseWizard();
    }
}
