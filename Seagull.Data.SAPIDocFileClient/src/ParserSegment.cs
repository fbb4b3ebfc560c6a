using System.Collections.Generic;

namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    ///     This class represents a segment in the parser file.
    /// </summary>
    public class ParserSegment
    {
        private ParserSegment _child;

        /// <summary>
        ///     Gets or sets the name of this segment.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the description of this segment.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        ///     Gets or sets this segment's parent segment.
        /// </summary>
        public ParserSegment Parent { get; set; }

        /// <summary>
        ///     Gets or sets this segment's sibling segment.
        /// </summary>
        public ParserSegment Sibling { get; set; }

        /// <summary>
        ///     Gets or sets this segment's child segment.
        /// </summary>
        public ParserSegment Child
        {
            get { return _child; }
            set { _child = value; }
        }

        /// <summary>
        ///     True if this segment is repeatable; false, otherwise.
        /// </summary>
        public bool Repeatable { get; set; }

        /// <summary>
        ///     Gets the list of fields in this parser segment.
        /// </summary>
        public List<ParserField> Fields { get; private set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ParserSegment" /> class.
        /// </summary>
        public ParserSegment()
        {
            Fields = new List<ParserField>();
        }

        /// <summary>
        ///     Used to compare segments.  Because segment names can duplicate, this compare will treat segment
        ///     names ending with numbers as identical, where segment names with different numbers at the end,
        ///     will always be considered different segments.  A NULL segment should not be considered the same
        ///     as any other segment.
        /// </summary>
        /// <param name="seg1">The first string segment that will be compared.</param>
        /// <param name="seg2">The second string segment that will be compared.</param>
        /// <returns>True if the segments are equal; false, otherwise.</returns>
        public static bool SegmentsEqual(string seg1, string seg2)
        {
            if (seg1 == null || seg2 == null)
            {
                return false; // NULL segments should not be considered equal.
            }

            // Comparing lengths first lets a trailing three-character number be ignored. For
            // example, "E1EDP01" and "E1EDP02" share the stem "E1EDP", and "E1EDP01" also matches
            // a bare "E1EDP".
            var len1 = seg1.Length;
            var len2 = seg2.Length;

            if (len1 == len2)
            {
                if (seg1 == seg2)
                {
                    return true;
                }
                // Equal-length names match only when both carry a digit three characters from the
                // end and their stems agree. For example, "E1EDK01" and "E1EDK14" both reduce to
                // "E1EDK". A name of three characters or fewer never matches this way.
                if ((len1 > 3) &&
                    char.IsDigit(seg1[len1 - 3]) &&
                    char.IsDigit(seg2[len2 - 3]) &&
                    (seg1.Substring(0, len1 - 3) == seg2.Substring(0, len2 - 3)))
                {
                    return true;
                }
            }
            else if (len1 == (len2 + 3))
            {
                // Here seg1 is exactly three characters longer than seg2, so seg1 matches when it
                // is seg2 with a three-character suffix. The suffix is not checked for digits in
                // this branch.
                if (seg1.Substring(0, len1 - 3) == seg2)
                {
                    return true;
                }
            }
            else if (len2 == (len1 + 3))
            {
                if (seg1 == seg2.Substring(0, len2 - 3))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     This method will search a tree of segments, depth-first, looking for the specified segment
        ///     name.  When found, the ParserSegment reference will be returned; otherwise, null will be returned.
        /// </summary>
        /// <param name="parserSegmentName">The name of the segment to locate.</param>
        /// <returns>Null, if the named segment is not found; otherwise, a ParserSegment is returned.</returns>
        public ParserSegment FindParserSegment(string parserSegmentName)
        {
            // The search runs depth-first, with children before siblings, and the first match
            // wins. Because SegmentsEqual ignores numeric suffixes, a query such as "E1EDP02" can
            // return a segment that is named "E1EDP01".
            if (SegmentsEqual(Name, parserSegmentName))
            {
                return this;
            }

            if (Child != null)
            {
                var location = Child.FindParserSegment(parserSegmentName);
                if (location != null)
                {
                    return location;
                }
            }

            if (Sibling != null)
            {
                // The sibling's result is returned directly, because it is the last place left to
                // search at this level.
                return Sibling.FindParserSegment(parserSegmentName);
            }

            return null;
        }

        /// <summary>
        ///     This method returns the named field within this ParserSegment.
        /// </summary>
        /// <param name="parserFieldName">The parser field to be returned.</param>
        /// <returns>The named ParserField; or NULL, if the field does not exist in the segment.</returns>
        public ParserField GetField(string parserFieldName)
        {
            foreach (var field in Fields)
            {
                if (field.Name == parserFieldName)
                {
                    return field;
                }
            }

            return null;
        }

        /// <summary>
        ///     This method deletes all fields defined in the segment that are not used in our IDoc query.
        /// </summary>
        /// <param name="usedField1">The first field referenced in the query.</param>
        /// <param name="usedField2">The second field referenced in the query.</param>
        /// <param name="usedField3">The third field referenced in the query.</param>
        public void RemoveUnusedFields(string usedField1, string usedField2, string usedField3)
        {
            // Fields whose names equal none of the three arguments are dropped. Passing null for
            // unused slots keeps only fields whose Name is null.
            Fields.RemoveAll(field =>
            {
                return field.Name != usedField1 &&
                       field.Name != usedField2 &&
                       field.Name != usedField3;
            });
        }

        /// <summary>
        ///     Returns true if this segment is a descendant segment of possibleAncestorSegment.
        /// </summary>
        /// <param name="possibleAncestorSegment">Possible ancestor of this segment.</param>
        /// <returns>True if this segment descends from possibleAncestorSegment; false, otherwise.</returns>
        public bool IsDescendantOf(ParserSegment possibleAncestorSegment)
        {
            // The walk starts at Parent, so a segment is never its own descendant.
            for (var segment = Parent; segment != null; segment = segment.Parent)
            {
                if (segment == possibleAncestorSegment)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     This method clears the current field values of this segment and all of its descendents.  The purpose
        ///     is to clear out all current values when the parsing of multiple parent/child segments is started.
        /// </summary>
        public void ClearCurrentFieldValues()
        {
            // FirstSegmentFound is reset together with the value. Otherwise a first-only field
            // would keep skipping input after the clear.
            foreach (var field in Fields)
            {
                field.CurrentValue = null;
                field.FirstSegmentFound = false;
            }

            // Children are reached through the Child pointer and then along the Sibling chain, so
            // only this segment's subtree is cleared and its own siblings are left alone.
            for (var segment = Child; segment != null; segment = segment.Sibling)
            {
                segment.ClearCurrentFieldValues();
            }
        }
    }
}
