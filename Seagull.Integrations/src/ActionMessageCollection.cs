/*
 * Keeps ActionMessage items behind one lock so that several threads can add, clear, count, copy
 * and visit them, and it reads back the text of the last Error message. The class serializes
 * itself through IXmlSerializable: WriteXml writes a Count attribute followed by each message, and
 * ReadXml rebuilds the list from Message or ActionMessage elements without reading the Count
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using Seagull.Framework.Serialization;
using Seagull.Framework.Contracts;
using Seagull.Framework.Extensions;

namespace Seagull.Integrations
{
    [Serializable]
    [XmlRoot("Messages")]
    public class ActionMessageCollection : IXmlSerializable
    {
        /// <summary>
        /// Count, LastErrorMessage, Add, Clear, ToList and ForEach all take this lock.
        /// </summary>
        private object _syncList = new object();
        private List<ActionMessage> _messageList = new List<ActionMessage>();

        public ActionMessageCollection()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the number of messages.
        /// </summary>
        [XmlAttribute]
        public int Count
        {
            get
            {
                lock (_syncList)
                {
                    return _messageList.Count();
                }
            }
        }

        [XmlElement]
        public string LastErrorMessage
        {
            // The text of the last Error message, whatever came after it. The property returns
            // an empty string when the list holds no Error message.
            get
            {
                lock (_syncList)
                {
                    // Keep the Error messages only
                    var errorMessages = _messageList
                        .Where(p => p.Level == ActionMessageLevel.Error);

                    // Last() runs only when at least one Error message exists, so it cannot throw
                    // here. For example, if Error "A" and then Error "B" were added, the result is
                    // "B".
                    if (errorMessages != null && errorMessages.Count() > 0)
                    {
                        // return the last error message
                        var lastError = errorMessages.Last();
                        if (lastError != null)
                            return lastError.Text;
                    }
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Methods (public)

        public void Add(ActionMessage message)
        {
            lock (_syncList)
            {
                _messageList.Add(message);
            }
        }

        public void Clear()
        {
            lock (_syncList)
            {
                _messageList.Clear();
            }
        }

        public List<ActionMessage> ToList()
        {
            lock (_syncList)
            {
                // Returns a new list, so the caller gets a snapshot that later Add or Clear calls
                // do not change; the message objects themselves are still shared.
                return _messageList.ToList();
            }
        }

        /// <summary>
        /// For thread-safe, we don't define the internal list as a property.
        /// </summary>
        /// <param name="itemAction">The action invoked for each message.</param>
        public void ForEach(Action<ActionMessage> itemAction)
        {
            lock (_syncList)
            {
                // itemAction runs while the lock is held, so other threads wait until it returns.
                // If itemAction calls Add or Clear on this collection, the enumeration throws
                // because the list changed.
                foreach (var element in _messageList)
                {
                    itemAction(element);
                }
            }
        }

        #endregion

        #region IXmlSerializable methods
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void WriteXml(XmlWriter writer)
        {
            // Only Count and the messages are written; LastErrorMessage is not, because this
            // method replaces the default property serialization.
            writer.WriteAttributeString("Count", Count.ToString());

            if (_messageList.Count > 0)
            {
                foreach (var item in _messageList)
                {
                    Serializer.WriteObject(writer, item);
                }
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // MoveToContent skips the declaration and whitespace, so IsEmptyElement is tested on
            // the root element itself.
            reader.MoveToContent();

            // if the node is an empty node, do nothing.
            if (reader.IsEmptyElement) 
            {
                // An empty Messages element leaves the list unchanged, and Read moves the reader
                // past it.
                reader.Read();
                return;
            }

            //move to the first element
            reader.Read();

            // Reader all elements
            while (!reader.EOF)
            {
                // Get the name of the current node.
                switch (reader.Name)
                {
                    // Both element names are accepted. ReadOuterXml returns the whole element and
                    // moves the reader past it, so no further Read is needed after it. Each
                    // message is appended to the existing list, which is not cleared first.
                    case "Message":
                    case "ActionMessage":
                        {
                            // Get the xml of current node
                            if (reader.IsStartElement())
                            {
                                var xml = reader.ReadOuterXml();
                                var message = ActionMessage.FromXML(xml);
                                _messageList.Add(message);
                            }
                            else
                            {
                                reader.Read();
                            }
                        }
                        break;

                    // The start tag of the wrapper is stepped over, and its end tag is consumed
                    // before returning, which leaves the reader just after this collection.
                    case "Messages":
                        {
                            if (reader.IsStartElement())
                            {
                                //go next
                                reader.Read();
                            }
                            else
                            {
                                //end reading
                                reader.Read();
                                return;
                            }
                        }
                        break;

                    default:
                        // Whitespace, text and unknown nodes are skipped one at a time until EOF
                        // or the closing Messages tag.
                        reader.Read();
                        break;
                }
            }
        }
        #endregion

    }
}
