/*
 * Parses condition text made of field names and comparison operators. Each call works through a
 * string with a shared index and advances it past whatever it consumed. A field name is one to
 * three dot-separated pieces. Each piece may be enclosed in a left/right delimiter pair, inside
 * which a doubled right delimiter stands for one literal character. ParseFieldNameOrLiteral does
 * this scanning and every field-name overload calls it. ParseJoinCondition chains left field,
 * operator and right field over one index, and LIKE forms are accepted only through the public
 * ParseOperator.
 */
using System;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core
    {
    public class DatabaseParser
        {
            /// <summary>
            /// Example with '[' and ']': "[Orders].[CustID] = [Customers].[ID]" yields two-piece
            /// left and right fields and DbOperator.Equal. Any failing step returns false at once,
            /// leaving rightField null.
            /// </summary>
            public static bool ParseJoinCondition(string conditionString, char leftDelimiter, char rightDelimiter, out FieldName leftField, out FieldName rightField, ref DbOperator joinOperator)
                {
                leftField = null;
                rightField = null;
                int index = 0;

                // The left field is parsed with stopOnSpace true, so the whitespace before the
                // operator ends it.
                bool stop = true;

                if (!ParseFieldName(conditionString, ref index, leftDelimiter, rightDelimiter, out leftField, stop))
                    return false;

                if (!ParseBasicOperator(conditionString, ref index, ref joinOperator))
                    return false;

                // The right field may contain spaces in undelimited pieces and runs until a ',' or
                // the end of the text, with each '.' starting a new piece.
                stop = false;

                if (!ParseFieldName(conditionString, ref index, leftDelimiter, rightDelimiter, out rightField, stop))
                    return false;

                return true;
                }

        /*
         * stopOnSpace = TRUE, is for cases where there are multiple columns and we dont know how many there are, for example format String will stop at leadingspace
         * Stop is FALSE, if we want a continuous string that can include spaces, for example for the WHERE clause
         */
        public static bool ParseFieldName(string sourceString, ref int index, char leftDelimiter, char rightDelimiter, out FieldName fieldName, bool stopOnSpace)
            {
            // Discards the literal text. index is left just past the parsed name.
            string unused;
            return ParseFieldNameOrLiteral(sourceString, ref index, leftDelimiter, rightDelimiter, out fieldName, out unused, stopOnSpace);
            }

        public static bool ParseFieldName(string sourceString, string leftDelimiter, string rightDelimiter, out FieldName fieldName)
            {
            int index = 0;
            string unused;

            // Only the first character of each delimiter string is used. An empty or null
            // delimiter becomes '\0', so pieces are read undelimited and no literal text is
            // produced.
            char leftChar = string.IsNullOrEmpty(leftDelimiter) ? '\0' : leftDelimiter[0];
            char rightChar = string.IsNullOrEmpty(rightDelimiter) ? '\0' : rightDelimiter[0];
            bool stopOnSpace = false;

            return ParseFieldNameOrLiteral(sourceString, ref index, leftChar, rightChar, out fieldName, out unused, stopOnSpace);
            }

        /// <summary>
        /// Returns false when only whitespace remains or the piece count is not between one and
        /// three. Otherwise fieldName holds the pieces and index sits just past the consumed text.
        /// literalString is filled only when a left delimiter was given but the text did not begin
        /// with it; it then holds the raw text from the first non-space character up to the final
        /// index.
        /// </summary>
        public static bool ParseFieldNameOrLiteral(string sourceString, ref int index, char leftDelimiter, char rightDelimiter, out FieldName fieldName, out string literalString, bool stopOnSpace)
            {
            fieldName = null;
            literalString = null;

            while (!IsAtEnd(sourceString, index) && Char.IsWhiteSpace(sourceString[index]))
                index++; // skip leading whitespace
                
            if (IsAtEnd(sourceString, index))
                {
                new Log().Assert("index beyond source string length");
                return false; // must have some chars
                }

            // Starts as "a left delimiter is configured" and is cleared below when the text
            // actually opens with that delimiter.
            bool IsLiteralString = (leftDelimiter != new char());

            // Each piece is copied into its own 129-char buffer. token points at the buffer being
            // filled, and tokenIndex is the write position within it.
            char[] token1 = new char[128 + 1];
            char[] token2 = new char[128 + 1];
            char[] token3 = new char[128 + 1];
            char[] token = token1;

            int[] tokenLengths = new int[3];
            int tokenCount = 0;
            int tokenIndex = 0;
            bool hasDelimiters = false;

            if (sourceString[index] == leftDelimiter)
                {
                index++; // skip the delimiter
                hasDelimiters = true;
                IsLiteralString = false;
                }

            // fieldEnd marks where the current piece starts in the source, so a piece's length is
            // index - fieldEnd. collectionIndex keeps the first non-space position for the literal
            // substring.
            int fieldEnd = index;

            int collectionIndex = index;

            while (true)
                {
                if (IsAtEnd(sourceString, index))
                    {
                    break; // this is a failure
                    }

                // Copies ordinary characters. Inside delimiters that is anything but the right
                // delimiter; outside them, anything but '.', ',' and, when stopOnSpace is set,
                // whitespace.
                if (
                        (hasDelimiters && sourceString[index] != rightDelimiter) ||
                        (!hasDelimiters && (!stopOnSpace || !Char.IsWhiteSpace(sourceString[index])) && (sourceString[index] != '.' && sourceString[index] != ','))
                        )
                    {
                    token[tokenIndex++] = sourceString[index++];
                    if (!IsAtEnd(sourceString, index))
                        continue;
                    }

                // A doubled right delimiter inside a delimited piece is an escape: one copy goes
                // into the token while two source characters are consumed. fieldEnd therefore
                // moves up by one so that index - fieldEnd still equals the token length. Example:
                // "[a]]b]" gives the piece a]b of length 3.
                if (hasDelimiters && (index + 1) < sourceString.Length && (sourceString[index] == rightDelimiter && sourceString[index + 1] == rightDelimiter))
                    {
                    token[tokenIndex++] = rightDelimiter;
                    index += 2;
                    fieldEnd++;
                    if (!IsAtEnd(sourceString, index))
                        continue;
                    } 

                // Reached at the last character, normally the closing delimiter, which is then
                // stepped over. Also reached when the text ran out inside delimiters. Either way
                // the piece is recorded and scanning stops.
                if (hasDelimiters && (index + 1 >= sourceString.Length))
                    {
                    tokenLengths[tokenCount++] = (index - fieldEnd);
                    if (index + 1 == sourceString.Length)
                        index++;
                    break;
                    }

                if (hasDelimiters && sourceString[index] == rightDelimiter && sourceString[index + 1] == rightDelimiter)
                    {
                    token[tokenIndex++] = sourceString[index++];
                    index++;
                    fieldEnd++;
                    }
                else
                    {
                    // A piece ended at a stop character, so its length is recorded. If a '.'
                    // follows, the next piece is prepared. Otherwise scanning stops with index on
                    // the stop character, or just past the closing delimiter for a delimited
                    // piece.
                    tokenLengths[tokenCount++] = (index - fieldEnd);

                    if (hasDelimiters)
                        index++;

                    if (IsAtEnd(sourceString, index))
                        break;
                        
                    if (sourceString[index] == '.')
                        index++; // skip the .
                    else
                        break;

                    // A trailing '.' counts as an empty final piece, so "Orders." yields two
                    // pieces, the second empty.
                    if (IsAtEnd(sourceString, index))
                        {
                        tokenLengths[tokenCount++] = 0;
                        break;
                        }

                    // Each piece decides on its own whether it is delimited, so "dbo.[Order
                    // Details].ID" mixes both forms.
                    hasDelimiters = false;

                    if (sourceString[index] == leftDelimiter)
                        {
                        index++; // skip the delimiter
                        hasDelimiters = true;
                        }

                    if (IsAtEnd(sourceString, index))
                        break; // failure

                    if (Char.IsWhiteSpace(sourceString[index]))
                        break; // failure

                    if (token == token1)
                        token = token2;
                    else if (token == token2)
                        token = token3;
                    
                    tokenIndex = 0; // skip to the start of the next token
                    fieldEnd = index;

                    // Scanning stops after three pieces, and any further text is left for the
                    // caller at index.
                    if (tokenCount >= tokenLengths.Length)
                        break;
                    }
                }

            // One piece fills only the last name position, two fill the last two, and three fill
            // all positions; the delimiters are passed to FieldName as well. Zero pieces, as for a
            // lone left delimiter, fall to default and fail.
            switch (tokenCount)
                {
                case 1:
                    fieldName = new FieldName("", "", new string(token1, 0, tokenLengths[0]), leftDelimiter, rightDelimiter);
                    break;

                case 2:
                    fieldName = new FieldName("", new string(token1, 0, tokenLengths[0]), new string(token2, 0, tokenLengths[1]), leftDelimiter, rightDelimiter);
                    break;

                case 3:
                    fieldName = new FieldName(new string(token1, 0, tokenLengths[0]), new string(token2, 0, tokenLengths[1]), new string(token3, 0, tokenLengths[2]),leftDelimiter, rightDelimiter);
                    break;

                default:
                    Log log = new Log();
                    log.Assert("incorrect number of field name pieces");
                    return false;
                }
            if (IsLiteralString)
                literalString = sourceString.Substring(collectionIndex, index - collectionIndex);
            
           
            return true;
        }

        /// <summary>
        /// Uses square brackets as delimiters and allows spaces in undelimited pieces. The overload
        /// below returns the FieldName directly, or null when parsing fails.
        /// </summary>
        public static bool ParseBracketedFieldName(string sourceString, out FieldName fieldName)
            {
            int index = 0;
            bool stop = false;

            return ParseFieldName(sourceString, ref index, '[', ']', out fieldName, stop);
            }

        public static FieldName ParseBracketedFieldName(string sourceString)
        {
            FieldName fieldName;
            ParseBracketedFieldName(sourceString, out fieldName);
            return fieldName;
        }


        /// <summary>
        /// Parses the specified token.  If found, index is advanced past it
        /// </summary>
        /// <param name="sourceString">The source string.</param>
        /// <param name="index">The index.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        private static bool ParseToken(string sourceString, ref int index, string token)
        {
            // Fails without moving index when fewer than token.Length characters remain. A match
            // ignores letter case under the current culture.
            if (index + token.Length > sourceString.Length)
                return false;

            bool retVal = sourceString.Substring(index, token.Length).StartsWith(token, StringComparison.CurrentCultureIgnoreCase);

            if (retVal)
            {
                index += token.Length;
            }

            return retVal;
        }

        /// <summary>
        /// Excludes LIKE and NOT LIKE; ParseJoinCondition uses this form.
        /// </summary>
        public static bool ParseBasicOperator(string sourceString, ref int index, ref DbOperator dbOperator)
            {
            return ParseOperator(sourceString, ref index, ref dbOperator, false);
            }

        public static bool ParseOperator(string sourceString, ref int index, ref DbOperator dbOperator)
            {
            return ParseOperator(sourceString, ref index, ref dbOperator, true);
            }


        private static bool IsAtEnd(string sourceString, int index)
        {
            return index >= sourceString.Length;
        }

        private static bool ParseOperator(string sourceString, ref int index, ref DbOperator dbOperator, bool includeLikes)
            {
            while (!IsAtEnd(sourceString, index) && Char.IsWhiteSpace(sourceString[index]))
                index++; // skip leading whitespace

            if (IsAtEnd(sourceString, index))
                return false; // no operator

            // dbOperator is reset to Equal before matching, so the caller's value is overwritten
            // even when no operator is found and false is returned.
            dbOperator = DbOperator.Equal;

            // The multi-character tokens are tried before the single-character LessThan and
            // GreaterThan checks, so a longer operator sharing their first character is not cut
            // short.
            if (sourceString[index] == DatabaseSupport.OperatorEqual)
            {
                dbOperator = DbOperator.Equal;
                index++;
            }
            else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorNotEqual))
            {
                dbOperator = DbOperator.NotEqual;
            }
            else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorLessThanOrEqual))
            {
                dbOperator = DbOperator.LessThanOrEqual;
            }
            else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorGreaterThanOrEqual))
            {
                dbOperator = DbOperator.GreaterThanOrEqual;
            }
            else if (sourceString[index] == DatabaseSupport.OperatorLessThan)
            {
                dbOperator = DbOperator.LessThan;
                index++;
            }
            else if (sourceString[index] == DatabaseSupport.OperatorGreaterThan)
            {
                dbOperator = DbOperator.GreaterThan;
                index++;
            }

            else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorBetween))
            {
                dbOperator = DbOperator.Between;
            }

            else if (includeLikes)
                {
                    // Like is tried before NotLike. When neither matches, false is returned with
                    // index left after the skipped leading whitespace.
                    if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorLike))
                    {
                        dbOperator = DbOperator.Like;
                    }

                else if (ParseToken(sourceString, ref index, DatabaseSupport.OperatorNotLike))
                    {
                    dbOperator = DbOperator.NotLike;
                    }
                    else
                    {
                        return false; // invalid
                    }
                }
            else
                {
                return false; // invalid
                }


            return true; // valid operator

            }
        }
    }
