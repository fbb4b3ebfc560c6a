using System;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyProduct("Seagull Framework")]
[assembly: AssemblyCompany("Seagull Scientific")]
[assembly: AssemblyCopyright("Copyright © Seagull Scientific 2017")]
[assembly: AssemblyTrademark("Seagull Scientific")]

[assembly: ComVisible(false)]
[assembly: CLSCompliant(false)]
[assembly: System.Reflection.AssemblyVersion("11.0.1.1")]
[assembly: System.Reflection.AssemblyFileVersion("11.0.1.1")]
