using System.Text;
using System.Xml.Serialization;

namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    /// This class abstracts representing a named field in an IDoc segment.
    /// </summary>
    public class Field
    {
        /// <summary>
        /// This builder is shared by every caller, so CompoundName is not thread-safe.
        /// </summary>
        private static StringBuilder _compoundBuilder = new StringBuilder();

        /// <summary>
        /// The segment separator between segment name and field name.
        /// </summary>
        public const string SegmentSeparator = "^";

        /// <summary>
        /// The segment separator character between segment name and field name.
        /// </summary>
        public const char SegmentSeparatorChar = '^';

        private const string OpenDelimiter = "[";
        private const string CloseDelimiter = "]";

        /// <summary>
        /// Gets or sets the Segment Name.
        /// </summary>
        [XmlAttribute]
        public string SegmentName { get; set; }

        /// <summary>
        /// Gets or sets the Field Name.
        /// </summary>
        [XmlAttribute]
        public string FieldName { get; set; }

        /// <summary>
        /// Gets or sets the .NET type the data is to be converted to once the file is parsed.
        /// </summary>
        [XmlAttribute]
        public string FieldType { get; set; }

        /// <summary>
        /// Gets or sets the segment concatenation style.
        /// </summary>
        [XmlAttribute]
        public SegmentConcatenation Concatenate { get; set; }

        /// <summary>
        /// Gets or sets the multiline rule for this field.
        /// </summary>
        [XmlElement]
        public MultilineRule MultilineRule { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class.
        /// </summary>
        public Field()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field" /> class using the given segment, field name, .NET data type, concatenation rule and multiline rule.
        /// </summary>
        /// <param name="segment">The segment name.</param>
        /// <param name="name">The field name.</param>
        /// <param name="dotNetType">The field's data type.</param>
        /// <param name="concatenate">The segment concatenation rule.</param>
        /// <param name="rule">The multiline concatenation rule.</param>
        public Field(string segment, string name, string dotNetType, SegmentConcatenation concatenate, MultilineRule rule)
        {
            SegmentName = segment;
            FieldName = name;
            FieldType = dotNetType;
            Concatenate = concatenate;
            MultilineRule = rule;
        }

        //
        // Returns a compound name from the segment name and field name contained in the
        // given Field object.  The compound name is delimited with brackets ([]) is the
        // delim flag is set to true.
        //
        public static string CompoundName(Field theField, bool delimit=false)
        {
            if (theField == null)
            {
                return null;
            }

            return CompoundName(theField.SegmentName, theField.FieldName, delimit);
        }

        //
        // Returns a compound name from the segment name and field name. The compound
        // name is delimited with brackets ([]) is the delim flag is set to true.
        //
        public static string CompoundName(string segmentName, string fieldName, bool delimit)
        {
            // The builder is cleared before the early return, so a previous result never leaks
            // into the next call.
            _compoundBuilder.Clear();
            if (string.IsNullOrWhiteSpace(fieldName))
            {
                return null;
            }

            if (delimit)
            {
                _compoundBuilder.Append(OpenDelimiter);
            }

            // If the segment name is blank, only the field name is used. For example, ("E1EDK01",
            // "BELNR", true) gives "[E1EDK01^BELNR]", and ("", "BELNR", false) gives "BELNR".
            if (!string.IsNullOrWhiteSpace(segmentName))
            {
                _compoundBuilder.Append(segmentName);
                _compoundBuilder.Append(SegmentSeparator);
            }

            _compoundBuilder.Append(fieldName);

            if (delimit)
            {
                _compoundBuilder.Append(CloseDelimiter);
            }

            return _compoundBuilder.ToString();
        }
    }
}
