namespace BarTender.Services.Integrations
{
    using Seagull.Framework.Collections;

    /// <summary>
    ///     A dictionary of variables.
    /// </summary>
    public class VariableDictionary : DynamicConcurrentDictionary
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="VariableDictionary" /> class.
        /// </summary>
        /// <param name="itemXmlTagName">The xml tag name used for each item.</param>
        public VariableDictionary(string itemXmlTagName)
            : base(itemXmlTagName)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VariableDictionary" /> class.
        /// </summary>
        public VariableDictionary()
        {
        }
    }
}
