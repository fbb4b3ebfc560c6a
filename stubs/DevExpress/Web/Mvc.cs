// Stand-in for DevExpress ASP.NET MVC extensions (DevExpress.Web.Mvc, DevExpress.Web.ASPxHtmlEditor): the model
// binder, the upload control's and the HTML editor's server calls (upload, RTF import and export).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using DevExpress.Web.ASPxHtmlEditor;

namespace DevExpress.Web.Mvc
{
    /// <summary>The MVC default binder; the editors post plain form fields.</summary>
    public class DevExpressEditorsBinder : DefaultModelBinder
    {
    }

    public static class UploadControlExtension
    {
        /// <summary>
        /// The files posted under the upload control's name; each is checked against the settings and handed to the
        /// handler. The upload's answer (valid, error text, callback data) is written to the response as JSON.
        /// </summary>
        public static UploadedFile[] GetUploadedFiles(string name, UploadControlValidationSettings settings, EventHandler<FileUploadCompleteEventArgs> fileUploadCompleted)
        {
            var context = new HttpContextWrapper(HttpContext.Current);
            var files = new List<UploadedFile>();
            foreach (string key in context.Request.Files.AllKeys.Where(k => k == name))
            {
                HttpPostedFileBase posted = context.Request.Files[key];
                var file = new UploadedFile(posted);
                var e = new FileUploadCompleteEventArgs(file, settings.Validate(posted));
                if (fileUploadCompleted != null)
                    fileUploadCompleted(null, e);
                files.Add(file);
                context.Response.ContentType = "application/json";
                context.Response.Write(System.Web.Helpers.Json.Encode(new { e.IsValid, e.ErrorText, e.CallbackData }));
            }
            return files.ToArray();
        }
    }

    public class HtmlEditorSettings
    {
        public string Name { get; set; }
        public string Html { get; set; }
    }

    public static class HtmlEditorExtension
    {
        /// <summary>Saves the image posted for the editor into the folder (an app-relative path) and writes its URL to the response.</summary>
        public static string SaveUploadedFile(string name, UploadControlValidationSettings settings, string uploadDirectory)
        {
            HttpContext context = HttpContext.Current;
            HttpPostedFile posted = context.Request.Files[name];
            if (posted == null || settings.Validate(new HttpPostedFileWrapper(posted)) != null)
                return null;
            string fileName = Guid.NewGuid().ToString("N") + Path.GetExtension(posted.FileName);
            string folder = context.Server.MapPath(uploadDirectory);
            Directory.CreateDirectory(folder);
            posted.SaveAs(Path.Combine(folder, fileName));
            string url = VirtualPathUtility.ToAbsolute(VirtualPathUtility.AppendTrailingSlash(uploadDirectory) + fileName);
            context.Response.Write(url);
            return url;
        }

        /// <summary>Converts the document to HTML and hands the HTML (and its style sheets, none here) to the callback.</summary>
        public static void Import(HtmlEditorImportFormat format, Stream stream, bool saveImagesToServer, string imagesFolder, Action<string, IEnumerable<string>> onImported)
        {
            string html;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                html = RtfPipe.Rtf.ToHtml(reader.ReadToEnd());
            }
            onImported(html, new string[0]);
        }

        /// <summary>Writes the editor's HTML as an RTF document: paragraphs, line breaks, bold, italic and underline.</summary>
        public static void Export(HtmlEditorSettings settings, Stream stream, HtmlEditorExportFormat format)
        {
            string html = settings.Html ?? string.Empty;
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0 ");
            foreach (Match m in Regex.Matches(html, @"<(/?)(\w+)[^>]*>|([^<]+)"))
            {
                if (m.Groups[3].Success)
                {
                    foreach (char c in HttpUtility.HtmlDecode(m.Groups[3].Value))
                        rtf.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? "\\u" + (short)c + "?" : c.ToString());
                    continue;
                }
                bool close = m.Groups[1].Value == "/";
                switch (m.Groups[2].Value.ToLowerInvariant())
                {
                    case "b": case "strong": rtf.Append(close ? @"\b0 " : @"\b "); break;
                    case "i": case "em": rtf.Append(close ? @"\i0 " : @"\i "); break;
                    case "u": rtf.Append(close ? @"\ulnone " : @"\ul "); break;
                    case "br": rtf.Append(@"\line "); break;
                    case "p": case "div": if (close) rtf.Append(@"\par "); break;
                }
            }
            rtf.Append("}");
            byte[] bytes = Encoding.UTF8.GetBytes(rtf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace DevExpress.Web.ASPxHtmlEditor
{
    public enum HtmlEditorImportFormat { Rtf }

    public enum HtmlEditorExportFormat { Rtf }
}
