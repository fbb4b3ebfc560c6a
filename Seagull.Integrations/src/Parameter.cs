/*
 * A plain string key and value pair that XmlSerializer can handle through its public parameterless
 * constructor and public properties.
 */
using System.Xml.Serialization;

namespace Seagull.Integrations
{
    /// <summary>
    /// Parameter
    /// </summary>
    public class Parameter
    {
        public string Key { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public Parameter()
        {
        }
    }
}
