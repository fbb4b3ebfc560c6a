namespace Seagull.Data.GrammarTransformer.Processor
{
    /// <summary>
    /// The quotes a database puts around its identifiers, and the end quote as written inside a quoted name.
    /// </summary>
    public interface IQuoteData
    {
        string BeginQuote { get; }

        string EndQuote { get; }

        string EndQuoteEscaped { get; }
    }
}
