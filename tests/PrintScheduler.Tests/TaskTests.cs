using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Seagull.Services.PrintScheduler.Contracts;
using Seagull.Services.PrintScheduler.Server;
using Xunit;

namespace PrintScheduler.Tests
{
    /// <summary>The licensed tasks from behind the edition check, run by 020 on the engine stand-in.</summary>
    public class TaskTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "PrintSchedulerTests" + Guid.NewGuid().ToString("N"));
        private readonly string _document;
        private readonly PrintSchedulerService _service = new PrintSchedulerService();

        public TaskTests()
        {
            Directory.CreateDirectory(_dir);
            Environment.SetEnvironmentVariable("BARTENDER_SPOOL", Path.Combine(_dir, "spool"));
            _document = Path.Combine(_dir, "Shipping.btw");
            File.WriteAllText(_document, "label");
        }

        public void Dispose()
        {
            _service.Stop(1000, true);
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void PrintTaskWritesTheJobWithItsSetup()
        {
            var properties = new DocumentProperties { Printer = "Dock", CopiesPerSerialNumber = 3 };
            properties.NamedDataSourceFields.Add("Name", "Bob");
            Guid id = _service.QueuePrint(new PrintSchedulerPrintTask { Document = _document, JobName = "Labels", DocumentProperties = properties }).ID;

            Assert.Equal(PrintSchedulerTaskStatus.Complete, WaitFor(id));
            _service.GetPrintTask(id); // a second poll must not repeat the engine's messages
            var task = _service.GetPrintTask(id).PrintTask;
            Assert.Equal(MessageSeverity.Information, Assert.Single(task.Response).Severity);
            string job = File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, "spool", "Dock")).Single());
            Assert.Contains("JobName=Labels", job);
            Assert.Contains("IdenticalCopiesOfLabel=3", job);
            Assert.Contains("SubString.Name=Bob", job);
        }

        [Fact]
        public void PrintOfAMissingDocumentIsNotQueued()
        {
            var response = _service.QueuePrint(new PrintSchedulerPrintTask { Document = Path.Combine(_dir, "Missing.btw") });

            Assert.Equal(Guid.Empty, response.ID);
            Assert.Equal("Document doesn't exist on server.", response.ExceptionMessage);
        }

        [Fact]
        public void BatchTaskAnswersTheEnginesXmlResponse()
        {
            string script = "<XMLScript Version=\"2.0\"><Command><Print><Format>" + _document + "</Format></Print></Command></XMLScript>";
            Guid id = _service.QueueBtBatch(new PrintSchedulerBTXMLTask { XMLScript = script, Name = "Batch" }).ID;

            Assert.Equal(PrintSchedulerTaskStatus.Complete, WaitFor(id));
            var response = _service.GetBtBatchTask(id);
            Assert.Null(response.ExceptionMessage);
            Assert.Contains("JobCompleted=\"true\"", response.BtBatchTask.XmlResponse);
        }

        [Fact]
        public void ImageExportWritesTheImageAtItsResolution()
        {
            string image = Path.Combine(_dir, "Shipping.png");
            Guid id = Export(image, OverwriteOptions.Overwrite).ID;

            Assert.Equal(PrintSchedulerTaskStatus.Complete, WaitFor(id));
            Assert.Equal(PrintSchedulerTaskStatus.Complete, _service.GetExportedFormatImage(id).ExportFormatToImageTask.PrintStatus);
            using (var bitmap = new Bitmap(image))
            {
                Assert.Equal(new Size(200, 100), bitmap.Size);
            }
        }

        [Fact]
        public void ExportThatMayNotOverwriteFailsWithTheEnginesError()
        {
            string image = Path.Combine(_dir, "Shipping.png");
            File.WriteAllText(image, "kept");
            Guid id = Export(image, OverwriteOptions.DoNotOverwrite).ID;

            Assert.Equal(PrintSchedulerTaskStatus.Failed, WaitFor(id));
            _service.GetExportedFormatImage(id);
            var response = _service.GetExportedFormatImage(id);
            Assert.Contains("is not overwritten", response.ExceptionMessage);
            Assert.Equal(MessageSeverity.Error, response.ExportFormatToImageTask.Response.Single().Severity);
            Assert.Equal("kept", File.ReadAllText(image));
        }

        private ExportFormatToImageResponse Export(string image, OverwriteOptions overwrite)
        {
            var task = new PrintSchedulerExportFormatToImageTask
            {
                LabelFormatFileName = _document,
                FileName = image,
                Resolution = new Resolution { Width = 200, Height = 100 },
                OverwriteOptions = overwrite
            };
            return _service.QueueExportFormatToImage(new ExportFormatToImageRequest { ExportFormatToImageTask = task });
        }

        private PrintSchedulerTaskStatus WaitFor(Guid id)
        {
            var clock = Stopwatch.StartNew();
            PrintSchedulerTaskStatus status;
            while ((status = _service.GetTaskStatus(id)) == PrintSchedulerTaskStatus.Pending && clock.Elapsed < TimeSpan.FromSeconds(20))
            {
                Thread.Sleep(50);
            }
            return status;
        }
    }
}
