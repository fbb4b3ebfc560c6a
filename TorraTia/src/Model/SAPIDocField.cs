using Seagull.Data.SAPIDocFileClient;

namespace TorraTia.Model
{
    /// <summary>
    /// A field of an SAP IDoc segment as the wizard offers it: its names, the .NET type its data gets, how repeated
    /// segments are joined and the rules that pick among them.
    /// </summary>
    public class SAPIDocField
    {
        public SAPIDocField(string segmentName, string name, string description)
        {
            SegmentName = segmentName;
            Name = name;
            Description = description;
        }

        public string Name { get; set; }

        public string Alias { get; set; }

        public string SegmentName { get; set; }

        public string Description { get; set; }

        public string SegmentDescription { get; set; }

        public string DotNetType { get; set; }

        public bool IsRepeatable { get; set; }

        public bool IsSelected { get; set; }

        public SegmentConcatenation Concatenation { get; set; }

        public MultilineRule RepeatingRuleSet { get; set; }

        /// <summary>
        /// The name of the field's column: segment and field name joined by the segment separator.
        /// </summary>
        public string CompoundName
        {
            get { return Field.CompoundName(SegmentName, Name, false); }
        }
    }
}
