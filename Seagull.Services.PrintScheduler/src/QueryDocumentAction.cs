using System;
using System.Collections.Generic;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>
    /// Reads properties of a document by their paths (e.g. PageSetup.PaperWidth); a path added with a value is set on
    /// the document first.
    /// </summary>
    public class QueryDocumentAction : PrintAction
    {
        public QueryDocumentAction()
        {
            RequestParameters = new RequestParameterCollection();
        }

        public string DocumentName { get; set; }

        public string DocumentPassword { get; set; }

        public bool CloseDocumentAfterPrint { get; set; }

        public RequestParameterCollection RequestParameters { get; private set; }

        public new QueryDocumentResult Result
        {
            get { return (QueryDocumentResult)base.Result; }
        }

        public QueryDocumentResult RunSynchronous()
        {
            return (QueryDocumentResult)RunAndWait();
        }

        protected override PrintSchedulerResults CreateResult()
        {
            return new QueryDocumentResult();
        }

        protected override PrintSchedulerResponse Submit(IPrintSchedulerService service)
        {
            var task = CreateTask<PrintSchedulerGetDocumentTask>();
            task.Format = DocumentName;
            task.DocumentPassword = DocumentPassword;
            task.CloseDocumentAfterPrint = CloseDocumentAfterPrint;
            task.Paramaters = new Dictionary<string, object>(RequestParameters);
            return service.RequestFormatInformation(new GetLabelInfoRequest { Task = task });
        }

        protected override PrintSchedulerResults Fetch(IPrintSchedulerService service, Guid id)
        {
            var response = service.GetFormatInformation(id);
            var result = new QueryDocumentResult();
            result.Fill(response, response.Task);
            if (response.Task != null && response.Task.Paramaters != null)
            {
                result.Parameters = response.Task.Paramaters;
            }
            return result;
        }

        /// <summary>The requested property paths, each with the value to set or null to only read it.</summary>
        public class RequestParameterCollection : Dictionary<string, object>
        {
            public void Add(string name)
            {
                Add(name, null);
            }
        }
    }
}
