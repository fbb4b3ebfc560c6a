namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    /// This class encapsulates both the parser definition for a given field and
    /// (and) and the value to be returned as part of a client dataset (in the case
    /// of the parser definition, the value references the wanted value).
    /// </summary>
    public class ParserField
    {
        /// <summary>
        /// Gets the name of this field.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the description of this field.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the position where this field begins.
        /// </summary>
        public int Position { get; private set; }

        /// <summary>
        /// Gets the length of this field.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// Gets or sets the full name of this field; the full name is &lt;segment name&gt;^&lt;field name&gt;.
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Gets the name of the segment containing this field.
        /// </summary>
        public string SegmentName
        {
            get
            {
                // Null is returned unless FullName contains the separator. The segment name is the
                // text before the first separator.
                if (string.IsNullOrWhiteSpace(FullName) || !FullName.Contains(Field.SegmentSeparator))
                {
                    return null;
                }

                var parts = FullName.Split(Field.SegmentSeparatorChar);
                return parts[0];
            }
        }

        /// <summary>
        /// Gets or sets the current value of this field.
        /// </summary>
        public string CurrentValue { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Field" />; this may be null if no reference has
        /// been given a multiline concatenation rule.
        /// </summary>
        public Field RepeatingSegmentRule { get; set; }

        /// <summary>
        /// Gets or sets whether or not a value for this field has already been found.
        /// </summary>
        public bool FirstSegmentFound { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParserField" /> class using the given name, description, position and length.
        /// </summary>
        /// <param name="name">The field name.</param>
        /// <param name="description">The field description.</param>
        /// <param name="position">The position.</param>
        /// <param name="length">The length.</param>
        public ParserField(string name, string description, int position, int length)
        {
            Name = name;
            Description = description;
            Position = position;
            Length = length;
        }
    }
}
