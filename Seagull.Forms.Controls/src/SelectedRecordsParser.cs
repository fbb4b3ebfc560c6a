using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Reads and writes a record selection: record numbers from 1, separated by commas, each a single record ("5"), a
    /// range ("1-3") or a record and all after it ("4..."), with an optional copy count in parentheses ("2-3(4)").
    /// </summary>
    public class SelectedRecordsParser
    {
        private static readonly Regex Item = new Regex(@"^(\d+)(?:-(\d+)|(\.\.\.))?(?:\((\d+)\))?$");

        /// <summary>A range of data-source row indexes (from 0), both ends included, and the copies of each record.</summary>
        public class RecordRangeData
        {
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
            public int Copies { get; set; }
        }

        /// <summary>
        /// Returns the ranges of the text, an empty list for empty text, or null when an item is malformed or names a
        /// record outside 1..rowCount. Copy counts are read only when parseCopies is set; otherwise each range has 1.
        /// Example: "1-2,4(3)" of 5 records gives {0,1,1} and {3,3,3} (with parseCopies).
        /// </summary>
        public static List<RecordRangeData> GetSelectedRecordsArray(string text, int rowCount, bool parseCopies)
        {
            List<RecordRangeData> ranges = new List<RecordRangeData>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return ranges;
            }
            foreach (string item in text.Split(','))
            {
                Match match = Item.Match(item.Trim());
                if (!match.Success)
                {
                    return null;
                }
                int start = int.Parse(match.Groups[1].Value) - 1;
                int end = match.Groups[2].Success ? int.Parse(match.Groups[2].Value) - 1 : match.Groups[3].Success ? rowCount - 1 : start;
                int copies = match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 1;
                if (start < 0 || start > end || end >= rowCount || copies < 1)
                {
                    return null;
                }
                ranges.Add(new RecordRangeData { StartIndex = start, EndIndex = end, Copies = parseCopies ? copies : 1 });
            }
            return ranges;
        }

        /// <summary>
        /// Writes [row index, copies] pairs, sorted by index, as a selection: neighbouring records with the same copies
        /// join into a range, a range that reaches the last record is written "n...", and copies other than 1 follow
        /// in parentheses. Example: {0,1},{1,1},{3,2} of 10 records give "1-2,4(2)"; all 10 give "1...".
        /// </summary>
        public static string GetSelectedRecordsString(int[][] segments, int rowCount)
        {
            List<string> items = new List<string>();
            int[][] pairs = segments.Where(s => s != null).ToArray();
            for (int i = 0; i < pairs.Length; i++)
            {
                int start = pairs[i][0];
                while (i + 1 < pairs.Length && pairs[i + 1][0] == pairs[i][0] + 1 && pairs[i + 1][1] == pairs[i][1])
                {
                    i++;
                }
                int end = pairs[i][0];
                string item = start == end ? (start + 1).ToString() : end == rowCount - 1 ? (start + 1) + "..." : (start + 1) + "-" + (end + 1);
                items.Add(pairs[i][1] == 1 ? item : item + "(" + pairs[i][1] + ")");
            }
            return string.Join(",", items);
        }

        /// <summary>Returns the text, trimmed, when it is a valid selection of rowCount records, else null.</summary>
        public static string ValidateSelectedRecordsString(string text, int rowCount)
        {
            return text != null && GetSelectedRecordsArray(text, rowCount, true) != null ? text.Trim() : null;
        }
    }
}
