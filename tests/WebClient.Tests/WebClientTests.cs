using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Seagull.Web.Client;
using Xunit;

namespace WebClient.Tests
{
    public class WebClientTests
    {
        [Fact]
        public void PrinterStatusOfANamedPrinterReportsWhatTheSpoolerAnswers()
        {
            // The status comes from the Windows spooler; where it is absent (as here) the open fails and
            // GetStatus reports that instead of throwing.
            using (PrinterStatus status = new PrinterStatus("Label Printer 1"))
            {
                PrinterStatusInformation info = status.GetStatus();
                Assert.False(info.SuccessfullyRetrieved);
                Assert.StartsWith("An error occurred querying status information for printer Label Printer 1. Error: ", info.ErrorMessage);
                Assert.Equal("Label Printer 1", status.GetPrinterName());
            }
        }

        [Fact]
        public void SendPrintCodeWritesTheBytesToTheNetworkPrinter()
        {
            TcpListener printer = new TcpListener(IPAddress.Loopback, 0);
            printer.Start();
            try
            {
                int port = ((IPEndPoint)printer.LocalEndpoint).Port;
                Task<string> received = Task.Run(() =>
                {
                    using (TcpClient client = printer.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII))
                        return reader.ReadToEnd();
                });
                PrintProperties result = new Printer(false).SendPrintCode("127.0.0.1", port, Encoding.ASCII.GetBytes("^XA^FDLabel^FS^XZ"));
                Assert.True(result.Success, result.ErrorMessage);
                Assert.Equal(string.Empty, result.ErrorMessage);
                Assert.Equal("^XA^FDLabel^FS^XZ", received.Result);
            }
            finally
            {
                printer.Stop();
            }
        }

        [Fact]
        public void SendPrintCodeReportsABadAddressOrAnUnreachablePrinter()
        {
            PrintProperties result = new Printer(false).SendPrintCode("printer.local", 9100, new byte[] { 1 });
            Assert.False(result.Success);
            Assert.Equal("printer.local is not a valid IP address.", result.ErrorMessage);

            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            result = new Printer(false).SendPrintCode("127.0.0.1", port, new byte[] { 1 });
            Assert.False(result.Success);
            Assert.StartsWith("An error occurred printing to IP address 127.0.0.1 on port " + port + ". Error: ", result.ErrorMessage);
        }
    }
}
