using System.Data.Common;

namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// Abstracted ClientBase form of connection string builder.
    /// </summary>
    /// <remarks>
    /// Because some call paths might force the case sensitive setting
    /// after ConnectionString gets set, we don't want to clobber the default value (false) with 
    /// a null if the key is not present in the string.  We only want to update the output value if
    /// the string contains that key.
    /// </remarks>
    public class ClientConnectionStringBuilder : DbConnectionStringBuilder
    {
        /// <summary>
        /// DbConnectionStringBuilder matches keys without regard to case, so "CaseSensitive" in a
        /// string also matches this key.
        /// </summary>
        const string CaseSensitiveKey = "casesensitive";

        /// <summary>
        /// Exposed property for Case Sensitive query flag.
        /// </summary>
        public bool CaseSensitiveQuery
        {
            get
            {
                if (ContainsKey(CaseSensitiveKey))
                {
                    var holder = false;
                    // A value that is missing, not a string, or not "true"/"false" parses as
                    // false.
                    bool.TryParse(this[CaseSensitiveKey] as string, out holder);
                    return holder;
                }
                return false;
            }
            // The base indexer stores the text of the bool ("True" or "False"), so reading back
            // after setting gives the value that was set.
            set { this[CaseSensitiveKey] = value; }
        }
    }
}
