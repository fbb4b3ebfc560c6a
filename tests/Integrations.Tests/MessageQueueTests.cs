using System;
using System.Diagnostics;
using System.Messaging;
using Seagull.Integrations;
using Xunit;

namespace Integrations.Tests
{
    public class MessageQueueTests
    {
        // Under Mono, System.Messaging hands on to its RabbitMQ provider: the queue lives in the rabbitmq-server on this
        // machine, which the test starts and stops (the broker running keeps Mono's provider connection open, and 059's
        // /purgemessagequeues would then not exit). The action runs behind the edition check, as in EditionGatedTests; the queue
        // trigger checks the edition on each receive, so the test receives the message as the trigger does.
        [Fact]
        public void SendMessageQueueActionSendsTheBodyToTheQueue()
        {
            Run("service", "rabbitmq-server start");
            try { SendAndReceive(); } finally { Run("service", "rabbitmq-server stop"); }
        }

        static void Run(string program, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false }))
                process.WaitForExit();
            if (arguments.EndsWith("start")) Run("rabbitmqctl", "await_startup");
        }

        static void SendAndReceive()
        {
            Environment.SetEnvironmentVariable("MONO_MESSAGING_PROVIDER", "Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,Mono.Messaging.RabbitMQ");
            string queue = @".\private$\ie-" + Guid.NewGuid().ToString("N");
            var group = (ActionGroup)IntegrationFile.FromXML($@"<IntegrationFile><ActionGroup><Actions><ActionGroup Name=""Test""><Actions>
                <SendMessageQueueAction Name=""Send"" Queue=""{queue}""><Body><Value>crate 7</Value></Body></SendMessageQueueAction></Actions></ActionGroup></Actions></ActionGroup></IntegrationFile>").Actions[0];

            group.RunSynchronously(false);

            Assert.True(group.Status == IntegrationActionStatus.RanToCompletion, group.TplTask.Exception?.Flatten().InnerException?.ToString());
            using (var mq = new MessageQueue(queue, false))
            {
                Message message = mq.Receive(TimeSpan.FromSeconds(5));
                message.Formatter = new XmlMessageFormatter(new[] { "System.String" });
                Assert.Equal("crate 7", message.Body);
            }
            MessageQueue.Delete(queue);
        }
    }
}
