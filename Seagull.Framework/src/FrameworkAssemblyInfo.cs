using System.Reflection;
using System.Security.Permissions;
using System.Security;

[assembly: System.Reflection.AssemblyTitleAttribute("Framework")]
[assembly: System.Reflection.AssemblyDescriptionAttribute("Seagull .NET Framework")]

[assembly: SecurityCritical]
