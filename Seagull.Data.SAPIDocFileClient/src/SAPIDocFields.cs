/*
 * Holds the wanted fields, serialized as repeated Field elements; Fields starts empty, not null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Seagull.Data.SAPIDocFileClient
{
    public class SAPIDocFields
    {
        public SAPIDocFields()
        {
            Fields = new List<Field>();
        }

        [XmlElement("Field")]
        public List<Field> Fields { get; set; }
    }
}
