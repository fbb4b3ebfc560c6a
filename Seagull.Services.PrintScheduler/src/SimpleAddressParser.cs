using System.Text.RegularExpressions;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>
    /// Splits a print server address "server[:port][/instance]" (or "server[:port]\instance"); a part left out is
    /// empty, and the port then 0.
    /// </summary>
    public class SimpleAddressParser
    {
        private static readonly Regex AddressPattern = new Regex(@"^\s*(?<server>[^:/\\]*)(:(?<port>\d+))?([/\\](?<instance>[^/\\]*))?\s*$");

        public SimpleAddressParser(string address)
        {
            Match match = AddressPattern.Match(address ?? string.Empty);
            if (!match.Success)
            {
                ServerName = address;
                return;
            }
            ServerName = match.Groups["server"].Value;
            InstanceName = match.Groups["instance"].Value;
            if (match.Groups["port"].Success)
            {
                int port;
                ServerPort = int.TryParse(match.Groups["port"].Value, out port) ? port : 0;
            }
        }

        public string ServerName { get; private set; }

        public int ServerPort { get; private set; }

        public string InstanceName { get; private set; }
    }
}
