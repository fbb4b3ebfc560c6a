using System.IO;
using System.Reflection;

namespace Maestro
{
    /// <summary>
    /// The program's name and the files it works with, all beside the program itself.
    /// </summary>
    public static class Identity
    {
        public static class Product
        {
            public const string Name = "Maestro";
            public const string ShortName = "Maestro";
        }

        public static class Component
        {
            public static string ApplicationPath
            {
                get { return Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : typeof(Identity).Assembly.Location; }
            }

            public static string HelpPath
            {
                get { return Beside("Maestro.chm"); }
            }

            /// <summary>
            /// The assembly whose resources hold the event messages (Messages.Xml and their texts).
            /// </summary>
            public static string MessagePath
            {
                get { return Beside("Maestro.Library.dll"); }
            }

            /// <summary>
            /// The service that runs on each computer; the program looks for its process by this name.
            /// </summary>
            public static string ServiceFile
            {
                get { return Beside("MaestroService.exe"); }
            }

            private static string Beside(string fileName)
            {
                return Path.Combine(Path.GetDirectoryName(typeof(Identity).Assembly.Location), fileName);
            }
        }
    }
}
