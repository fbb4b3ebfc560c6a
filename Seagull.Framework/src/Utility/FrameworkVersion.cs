namespace Seagull.Framework.Utility
{
    /// <summary>
    /// .NET Framework versions known to FrameworkVersionFinder. The Ver_ names are the same values.
    /// </summary>
    public enum FrameworkVersion
    {
        None,
        Version10,
        Version11,
        Version20,
        Version30,
        Version35,
        Version40,
        Version45,
        Ver_1_0 = Version10,
        Ver_1_1 = Version11,
        Ver_2_0 = Version20,
        Ver_3_0 = Version30,
        Ver_3_5 = Version35,
        Ver_4_0 = Version40,
        Ver_4_5 = Version45
    }
}
