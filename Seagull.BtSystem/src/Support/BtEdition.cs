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
        EnterpriseAutomationEdition,
        // Names the Administration Console uses (004, 061): aliases, then editions of their own.
        Automation = AutomationEdition,
        Enterprise = EnterpriseAutomationEdition,
        Trial,
        Standard,
        NamedSeat,
        HwFree,
        // Names the integration engine's actions require (023): aliases.
        Service = AutomationEdition,
        EntSrv = EnterpriseAutomationEdition,
        EnterpriseXXLrg2_10 = EnterpriseAutomationEdition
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
