/*
 * Flags for local, domain or both searches; SearchAll equals 3.
 */
using System;

namespace Seagull.Administration.Module.Security.Models
{
    [Flags]
    public enum UserSearchScope
    {
        SearchLocal = 1,
        SearchDomain = 2,
        SearchAll = SearchLocal | SearchDomain,
    }
}
