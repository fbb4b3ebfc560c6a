namespace Seagull.BtSystem.Support
{
    /// <summary>
    /// Installed edition as the licensing code reports it. None: no licence found.
    /// </summary>
    public enum BtEdition
    {
        None = 0,
        ExpiredTrial,
        UltraLite,
        Basic,
        Professional,
        AutomationEdition,
        EnterpriseAutomationEdition
    }

    /// <summary>
    /// Edition levels in ascending order, so they compare with &lt; and &gt;=.
    /// </summary>
    public enum BarTenderEdition
    {
        None = 0,
        UltraLite,
        Basic,
        Professional,
        Automation,
        EnterpriseAutomation
    }
}
