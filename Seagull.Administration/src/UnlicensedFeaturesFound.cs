namespace Seagull.Administration
{
    /// <summary>
    /// How many of the loaded modules are unlicensed.
    /// </summary>
    public enum UnlicensedFeaturesFound
    {
        None,
        Some,
        All
    }
}
