/*
 * Enumerations for how a text file's fields are separated and which code page it is read in, where
 * aliases let two names share one underlying value.
 */
namespace Seagull.Data.TextFileClient
{
    public enum DelimitationType
    {
        MixedQuoteComma,
        QuoteComma,
        Comma,
        Tab,
        UserDefined,
        FixedWidth,
        /// <summary>
        /// LastType shares FixedWidth's value of 5, so Unknown, which is declared next, takes 6 and
        /// falls past the last real layout.
        /// </summary>
        LastType = FixedWidth,
        Unknown,
        // Names the callers use for the members above.
        MixedQuoteAndComma = MixedQuoteComma,
        FieldWidths = FixedWidth
    }

    public enum TextFileEncodingTypes : int
    {
        /// <summary>
        /// Each value is the code page number that its name pairs it with.
        /// </summary>
        UnicodeEncoding = 1200,
        UnicodeEncodingBigEndian = 1201,
        UTF8Encoding = 65001,
        ANSICharset = 1252,
        USWesternEuropean = 850,
        USWesternEuropean7BitASCII = 20127,
        ArabicCharset = 1256,
        BalticCharset = 1257,
        CentralEuropeCharset = 1250,
        ChineseSimplifiedGB2312Charset = 936,
        ChineseTraditionalBig5Charset = 950,
        CyrillicCharset = 1251,
        GreekCharset = 1253,
        HebrewCharset = 1255,
        JapaneseShiftJISCharset = 932,
        KoreanHangeulCharset = 949,
        KoreanJohabCharset = 1361,
        ThaiCharset = 874,
        TurkishCharset = 1254,
        VietnamCharset = 1258,
        WindowsSystemDefault = 3
    }
}
