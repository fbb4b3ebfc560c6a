namespace Seagull.Data.TextFileClient
{
    /// <summary>
    /// A text file's layout as a host already worked it out, handed to the connection wizard
    /// (IDatabaseWizardOptions.PreloadTextAnalyzer) for its text file pages.
    /// </summary>
    public class TextFileAnalyzer
    {
    }
}
