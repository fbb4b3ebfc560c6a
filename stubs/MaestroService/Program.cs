// Stand-in host of the Maestro service (see PrintManager.cs): serves the print manager on the TCP
// port of GlobalSettings.ServicePort until Enter is pressed or the process is ended.
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using Maestro.Library.Networking;

namespace MaestroService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            PrintManager printManager = Start(DataFolder);
            Console.WriteLine("Maestro service stand-in listening on port {0}.", GlobalSettings.ServicePort);
            if (args.Length > 0 && args[0] == "/wait")
                Thread.Sleep(Timeout.Infinite);
            Console.ReadLine();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// The folder of the inventory file, the recorded scripts and the updates log (appSettings
        /// MaestroServiceData, else under the user's application data).
        /// </summary>
        public static string DataFolder
        {
            get
            {
                return ConfigurationManager.AppSettings["MaestroServiceData"]
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MaestroService");
            }
        }

        public static PrintManager Start(string dataFolder)
        {
            IDictionary properties = new Hashtable();
            properties["port"] = GlobalSettings.ServicePort;
            properties["name"] = "MaestroService";
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider { TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Full };
            ChannelServices.RegisterChannel(new TcpChannel(properties, new BinaryClientFormatterSinkProvider(), formatter), false);
            PrintManager printManager = new PrintManager(dataFolder);
            RemotingServices.Marshal(printManager, PrintManagerProxy.ObjectUri, typeof(IPrintManager));
            return printManager;
        }
    }
}
