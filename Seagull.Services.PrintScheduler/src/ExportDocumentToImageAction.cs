using System;
using Seagull.Services.PrintScheduler.Contracts;

namespace Seagull.Services.PrintScheduler
{
    /// <summary>The image an export writes: its type, colour depth and resolution.</summary>
    public class ExportImage
    {
        public enum ExportImageType { BMP = 0, GIF = 1, JPEG = 2, PNG = 3, TIFF = 4 }

        public enum ExportColorDepth { Mono = 1, Colors16 = 4, Colors256 = 8, PNG24bit = 24 }

        /// <summary>Dots per inch, or a width and height in pixels.</summary>
        public class Resolution
        {
            public Resolution(int dpi)
            {
                DPI = dpi;
            }

            public Resolution(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int DPI { get; private set; }

            public int Width { get; private set; }

            public int Height { get; private set; }
        }

        public ExportImage()
        {
            ImageType = ExportImageType.PNG;
            ColorDepth = ExportColorDepth.PNG24bit;
        }

        public ExportImageType ImageType { get; set; }

        public ExportColorDepth ColorDepth { get; set; }

        public Resolution ImageResolution { get; set; }
    }

    /// <summary>The settings of the document used for an export.</summary>
    public class ExportDocument
    {
        public ExportDocument()
        {
            PrintSetup = new ExportPrintSetup();
        }

        public ExportPrintSetup PrintSetup { get; private set; }

        public class ExportPrintSetup
        {
            /// <summary>The printer the document is laid out for; empty keeps the document's.</summary>
            public string Printer { get; set; }
        }
    }

    /// <summary>Exports a document to an image file on the print server.</summary>
    public class ExportDocumentToImageAction : PrintAction
    {
        public ExportDocumentToImageAction(string documentName, string fileName)
        {
            DocumentName = documentName;
            FileName = fileName;
            Image = new ExportImage();
            Document = new ExportDocument();
            OverwriteOption = OverwriteOptions.Overwrite;
        }

        public string DocumentName { get; set; }

        public string FileName { get; set; }

        public string DocumentPassword { get; set; }

        public bool CloseDocumentAfterCompletion { get; set; }

        public ExportImage Image { get; private set; }

        public ExportDocument Document { get; private set; }

        public OverwriteOptions OverwriteOption { get; set; }

        public new ExportDocumentToImageResult Result
        {
            get { return (ExportDocumentToImageResult)base.Result; }
        }

        public ExportDocumentToImageResult RunSynchronous()
        {
            return (ExportDocumentToImageResult)RunAndWait();
        }

        protected override PrintSchedulerResults CreateResult()
        {
            return new ExportDocumentToImageResult();
        }

        protected override PrintSchedulerResponse Submit(IPrintSchedulerService service)
        {
            var task = CreateTask<PrintSchedulerExportFormatToImageTask>();
            task.LabelFormatFileName = DocumentName;
            task.FileName = FileName;
            task.DocumentPassword = DocumentPassword;
            task.CloseFormatAfterCompletion = CloseDocumentAfterCompletion;
            task.ImageType = (ImageType)Image.ImageType;
            task.ColorDepth = (ColorDepth)Image.ColorDepth;
            task.OverwriteOptions = OverwriteOption;
            if (Image.ImageResolution != null)
            {
                task.Resolution = new Contracts.Resolution { DPI = Image.ImageResolution.DPI, Width = Image.ImageResolution.Width, Height = Image.ImageResolution.Height };
            }
            if (!string.IsNullOrEmpty(Document.PrintSetup.Printer))
            {
                task.DocumentProperties = new DocumentProperties { Printer = Document.PrintSetup.Printer };
            }
            return service.ExportFormatToImage(new ExportFormatToImageRequest { ExportFormatToImageTask = task });
        }

        protected override PrintSchedulerResults Fetch(IPrintSchedulerService service, Guid id)
        {
            var response = service.GetExportedFormatImage(id);
            var result = new ExportDocumentToImageResult();
            result.Fill(response, response.ExportFormatToImageTask);
            return result;
        }
    }
}
