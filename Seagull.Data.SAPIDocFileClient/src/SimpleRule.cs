/*
 * One comparison test on a segment field: the reader takes the named field's value, parses it and
 * Criteria according to CriteriaType, then applies Comparison; a parse failure makes the rule
 * false.
 */
using System.Xml.Serialization;

namespace Seagull.Data.SAPIDocFileClient
{
    public class SimpleRule : RepeatingSegmentRule
    {
        [XmlAttribute]
        public string SegmentName { get; set; }

        [XmlAttribute]
        public string FieldName { get; set; }

        [XmlAttribute]
        public Operator Comparison { get; set; }

        [XmlAttribute]
        public DataType CriteriaType { get; set; }

        [XmlAttribute]
        public string Criteria { get; set; }

        /// <summary>
        /// A memberwise copy is enough because every member is a string or an enum.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }

        public enum Operator
        {
            Equal,
            NotEqual,
            LessThan,
            GreaterThan,
            LessThanOrEqual,
            GreaterThanOrEqual
        }

        public enum DataType
        {
            String,
            Integer,
            Float
        }
    }
}
