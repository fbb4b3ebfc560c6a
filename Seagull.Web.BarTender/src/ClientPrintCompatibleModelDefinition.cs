using System;
using System.Xml.Linq;
using Newtonsoft.Json;
using Seagull.Forms;

namespace Seagull.Web.BarTender
{
    /// <summary>
    /// A printer model that the client print module treats as compatible with a known model (its driver language).
    /// Read from the admin page's JSON and kept in the settings XML.
    /// </summary>
    public class ClientPrintCompatibleModelDefinition : ICloneable
    {
        public string ModelName { get; set; }
        public string CompatibleModelName { get; set; }

        public ClientPrintCompatibleModelDefinition()
        {
        }

        public ClientPrintCompatibleModelDefinition(XElement element)
        {
            ModelName = element.AttributeAsString("ModelName", string.Empty);
            CompatibleModelName = element.AttributeAsString("CompatibleModelName", string.Empty);
        }

        public ClientPrintCompatibleModelDefinition(string json)
        {
            JsonConvert.PopulateObject(json, this);
        }

        public XElement ExportToXml()
        {
            return new XElement("CompatibileModelDefinition", new XAttribute("ModelName", ModelName ?? string.Empty),
                new XAttribute("CompatibleModelName", CompatibleModelName ?? string.Empty));
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
