namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Printing technology of a printer as the printer-driver interop reports it (same numbers).
    /// </summary>
    public enum UTPrintTechnology
    {
        Unknown = 0,
        DirectThermal = 1,
        ThermalTransfer = 2,
        Laser = 3,
        InkJet = 4,
        DotMatrix = 5
    }
}
