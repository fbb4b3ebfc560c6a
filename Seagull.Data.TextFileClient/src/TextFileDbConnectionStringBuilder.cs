using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Seagull.Data.ClientBase;

namespace Seagull.Data.TextFileClient
{
    /// <summary>
    /// Constants for use with the TextFileDb ConnectionString.
    /// </summary>
    public class TextFileDbConnectionStringBuilder : ClientConnectionStringBuilder
    {
        /// <summary>
        /// The character that stands for "no user defined delimiter".
        /// </summary>
        public const char UnicodeNullChar = '\0';

        /// <summary>
        /// Keys are matched through the base builder's key lookup; changing any of these strings
        /// stops existing connection strings from being read.
        /// </summary>
        private const string CodePageKey = "codepage";
        private const string DelimitationKey = "delimitation";
        private const string DelimiterKey = "delimiter";
        private const string FieldCountKey = "field count";
        private const string FieldWidthKey = "field width";
        private const string FirstRecordIsHeaderKey = "first record is header";
        private const string PathNameKey = "pathname";
        private const string QuoteTypeDoubleKey = "quotetypedouble";
        private const string SkipLinesKey = "skiplines";
        private const string FileDirPathKey = "filedirpath";
        private const string LegacyDefaultFieldNamesKey = "legacy default field names";
        /// <summary>
        /// Lazily filled on the first code page check and then reused for this instance.
        /// </summary>
        private List<int> _legalCodePages;

        /// <summary>
        /// Setting this to true will restore the legacy numbered column names.
        /// </summary>
        public bool LegacyDefaultFieldNames
        {
            get
            {
                // Only the text "true" is ever written by the setter; a hand-written value that is
                // not a valid boolean makes bool.Parse throw here.
                if (this.ContainsKey(TextFileDbConnectionStringBuilder.LegacyDefaultFieldNamesKey))
                    return bool.Parse(this[TextFileDbConnectionStringBuilder.LegacyDefaultFieldNamesKey] as string);
                return false;
            }

            set
            {
                // False removes the key instead of storing "false", so an unset value and false
                // look the same.
                if (value == true) this[TextFileDbConnectionStringBuilder.LegacyDefaultFieldNamesKey] = "true";
                else this.Remove(TextFileDbConnectionStringBuilder.LegacyDefaultFieldNamesKey);
            }
        }

        /// <summary>
        /// The current error code for this DB connection string.
        /// </summary>
        public TextFileDbConnectionStringErrorCode ConnectionStringErrorCode { get; private set; }

        /// <summary>
        /// Error codes relating to parsing or building a TextFileDb ConnectionString.
        /// </summary>
        public enum TextFileDbConnectionStringErrorCode
        {
            /// <summary>
            /// An unknown error.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// OK - no error.
            /// </summary>
            None = 1,
            /// <summary>
            /// The path name is missing in the ConnectionString.
            /// </summary>
            PathNameMissing = 2,
            /// <summary>
            /// The code page is missing in the ConnectionString.
            /// </summary>
            CodePageMissing = 3,
            /// <summary>
            /// The delimitation type is missing in the ConnectionString.
            /// </summary>
            DelimitationMissing = 4,
            /// <summary>
            /// Is first line a header missing in the ConnectionString.
            /// </summary>
            FirstRecordIsHeaderMissing = 5,
            /// <summary>
            /// Field delimitation type in the ConnectionString is unknown or missing.
            /// </summary>
            DelimitationUnknown = 6,
            /// <summary>
            /// User defined field delimiter is missing in the ConnectionString.
            /// </summary>
            UserDefinedDelimiterMissing = 7,
            /// <summary>
            /// Field width list is missing in the ConnectionString.
            /// </summary>
            FieldWidthListMissing = 8,
        }

        /// <summary>
        /// Retrieves the path and name of the current text file.
        /// </summary>
        public string PathName
        {
            get
            {
                if (this.ContainsKey(PathNameKey))
                    return this[PathNameKey] as string;
                // An empty string rather than null, so callers such as DatabaseName can use the
                // value without a null check.
                return string.Empty;
            }

            set
            {
                this[PathNameKey] = value;
            }
        }

        /// <summary>
        /// Retrieves the directory of the current text file.
        /// </summary>
        public string FileDirPath
        {
            get
            {
                if (this.ContainsKey(FileDirPathKey))
                    return this[FileDirPathKey] as string;
                return string.Empty;
            }

            set
            {
                this[FileDirPathKey] = value;
            }
        }

        /// <summary>
        /// File name without extension or path
        /// </summary>
        public string DatabaseName
        {
            get
            {
                // With no path set this works on an empty string and returns an empty name; e.g.
                // "C:\data\sales.csv" gives "sales".
                return Path.GetFileNameWithoutExtension(this.PathName);
            }
        }


        /// <summary>
        /// Retrieves the Microsoft code page of the current text file. For a list of known code pages see:
        /// http://msdn.microsoft.com/en-us/library/system.text.encoding.codepage.aspx
        /// </summary>
        /// <remarks>
        /// 65001 - UTF-8
        /// 65000 - UTF-7
        ///     1200 - UTF-16LE
        ///     1201 - UTF-16BE
        ///     12000 - UTF-32LE
        ///     12001 - UTF-32 BE
        /// </remarks>
        public int CodePage
        {
            get
            {
                // Zero is returned when the key is absent or its text does not parse, since
                // TryParse leaves c at 0 on failure.
                int c = 0;
                if (this.ContainsKey(CodePageKey))
                {
                    string cp = this[CodePageKey] as string;
                    Int32.TryParse(cp, out c);

                }
                return c;
            }

            // A code page that the platform does not list is ignored silently, so the stored value
            // stays unchanged.
            set
            {
                // added this check to ensure CodePage will not be set to out of bounds
                if (IsLegalCodePage(value))
                    this[CodePageKey] = value.ToString();
            }
        }

        /// <summary>
        /// Retrieves the number of lines to skip from the beginning of the file.
        /// </summary>
        public int SkipLines
        {
            get
            {
                // TryParse sets c to 0 on failure, so a present but unparsable value reads as 0
                // and only an absent key reads as -1.
                int c = -1;
                if (this.ContainsKey(SkipLinesKey))
                {
                    string sl = this[SkipLinesKey] as string;
                    Int32.TryParse(sl, out c);

                }
                return c;
            }

            set
            {
                // -1 is allowed so that the "not set" value read by the getter can be written
                // back; lower values are dropped without notice.
                if (value >= -1)
                {
                    this[SkipLinesKey] = value.ToString();
                }
            }
        }

        /// <summary>
        /// Retrieves the number of fields per record in our data set
        /// </summary>
        public int FieldCount
        {
            get
            {
                int c = -1;
                if (this.ContainsKey(FieldCountKey))
                {
                    string sl = this[FieldCountKey] as string;
                    Int32.TryParse(sl, out c);

                }
                // The count is never below 1: absent, unparsable, zero or negative values all read
                // as 1.
                if (c < 1) c = 1;

                return c;
            }
            set
            {
                // Values below 1 are stored as 1, so the getter's lower bound also holds for the
                // stored text.
                if (value < 1)
                {
                    value = 1;
                }

                this[FieldCountKey] = value.ToString();
            }
        }

        /// <summary>
        /// Retrieves the Encoding object for the current code page
        /// </summary>
        public Encoding Encoder
        {
            get
            {
                // Any failure to build the encoding is swallowed and falls back to
                // Encoding.Default.
                try
                {
                    if (this.ContainsKey(CodePageKey))
                    {
                        int cp = CodePage;
                        // A stored code page that parses to 0 or that the platform does not list
                        // also falls back to Encoding.Default.
                        if (IsLegalCodePage(cp)) return Encoding.GetEncoding(cp);
                    }
                }
                catch { }

                return Encoding.Default;
            }

            set
            {
                // Goes through CodePage, so an encoding whose code page is not listed leaves the
                // setting unchanged.
                this.CodePage = value.CodePage;
            }
        }

        /// <summary>
        /// Holds the only text names for delimitation types that are accepted; names are
        /// case-sensitive, so "comma" maps to Unknown.
        /// </summary>
        private static readonly Dictionary<string, DelimitationType> DelimitationTypePairs
            = new Dictionary<string, DelimitationType>()
        {
            {"MixedQuoteComma", DelimitationType.MixedQuoteComma},
            {"QuoteComma", DelimitationType.QuoteComma},
            {"Comma", DelimitationType.Comma},
            {"Tab", DelimitationType.Tab},
            {"UserDefined", DelimitationType.UserDefined},
            {"FixedWidth", DelimitationType.FixedWidth},
        };

        /// <summary>
        /// Retrieves the field delimitation type
        /// </summary>
        public DelimitationType Delimitation
        {
            get
            {
                if (this.ContainsKey(DelimitationKey))
                    return NameToDelimitationType(this[DelimitationKey] as string);
                // An absent key is treated like an unknown name so that the result is Unknown
                // rather than an exception.
                return NameToDelimitationType(string.Empty);
            }

            set
            {
                string delim = DelimitationTypeToName(value);
                this[DelimitationKey] = delim;
            }
        }

        private static DelimitationType NameToDelimitationType(string name)
        {
            // A null value, which happens when the stored value is not a string, would make
            // ContainsKey throw.
            if (DelimitationTypePairs.ContainsKey(name)) return DelimitationTypePairs[name];
            return DelimitationType.Unknown;
        }

        private static string DelimitationTypeToName(DelimitationType delimitationType)
        {
            foreach (KeyValuePair<string, DelimitationType> pair in DelimitationTypePairs)
            {
                // If a type appeared under two names, the first listed name would be the one
                // written.
                if (pair.Value == delimitationType) return pair.Key;
            }

            // A type with no name here, such as Unknown, is stored as an empty string, which reads
            // back as Unknown.
            return string.Empty;
        }

        /// <summary>
        /// Retrieves the record contains column names
        /// </summary>
        public bool FirstRecordIsHeader
        {
            get
            {
                // Missing means false, but a present value that is not a valid boolean makes
                // bool.Parse throw.
                return (this.ContainsKey(FirstRecordIsHeaderKey) && bool.Parse(this[FirstRecordIsHeaderKey] as string));
            }

            set
            {
                this[FirstRecordIsHeaderKey] = value.ToString();
            }
        }


        /// <summary>
        /// Retrieves fields are double-quoted
        /// </summary>
        public bool QuoteTypeDouble
        {
            get
            {
                // Unlike FirstRecordIsHeader, a missing key means true, so double quoting is on by
                // default.
                return (!this.ContainsKey(QuoteTypeDoubleKey) || bool.Parse(this[QuoteTypeDoubleKey] as string));
            }

            set
            {
                this[QuoteTypeDoubleKey] = value.ToString();
            }
        }

        /// <summary>
        /// Retrieves the widths of the attributes
        /// </summary>
        public List<int> FieldWidth
        {
            get
            {
                List<int> result = new List<int>();

                if (!this.ContainsKey(FieldWidthKey)) return result;

                string attStr = this[FieldWidthKey] as string;
                // Empty entries are skipped and bad numbers become 0, so "10,,abc,5" gives [10, 0,
                // 5].
                string[] lens = attStr.Split(',');

                int attWidth;
                foreach (string s in lens)
                {
                    if (s.Length > 0)
                    {
                        try { attWidth = Int32.Parse(s); }
                        catch (Exception) { attWidth = 0; }
                        result.Add(attWidth);
                    }
                }

                return result;
            }

            set
            {
                StringBuilder result = new StringBuilder();
                if (value != null)
                {
                    bool isFirst = true;
                    foreach (int len in value)
                    {
                        if (!isFirst) result.Append(',');
                        isFirst = false;

                        result.Append(len.ToString());
                    }
                }

                // A null list stores an empty string; the key is still present, which satisfies
                // the fixed-width check in IsConnectionStringValid.
                this[FieldWidthKey] = result.ToString();
            }
        }

        /// <summary>
        /// Retrieves the user defined field separator
        /// </summary>
        public char Delimiter
        {
            get
            {
                char val = UnicodeNullChar;
                if (this.ContainsKey(DelimiterKey))
                    char.TryParse(this[DelimiterKey] as string, out val);
                return val;
            }

            set
            {
                if (value == UnicodeNullChar)
                {
                    // Setting the null char writes null, which removes the key so that validation
                    // sees no user-defined delimiter.
                    this[DelimiterKey] = null;
                }
                else
                {
                    this[DelimiterKey] = value;
                }
            }
        }

        /// <summary>
        /// The default constructor.
        /// </summary>
        public TextFileDbConnectionStringBuilder()
        {
            this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.None;
        }

        /// <summary>
        /// Constructor taking a connection string to initialize it.
        /// </summary>
        /// <param name="connectionString">A full connection string to parse.</param>
        public TextFileDbConnectionStringBuilder(string connectionString)
            : this()
        {
            // The this() constructor already set None; setting it again keeps the state explicit
            // before parsing.
            this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.None;
            // Parsing is left to the base builder; no validation runs here, so
            // IsConnectionStringValid must be called separately.
            this.ConnectionString = connectionString;
        }

        /// <summary>
        /// Indicates if the connection string is valid.
        /// </summary>
        /// <returns>True if the connection string has all components necessary for the text file database.</returns>
        public bool IsConnectionStringValid()
        {
            // Returns false without changing the error code, so the code may still hold the result
            // of an earlier check.
            if (string.IsNullOrEmpty(this.ConnectionString))
                return false;

            // Required keys are checked in a fixed order and only the first missing one is
            // reported.
            if (!this.ContainsKey(PathNameKey))
            {
                this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.PathNameMissing;
                return false;
            }
            if (!this.ContainsKey(CodePageKey))
            {
                this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.CodePageMissing;
                return false;
            }
            if (!this.ContainsKey(DelimitationKey))
            {
                this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.DelimitationMissing;
                return false;
            }
            if (!this.ContainsKey(FirstRecordIsHeaderKey))
            {
                this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.FirstRecordIsHeaderMissing;
                return false;
            }

            // The type-specific checks come after the presence checks, so an unknown type is
            // reported only once all required keys exist.
            if (Delimitation == DelimitationType.Unknown)
            {
                this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.DelimitationUnknown;
                return false;
            }
            // Only the key's presence is checked; a value that reads as the null char still
            // passes.
            if (Delimitation == DelimitationType.UserDefined && !this.ContainsKey(DelimiterKey))
            {
                this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.UserDefinedDelimiterMissing;
                return false;
            }
            // Presence only; an empty width list still passes.
            if (Delimitation == DelimitationType.FixedWidth && !this.ContainsKey(FieldWidthKey))
            {
                this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.FieldWidthListMissing;
                return false;
            }

            this.ConnectionStringErrorCode = TextFileDbConnectionStringErrorCode.None;
            return true;
        }

        private bool IsLegalCodePage(int codePage)
        {
            if (_legalCodePages == null)
                _legalCodePages = System.Text.Encoding.GetEncodings().Select(encoding => encoding.CodePage).ToList();

            // Kept as a guard, although the platform list is assigned just above.
            if (_legalCodePages == null) return false;
            return _legalCodePages.Contains(codePage);
        }
    }
}
