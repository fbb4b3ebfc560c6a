using System;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>Runs an XML script batch on the print scheduler; the result holds the engine's XML response.</summary>
    public class BtXmlAction : PrintAction
    {
        public string XmlString { get; set; }

        public bool CloseDocumentsAfterCompletion { get; set; }

        public new BtXmlResult Result
        {
            get { return (BtXmlResult)base.Result; }
        }

        public BtXmlResult RunSynchronous()
        {
            return (BtXmlResult)RunAndWait();
        }

        protected override PrintSchedulerResults CreateResult()
        {
            return new BtXmlResult();
        }

        protected override PrintSchedulerResponse Submit(IPrintSchedulerService service)
        {
            var task = CreateTask<PrintSchedulerBTXMLTask>();
            task.XMLScript = XmlString;
            task.CloseDocumentsAfterCompletion = CloseDocumentsAfterCompletion;
            return service.SubmitBtBatch(new BtBatchTaskRequest { BtBatchTask = task });
        }

        protected override PrintSchedulerResults Fetch(IPrintSchedulerService service, Guid id)
        {
            var response = service.GetBtBatchTask(id);
            var result = new BtXmlResult();
            result.Fill(response, response.BtBatchTask);
            result.XmlResponse = response.BtBatchTask != null ? response.BtBatchTask.XmlResponse : null;
            return result;
        }
    }
}
