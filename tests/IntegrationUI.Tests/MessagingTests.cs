using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Caliburn.Micro;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using Seagull.IntegrationUI.Messaging;
using Seagull.IntegrationUI.Messaging.Models;
using Seagull.IntegrationUI.Messaging.ViewModels;
using Seagull.IntegrationUI.Messaging.ViewModels.Filtering;
using Seagull.IntegrationUI.Messaging.ViewModels.Messages;
using Xunit;

namespace IntegrationUI.Tests
{
    public class PlaybackListener : IHandle<PlaybackIntegrationMessage>
    {
        public PlaybackIntegrationMessage Received;

        public void Handle(PlaybackIntegrationMessage message)
        {
            Received = message;
        }
    }

    /// <summary>032's jobs on the messages of an integration that ran on the service.</summary>
    [Collection("Service")]
    public class MessagingTests
    {
        private readonly ServiceFixture _service;

        public MessagingTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>The messages the grid shows for a filter string, as the grid (its DevExpress stand-in) evaluates it.</summary>
        private string[] Shown(FilterExpressionGroup filter)
        {
            var criteria = CriteriaOperator.Parse(filter.ToString());
            return _service.Watcher.Messages.DataSet.ToList().Where(m => new ExpressionEvaluator(TypeDescriptor.GetProperties(m), criteria, false).Fit(m))
                .Select(m => m.Message).ToArray();
        }

        private static FilterExpression Term(string left, string right, FilterCondition condition = FilterCondition.Equal)
        {
            return new FilterExpression { Left = left, Right = right, Condition = condition };
        }

        /// <summary>
        /// MessagesViewModel holds a WPF Visibility, so Mono cannot load it; its filter is built here from 032's filter
        /// expressions the way it builds it: the integration's scope, the shown severities, then the search text.
        /// </summary>
        [Fact]
        public void MessagesAreReceivedFilteredAndSearched()
        {
            var hello = _service.WaitFor(m => m.Message == "Hello from " + _service.FileName);
            Assert.Equal(IntegrationMessageSeverityLevel.Information, hello.SeverityLevel);
            Assert.Equal("Service", hello.ServiceInstanceName);
            Assert.Equal(_service.File.GUID, hello.IntegrationFileGUID);
            Assert.Equal(IntegrationMessageType.Action, hello.MessageType);

            var scope = new FilterExpressionGroup { Conjuction = FilterConjuction.And };
            scope.Add(Term("[IntegrationFileGUID]", "{" + _service.File.GUID + "}"));
            scope.Add(Term("[ServiceInstanceName]", "'Service'"));
            var severities = new FilterExpressionGroup { Conjuction = FilterConjuction.Or };
            severities.Add(Term("[SeverityLevelString]", "'Error'"));
            var filter = new FilterExpressionGroup { Conjuction = FilterConjuction.And };
            filter.Add(scope);
            filter.Add(severities);
            Assert.DoesNotContain(hello.Message, Shown(filter));

            severities.Add(Term("[SeverityLevelString]", "'Information'"));
            Assert.Contains(hello.Message, Shown(filter));
            Assert.DoesNotContain(_service.Watcher.Messages.DataSet.ToList(), m => m.IntegrationFileGUID != _service.File.GUID && Shown(filter).Contains(m.Message));

            filter.Add(Term("[Message]", "'hello FROM'", FilterCondition.Contains));
            Assert.Equal(new[] { hello.Message }, Shown(filter).Distinct());
            filter.Add(Term("[Message]", "'no such text'", FilterCondition.Contains));
            Assert.Empty(Shown(filter));
        }

        [Fact]
        public void MessagesAreExportedToXml()
        {
            var hello = _service.WaitFor(m => m.Message == "Hello from " + _service.FileName);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            _service.Watcher.Messages.ExportToFile(path, ExportFormat.Xml);

            var root = XDocument.Load(path).Root;
            File.Delete(path);
            Assert.Equal("IntegrationMessages", root.Name.LocalName);
            var message = root.Elements().Single(e => (string)e.Element("Message") == hello.Message);
            Assert.Equal(_service.File.GUID.ToString(), (string)message.Element("IntegrationFileGUID"));
            Assert.Equal("Information", (string)message.Element("SeverityLevel"));
        }

        [Fact]
        public void BufferedListShowsItsLeftoverChangesWhenBufferingEnds()
        {
            var list = new UINotifyBindingCollection<int> { EnableBufferedUpdate = true };
            var reset = new ManualResetEventSlim();
            list.ListChanged += (s, e) => { if (e.ListChangedType == ListChangedType.Reset) reset.Set(); };
            for (int i = 0; i < 30; i++)
                list.Add(i);
            list.EnableBufferedUpdate = false;

            Assert.True(reset.Wait(5000));
        }

        [Fact]
        public void DetailsShowTheEventsVariablesAndPlayItBack()
        {
            var integrationEvent = (IntegrationMessage)_service.WaitFor(m => m.IsIntegrationEvent && m.IntegrationGUID == _service.IntegrationGUID);
            var details = new MessageDetailsViewModel(integrationEvent);
            Assert.True(details.IsIntegrationOrActionEvent);
            Assert.Contains(details.VariablesList, v => v.Key == "IntegrationName" && v.Value == "Schedule");

            var listener = new PlaybackListener();
            IoC.Get<IEventAggregator>().Subscribe(listener);
            details.PlaybackIntegration();
            Assert.NotNull(listener.Received);

            // What the dashboard (001) sends to the service for the playback message.
            var state = IntegrationActionState.FromXML(listener.Received.StateXML);
            Assert.Equal(_service.File.GUID, state.IntegrationFileGUID);
            Assert.True(_service.Management().PlaybackIntegration(state.IntegrationFileGUID, state.IntegrationGUID, listener.Received.StateXML));
            _service.WaitFor(m => m.Message == "Hello from " + _service.FileName, 2);
        }
    }
}
