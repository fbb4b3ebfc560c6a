using System.Text;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// One pending match of a search text in the source: the part of the search text still to be
    /// matched (consumed as characters match) and where the match starts and ends in the source.
    /// </summary>
    internal class StringTransformToken
    {
        public StringTransformToken(string searchText, int startIndex)
        {
            SearchText = new StringBuilder(searchText);
            StartIndex = startIndex;
            EndIndex = startIndex;
        }

        public StringBuilder SearchText { get; set; }

        public int StartIndex { get; set; }

        public int EndIndex { get; set; }
    }
}
