using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Seagull.Web.BarTender;
using Seagull.Web.BarTender.Database;
using Seagull.Web.BarTender.Properties;
using Xunit;

namespace Web.Tests
{
    /// <summary>The portal as installed: the settings ask for no authentication.</summary>
    public class PortalTests : IClassFixture<PortalSite>
    {
        private readonly PortalSite _site;

        private const string NotLicensed = "/PrintPortal/FatalError?errorSource=PrintPortal";

        public PortalTests(PortalSite site)
        {
            _site = site;
        }

        [Fact]
        public void LoginWithoutAuthenticationSignsInTheDefaultUserAndLandsOnTheStartPage()
        {
            HttpClient client = _site.NewClient();
            HttpResponseMessage response = client.GetAsync("/Account/Login").Result;
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".MONOAUTH="));
            Assert.Equal(1L, _site.QueryDatabase("select count(*) from PrintPortalUsers where UserName = 'DefaultPrintPortalUser'"));
            Assert.Equal("/Home/Index", response.Headers.Location.ToString());
            // The start page, also at /, refuses on this unlicensed machine.
            Assert.Equal(NotLicensed, client.GetAsync("/").Result.Headers.Location.ToString());
        }

        [Fact]
        public void StoredPasswordDecryptsWithTheKeyItWasStoredWith()
        {
            _site.NewClient().GetAsync("/Account/Login").Wait();
            var user = new User { UserName = UserProvider.UNAUTHENTICATEDUSER, Password = (string)_site.QueryDatabase("select Password from PrintPortalUsers where UserName = 'DefaultPrintPortalUser'") };
            // The default user's password decrypts to the default one, for which no Windows logon is asked.
            Assert.Null(new WindowsIdentityProvider().CreateIdentity(user));
        }

        [Fact]
        public void AdminPageRefusalShowsThePortalsNotLicensedPage()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            HttpResponseMessage response = client.GetAsync("/Admin").Result;
            Assert.Equal(NotLicensed, response.Headers.Location.ToString());
            Assert.Contains(Resources.ErrorBTNotLicensed, client.GetStringAsync(response.Headers.Location).Result);
        }

        [Fact]
        public void LibrarySubfolderIsBrowsed()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            string html = client.PostAsync("/PrintPortal/Browse/DataViewScroll/Documents/Shipping", new StringContent("")).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("href=\"/PrintPortal/Print/Documents/Shipping/Carton.btw\"", html);
        }

        [Fact]
        public void LibraryOfALocalFolderIsSearched()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            string html = client.PostAsync("/PrintPortal/Browse/SearchCallback/Documents",
                new FormUrlEncodedContent(new Dictionary<string, string> { { "SearchText", "*Label*" } })).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("href=\"/PrintPortal/Print/Documents/Shipping%20Label.btw\"", html);
            Assert.Contains("Pallet Label", html);
            Assert.DoesNotContain("Product", html);
        }

        [Fact]
        public void ViewSettingsCookieWithoutAModeStillListsTheFolder()
        {
            var cookies = new CookieContainer();
            var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(_site.BaseUrl) };
            client.GetAsync("/Account/Login").Wait();
            cookies.Add(new Uri(_site.BaseUrl), new Cookie("PrintPortal_View_settings", "zoomSliderPosition=40"));
            string html = client.PostAsync("/PrintPortal/Browse/DataViewScroll/Documents/Shipping", new StringContent("")).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("href=\"/PrintPortal/Print/Documents/Shipping/Carton.btw\"", html);
        }

        [Fact]
        public void ClientPrintersListWithAUserDefinedPrinterIsSavedWithoutAuthentication()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            string json = client.PostAsync("/PrintPortal/Print/UpdatePrintersList/true", new StringContent("{\"printersList\":[" +
                "{\"DisplayName\":\"Desk Zebra\",\"PrinterName\":\"Desk Zebra\",\"Source\":\"client\",\"UserDefined\":true}," +
                "{\"DisplayName\":\"Shared Zebra\",\"PrinterName\":\"Shared Zebra\",\"Source\":\"client\"}]}", System.Text.Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            Assert.Equal("{\"Success\":true}", json);
            Assert.Contains("\"PrinterName\":\"Shared Zebra\"", (string)_site.QueryDatabase("select SettingsXML from PrintPortalSettings"));
        }

        [Fact]
        public void PrintPageIsRefusedWithoutALicence()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            HttpResponseMessage response = client.GetAsync("/PrintPortal/Print/Documents/Product.btw").Result;
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Contains("FatalError", response.Headers.Location.ToString());
        }

        // Server and PDF prints reach the print scheduler on loopback, whose edition check refuses them on this unlicensed machine.
        [Theory]
        [InlineData("{\"Source\":\"server\",\"PrinterName\":\"LabelPrinter\",\"ServerPrinterName\":\"LabelPrinter\"}", "Print job error message")]
        [InlineData("{\"Source\":\"pdf\",\"PrinterName\":\"pdf\"}", "Pdfprint failure message")]
        public void PrintToAServerPrinterOrPdfIsRefusedByTheSchedulersEditionCheck(string printer, string message)
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            client.PostAsync("/Admin", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "AdminSettings.AuthenticationType", "NoAuthentication" }, { "AdminSettings.AllowPDFPrinting", "true" },
                { "CompatiblePrinterModelsJSON", "[]" }, { "RepositoriesJSON", "[{\"Name\":\"Documents\",\"Location\":\"documents\"}]" }
            })).Wait();
            string html = _site.Post(client, "PrintCallback", printer);
            Assert.Contains("<div class=\"failure\"", html);
            Assert.Contains(message, html);
            Assert.Contains("requires the Automation or Enterprise Automation edition", _site.Log);
            Assert.False(Directory.Exists(_site.Spool));
        }

        [Fact]
        public void PreviewImageIsTheDocumentIconWhenTheSchedulerRefusesTheExport()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            string html = _site.Post(client, "PreviewImageCallback", "{\"Source\":\"server\",\"PrinterName\":\"LabelPrinter\",\"ServerPrinterName\":\"LabelPrinter\"}");
            string src = Regex.Match(html, "<img id=\"preview\" src=\"([^\"?]+)").Groups[1].Value;
            Assert.Equal(File.ReadAllBytes(Path.Combine(_site.Root, "Content", "Images", "btw.png")), client.GetByteArrayAsync(src).Result);
            Assert.Contains("Exception occurred exporting preview image: Exception occurred: This operation requires", _site.Log);
        }

        [Fact]
        public void UploadedImageIsCroppedToTheFaceFound()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            var face = new MemoryStream();
            using (var image = new Bitmap(240, 300))
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(Color.FromArgb(40, 40, 40));
                graphics.FillEllipse(new SolidBrush(Color.FromArgb(200, 200, 200)), 40, 40, 160, 210);
                graphics.FillRectangle(Brushes.DimGray, 65, 105, 45, 10);
                graphics.FillRectangle(Brushes.DimGray, 130, 105, 45, 10);
                graphics.FillEllipse(Brushes.Black, 72, 122, 32, 18);
                graphics.FillEllipse(Brushes.Black, 136, 122, 32, 18);
                graphics.FillEllipse(Brushes.DarkGray, 108, 160, 24, 30);
                graphics.FillEllipse(Brushes.DimGray, 90, 205, 60, 16);
                image.Save(face, ImageFormat.Png);
            }
            string id = System.Guid.NewGuid().ToString();
            var form = new MultipartFormDataContent();
            form.Add(new StringContent("{\"ID\":\"" + id + "\",\"EnableFaceDetection\":true,\"TempFilesPath\":\"" + _site.Root + "/Content/Cache/DataEntry\"}"), "ImageCapture_" + id + "_modelState");
            form.Add(new ByteArrayContent(face.ToArray()), "ImageCapture_" + id, "face.png");
            string json = client.PostAsync("/PrintPortal/Print/DataEntryImageCaptureUploadCallback/" + id, form).Result.Content.ReadAsStringAsync().Result;

            Assert.Contains("CroppedImagePath\\\":\\\"~/Content/Cache/DataEntry/imagecapture-cropped-" + id + ".png", json);
            using (var cropped = new Bitmap(Path.Combine(_site.Root, "Content", "Cache", "DataEntry", "imagecapture-cropped-" + id + ".png")))
                Assert.InRange(cropped.Width, 150, 220);
        }

        [Fact]
        public void QueryVersionNamesThePortal()
        {
            string json = _site.NewClient().GetStringAsync("/API/QueryVersion").Result;
            Assert.Contains("\"PrintPortalName\":\"BarTender Print Portal\"", json);
        }

        [Fact]
        public void PrinterStatusOfAPrinterTheSpoolerDoesNotKnowIsAFailure()
        {
            string json = _site.NewClient().GetStringAsync("/API/GetPrinterStatus/NoSuchPrinter").Result;
            Assert.Contains("\"success\":false", json);
        }

        [Fact]
        public void HelpIsUnpackedFromItsArchiveAtStart()
        {
            string page = _site.NewClient().GetStringAsync("/Content/Help/en/PrintPortal.htm").Result;
            using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(_site.Root, "Content", "help.zip")))
            using (var reader = new StreamReader(archive.GetEntry("en/PrintPortal.htm").Open()))
                Assert.Equal(reader.ReadToEnd(), page);
        }
    }

    /// <summary>The administrator turns authentication on; the login page then asks for credentials.</summary>
    public class AuthenticationTests : IClassFixture<PortalSite>
    {
        private readonly PortalSite _site;

        public AuthenticationTests(PortalSite site)
        {
            _site = site;
        }

        [Fact]
        public void SavedSettingsAreReadBackAndTheLoginPageRefusesBadCredentials()
        {
            HttpClient admin = _site.NewClient();
            admin.GetAsync("/Account/Login").Wait();
            HttpResponseMessage saved = admin.PostAsync("/Admin", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "AdminSettings.AuthenticationType", "AuthenticationOverHTTP" },
                { "CompatiblePrinterModelsJSON", "[]" },
                { "RepositoriesJSON", "[{\"Name\":\"Documents\",\"RelativePath\":\"documents\"}]" }
            })).Result;
            Assert.Equal(HttpStatusCode.Found, saved.StatusCode);
            Assert.Equal("/", saved.Headers.Location.ToString());
            Assert.Contains("AuthenticationOverHTTP", (string)_site.QueryDatabase("select SettingsXML from PrintPortalSettings"));

            HttpClient user = _site.NewClient();
            HttpResponseMessage page = user.GetAsync("/Account/Login").Result;
            Assert.Equal(HttpStatusCode.OK, page.StatusCode);
            string token = Regex.Match(page.Content.ReadAsStringAsync().Result, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            string refused = user.PostAsync("/Account/Login", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "__RequestVerificationToken", token }, { "UserName", "nobody" }, { "Password", "wrong" }
            })).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("Bad user name or password", refused);
        }
    }
}

namespace Web.Tests
{
    /// <summary>The portal's print, preview and PDF jobs on a print scheduler entered just past its edition check.</summary>
    public class PastTheCheckTests : IClassFixture<PastTheCheckSite>
    {
        private const string LabelPrinter = "{\"Source\":\"server\",\"PrinterName\":\"LabelPrinter\",\"ServerPrinterName\":\"LabelPrinter\"}";
        private readonly PortalSite _site;

        public PastTheCheckTests(PastTheCheckSite site)
        {
            _site = site;
        }

        [Fact]
        public void PrintToAServerPrinterWritesTheJobForIt()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            Assert.Contains("<div class=\"success\"", _site.Post(client, "PrintCallback", LabelPrinter));
            string job = Directory.GetFiles(Path.Combine(_site.Spool, "LabelPrinter")).Select(File.ReadAllText).Single(j => j.Contains("Product.btw"));
            Assert.Contains("Printer=LabelPrinter", job);
        }

        [Fact]
        public void PrintFormAsksForTheDocumentsDataEntryAndPrintsTheEnteredValuesToTheChosenPrinter()
        {
            string csv = Path.Combine(_site.Root, "customers.csv"), source = Guid.NewGuid().ToString();
            File.WriteAllText(csv, "Name,City\r\nAda,Oslo\r\nBo,Rome\r\n");
            using (ZipArchive document = ZipFile.Open(Path.Combine(_site.Root, "documents", "Order.btw"), ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(document.CreateEntry("DataEntryForms.xml").Open()))
                    writer.Write("<BarTenderDocument><DataEntryForms><DataEntryForm Name='Form 1' ID='" + Guid.NewGuid() + "'><Controls>" +
                        "<TextControl Name='Text 1' InputControlName='Order'><Text>Order number</Text></TextControl><EditControl Name='Order' DataSourceGUID='" + source +
                        "' Lines='1' Position.Y='20' /><RecordPickerControl Name='Customer' SelectionMode='Single' Position.Y='40'><DatabaseSetup><DatabaseConnections>" +
                        "<DatabaseConnection Name='@Db' Type='TextFile'>pathname=" + csv + ";codepage=65001;delimitation=Comma;first record is header=true</DatabaseConnection>" +
                        "</DatabaseConnections><RecordSets><RecordSet Name='Rs' Connection='@Db' Primary='true'><SelectCommand Custom='false'>SELECT * FROM [customers]</SelectCommand>" +
                        "</RecordSet></RecordSets></DatabaseSetup></RecordPickerControl></Controls></DataEntryForm></DataEntryForms></BarTenderDocument>");
                using (var writer = new StreamWriter(document.CreateEntry("DataSources.xml").Open()))
                    writer.Write("<BarTenderDocument><DataSources><EmbeddedDataSource ID='" + source + "' /></DataSources></BarTenderDocument>");
            }
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            string form = client.PostAsync("/PrintPortal/Print/PrintCallback/Documents/Order.btw", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "SelectedPrinterInfo", LabelPrinter }, { "QueryStringDataEntryDataJSON", "{}" }, { "DoPrint", "true" }
            })).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("<td>Bo</td>", form);

            Dictionary<string, string> fields = Regex.Matches(form, "<input type=\"hidden\" name=\"([^\"]+)\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // The record picker's refresh queries its rows again from its model state.
            string rows = client.PostAsync(WebUtility.HtmlDecode(Regex.Match(form, "data-refresh=\"([^\"]+)\"").Groups[1].Value), new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "PRINTPORTAL_RECORD_PICKER_MODELSTATE", fields["PRINTPORTAL_RECORD_PICKER_MODELSTATE"] }, { "PRINTPORTAL_RECORD_PICKER_QUERYPROMPT_VALUES", "{}" }
            })).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("<td>Bo</td>", rows);

            // The form as the page's script sends it: the printer chosen, each control's value under its name.
            fields["SelectedPrinterInfo"] = WebUtility.HtmlDecode(Regex.Match(form, "<option value=\"([^\"]+)\"[^>]*>LabelPrinter</option>").Groups[1].Value);
            var values = new JObject();
            foreach (JToken control in JObject.Parse(WebUtility.HtmlDecode(Regex.Match(form, "data-input-controls=\"([^\"]+)\"").Groups[1].Value)).PropertyValues())
            {
                string id = (string)control["QueryStringClientID"];
                Assert.Contains((string)control["Name"] == "Order" ? "<label for=\"" + id + "\">Order number</label>" : "<table id=\"" + id + "\" data-selection=\"\">", form);
                values[(string)control["Name"]] = new JObject { { "ControlValue", (string)control["Name"] == "Order" ? "A-1042" : "2" }, { "ControlType", control["Type"] },
                    { "UpdateDefaultValue", "false" }, { "StoreAutocompleteUserValue", "false" } };
            }
            fields["DataEntryData"] = values.ToString();
            fields["DoPrint"] = "true";
            string action = WebUtility.HtmlDecode(Regex.Match(form, "<form id=\"printForm\" method=\"post\" action=\"([^\"]+)\"").Groups[1].Value);
            Assert.Contains("<div class=\"success\"", client.PostAsync(action, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result);

            string job = Directory.GetFiles(Path.Combine(_site.Spool, "LabelPrinter")).Select(File.ReadAllText).Single(j => j.Contains("Order.btw"));
            Assert.Contains("Prompt.Order=A-1042", job);
            Assert.Contains("Prompt.Customer=2", job);
        }

        [Fact]
        public void PreviewImageIsTheDocumentsExport()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            string src = Regex.Match(_site.Post(client, "PreviewImageCallback", LabelPrinter), "<img id=\"preview\" src=\"([^\"?]+)").Groups[1].Value;
            using (var image = new Bitmap(new MemoryStream(client.GetByteArrayAsync(src).Result)))
                Assert.Equal(new Size(250, 500), image.Size);
        }

        [Fact]
        public void PdfPrintLinksTheMergedDocument()
        {
            HttpClient client = _site.NewClient();
            client.GetAsync("/Account/Login").Wait();
            client.PostAsync("/Admin", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "AdminSettings.AuthenticationType", "NoAuthentication" }, { "AdminSettings.AllowPDFPrinting", "true" },
                { "CompatiblePrinterModelsJSON", "[]" }, { "RepositoriesJSON", "[{\"Name\":\"Documents\",\"Location\":\"documents\"}]" }
            })).Wait();
            string html = _site.Post(client, "PrintCallback", "{\"Source\":\"pdf\",\"PrinterName\":\"pdf\"}");
            string href = Regex.Match(html, "<a id=\"pdf\" href=\"([^\"]+)\"").Groups[1].Value;
            Assert.EndsWith("/Product.pdf", href);
            using (PdfDocument pdf = PdfReader.Open(new MemoryStream(client.GetByteArrayAsync(href).Result), PdfDocumentOpenMode.Import))
                Assert.Equal(1, pdf.PageCount);
        }
    }
}
