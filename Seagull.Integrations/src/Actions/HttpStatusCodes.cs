/*
 * Turns a comma-separated list of HTTP status codes and ranges, such as "200-299,304", into
 * inclusive lower and upper bounds, and answers whether a given code falls in any of them. The
 * static validator rejects the whole string if any entry is malformed. The constructor's parser
 * keeps the entries it can read and silently drops the rest, so the two can disagree on input that
 * is only partly valid.
 */
namespace Seagull.Integrations.Actions
{
    using System.Collections.Generic;

    /// <summary>
    /// This class parses and stores the successful http status codes. It is used by the http actions to determine if a status code is considered successful.
    /// </summary>
    public class HttpStatusCodes
    {
        /// <summary>
        /// Each entry is a two-element array holding an inclusive lower and upper bound; a single
        /// code is stored with both bounds equal.
        /// </summary>
        private List<int[]> _successfulStatusCodeRanges = new List<int[]>();

        public HttpStatusCodes(string successfulStatusCodes)
        {
            ParseSuccessfulStatusCodes(successfulStatusCodes);
        }

        public static bool IsSuccessfulStatusCodesValid(string successfulStatusCodes)
        {
            // An empty string splits into one empty entry, which int.Parse rejects, so it is
            // reported invalid.
            string[] ranges = successfulStatusCodes.Split(new[] { ',' });
            try
            {
                foreach (string range in ranges)
                {
                    if (range.IndexOf('-') >= 0)
                    {
                        string[] codes = range.Split(new[] { '-' });
                        if (codes.Length != 2)
                            return false;
                        int from = int.Parse(codes[0].Trim());
                        int to = int.Parse(codes[1].Trim());
                        // A reversed range such as "299-200" makes the whole string invalid.
                        if (from > to)
                            return false;
                    }
                    else
                    {
                        // Parsed only to check the format; the value itself is discarded.
                        int.Parse(range.Trim());
                    }
                }
            }
            catch
            {
                return false;
            }

            return ranges.Length > 0;
        }

        private void ParseSuccessfulStatusCodes(string successfulStatusCodes)
        {
            string[] ranges = successfulStatusCodes.Split(new[] { ',' });
            foreach (string range in ranges)
            {
                try
                {
                    if (range.IndexOf('-') >= 0)
                    {
                        string[] codes = range.Split(new[] { '-' });
                        // An entry with more than one dash, such as "1-2-3", is skipped and does
                        // not invalidate the rest of the list.
                        if (codes.Length != 2)
                            continue;
                        int from = int.Parse(codes[0].Trim());
                        int to = int.Parse(codes[1].Trim());
                        // A reversed range is stored as it is here; since no code can satisfy both
                        // bounds, it never matches.
                        _successfulStatusCodeRanges.Add(new[] { from, to });
                    }
                    else
                    {
                        int code = int.Parse(range.Trim());
                        _successfulStatusCodeRanges.Add(new[] { code, code });
                    }
                }
                catch
                {
                }
            }
        }

        public bool IsSuccessfulStatusCodes(int statusCode)
        {
            foreach (int[] statusCodeRange in _successfulStatusCodeRanges)
            {
                // Bounds are inclusive: for "200-299", both 200 and 299 match and 300 does not.
                if (statusCodeRange[0] <= statusCode && statusCode <= statusCodeRange[1])
                    return true;
            }
            return false;
        }
    }
}
