namespace Seagull.Integrations
{
    /// <summary>
    ///     The response of an action.
    /// </summary>
    public interface IActionResponse
    {
        /// <summary>
        ///     The result of the action.
        /// </summary>
        ActionResult Result { get; }

        /// <summary>
        ///     Serializes the response to XML.
        /// </summary>
        /// <returns>The response in xml representation.</returns>
        string ToXml();
    }
}
