/*
 * Models a rich text input control of a data entry form and converts its value between RTF and
 * HTML with the DevExpress HTML editor extension. Property parsing reads toolbar permissions from
 * attributes of the form element, each with its own default, and turns off picture insertion in
 * demo mode. ConvertValueToHtml imports Value as RTF and writes the result back into Value through
 * the UpdateConvertedValue callback. The static ConvertHtmlToRTF goes the other way for any HTML
 * string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using DevExpress.Web.ASPxHtmlEditor;
using DevExpress.Web.Mvc;
using Seagull.Forms;
using Seagull.IO;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public class DataEntryWordProcessorInputControl : DataEntryControl
    {
        //Constructor
        public DataEntryWordProcessorInputControl(XArchive documentArchive, XElement dataEntryFormElement, XElement dataSourceElement, DataEntryControl.ReadingOrders defaultReadingOrder, string tempFilesPath)
            : base(documentArchive, dataEntryFormElement, dataSourceElement, defaultReadingOrder, tempFilesPath)
        {
            
        }

        /// <summary>
        /// Takes no form element or archive, so nothing is parsed from a form here.
        /// </summary>
        public DataEntryWordProcessorInputControl()
        {
        }

        protected override void ParseProperties()
        {
            base.ParseProperties();

            this.Properties.AllowFontName = _dataEntryFormElement.AttributeAsBool("AllowFontName", true);
            this.Properties.AllowFontSize = _dataEntryFormElement.AttributeAsBool("AllowFontSize", true);
            this.Properties.AllowFontSizeButtons = _dataEntryFormElement.AttributeAsBool("AllowFontSizeButtons", false);
            this.Properties.AllowFontStyle = _dataEntryFormElement.AttributeAsBool("AllowFontStyle", true);
            this.Properties.AllowSuperscriptandSubscript = _dataEntryFormElement.AttributeAsBool("AllowSuperscriptandSubscript", true);
            this.Properties.AllowFontColor = _dataEntryFormElement.AttributeAsBool("AllowFontColor", false);
            this.Properties.AllowLists = _dataEntryFormElement.AttributeAsBool("AllowLists", false);
            this.Properties.AllowParagraphIndent = _dataEntryFormElement.AttributeAsBool("AllowParagraphIndent", false);
            this.Properties.AllowParagraphAlignment = _dataEntryFormElement.AttributeAsBool("AllowParagraphAlignment", false);
            this.Properties.AllowParagraphSpacing = _dataEntryFormElement.AttributeAsBool("AllowParagraphSpacing", false);
            this.Properties.AllowFindandReplace = _dataEntryFormElement.AttributeAsBool("AllFindandReplace", false);
            this.Properties.AllowChangeCase = _dataEntryFormElement.AttributeAsBool("AllowChangeCase", false);

            // Demo mode overrides the attribute, so pictures cannot be inserted whatever the form
            // says.
            if (ServerSettings.DemoMode)
                this.Properties.AllowInsertPicture = false;
            else
                this.Properties.AllowInsertPicture = _dataEntryFormElement.AttributeAsBool("AllowInsertPicture", false);
        }

        public override bool IsInputControl()
        {
            return true;
        }

        public override string GetInputControlClientID()
        {
            // For ID 7 this gives "WordProcessor_7_DesignIFrame".
            return "WordProcessor_" + this.ID.ToString() + "_DesignIFrame";
        }

        public void ConvertValueToHtml()
        {
            // Value is treated as RTF text and encoded as UTF-8 so the importer can read it from a
            // stream. The converted result arrives through UpdateConvertedValue, not as a return
            // value.
            var valueBytes = Encoding.UTF8.GetBytes(Value);
            using (var stream = new MemoryStream(valueBytes))
            {
                HtmlEditorExtension.Import(HtmlEditorImportFormat.Rtf, stream, true, TempFilesPath, UpdateConvertedValue);
            }
        }

        public static string ConvertHtmlToRTF(string html)
        {
            // A new GUID gives each export its own settings name.
            var settings = new HtmlEditorSettings {Name = Guid.NewGuid().ToString(), Html = html};

            using (var stream = new MemoryStream())
            {
                HtmlEditorExtension.Export(settings, stream, HtmlEditorExportFormat.Rtf);
                // The exported bytes are decoded as UTF-8, matching the encoding used on import.
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Import callback: the styles are ignored and only the converted text replaces Value.
        /// </summary>
        private void UpdateConvertedValue(string convertedValue, IEnumerable<string> styles)
        {
            this.Value = convertedValue;
        }
    }
}
