/*
 * Plain enum of three principal scopes: Domain (0), Local (1) and User (2).
 */
namespace Seagull.Administration.Module.Security.ViewModels
{
    public enum SecurityPrincipalScope
    {
        Domain,
        Local,
        User,
    }
}
