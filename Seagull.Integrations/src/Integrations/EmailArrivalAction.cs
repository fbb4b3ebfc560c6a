using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// The EmailArrivalAction enum specifies the actions to take when email arrives.
    /// </summary>
    [Serializable]
    public enum EmailArrivalAction
    {
        /// <summary>Specifies deletes mail.</summary>
        ///
        /// <remarks>If the DeleteMailWhenDone property is set to false then the POP3 mailbox is not flushed until the program is stopped.
        /// In this case, new mail will not arrive until the program is stopped and restarted again unless the <b>Delete</b> is chosen.</remarks>
        [XmlEnum]
        Delete,

        /// <summary>Specifies forwards and delete mail.</summary>
        [XmlEnum]
        ForwardAndDelete,
    }
}
