using System.Collections.Generic;
using Caliburn.Micro;
using Seagull.Administration.Console;
using Seagull.IntegrationUI.Management.Models;
using Seagull.IntegrationUI.Management.ViewModels;
using Seagull.IntegrationUI.Management.ViewModels.Messages;
using Xunit;

namespace IntegrationManagement.Tests
{
    public class IntegrationPerformanceViewTests
    {
        private class Listener : IHandle<ShowIntegrationPerformanceViewMessage>, IHandle<SelectIntegrationMessage>
        {
            public readonly List<object> Messages = new List<object>();

            public void Handle(ShowIntegrationPerformanceViewMessage message)
            {
                Messages.Add(message);
            }

            public void Handle(SelectIntegrationMessage message)
            {
                Messages.Add(message);
            }
        }

        /// <summary>
        /// The files page (IntegrationFileCollectionViewModel) handles the message by making the chart's view model; that
        /// handler reads a WPF Visibility, which Mono cannot load, so the message it receives is taken here as it arrives.
        /// </summary>
        [Fact]
        public void SelectingAnIntegrationOfAFileAsksTheFilesPageForItsChart()
        {
            var bootstrapper = new AppBootstrapper();
            bootstrapper.Configure(new string[0]);
            var listener = new Listener();
            IoC.Get<IEventAggregator>().Subscribe(listener);
            var integration = new Integration { Name = "Orders" };
            var file = new IntegrationFile();
            file.IntegrationCollection.Add(integration);

            // The view model the files page makes for each of its files.
            new IntegrationFileViewModel(file).IntegrationCollectionViewModel.SelectedIntegration = integration;

            var message = Assert.IsType<ShowIntegrationPerformanceViewMessage>(Assert.Single(listener.Messages));
            Assert.Same(integration, message.Integration);
        }
    }
}
