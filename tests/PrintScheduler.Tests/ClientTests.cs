using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Seagull.Services.PrintScheduler;
using Xunit;

namespace PrintScheduler.Tests
{
    public class ClientTests
    {
        [Theory]
        [InlineData("printhost:5170/Second", "printhost", 5170, "Second")]
        [InlineData(@"printhost\Second", "printhost", 0, "Second")]
        [InlineData("printhost", "printhost", 0, "")]
        public void PrintServerAddressGivesServerPortAndInstance(string address, string server, int port, string instance)
        {
            var parser = new SimpleAddressParser(address);

            Assert.Equal(server, parser.ServerName);
            Assert.Equal(port, parser.ServerPort);
            Assert.Equal(instance, parser.InstanceName);
        }

        [Fact]
        public void UnreachableSchedulerFailsTheActionWithTheEndpointError()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var action = new BtXmlAction { ServerName = "localhost", PortNumber = port, XmlString = "<XMLScript Version=\"2.0\" />" };
            BtXmlResult result = action.RunSynchronous();

            Assert.Equal(ActionStatus.Failure, result.Status);
            Assert.IsType<EndpointNotFoundException>(result.Exception);
            Assert.Equal(ActionMessage.MessageSeverity.Error, Assert.Single(result.Messages).Severity);
        }
    }
}
