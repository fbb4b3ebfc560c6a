/*
 * Collects characters from a shared input buffer into the read text until a set count is reached,
 * and reports when that count is met.
 */
using System;
using System.Xml.Serialization;

namespace Seagull.Integrations.Integrations
{
    [Serializable]
    [XmlRoot("CharacterNumberStreamDataEvent")]
    public class CharacterNumberStreamDataEvent : StreamDataEvent
    {
        #region Properties
        [XmlAttribute()]
        public int CharacterCount { get; set; }
        #endregion

        #region Constructors
        public CharacterNumberStreamDataEvent()
        {
            // With int.MaxValue as the count, the condition is met only after int.MaxValue
            // characters have been read.
            CharacterCount = int.MaxValue;
        }

        public CharacterNumberStreamDataEvent(int charCount)
        {
            CharacterCount = charCount;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Characters move from StringBuffer to StringRead under a lock, and the moved ones are
        /// removed from the buffer. Example: a count of 5, three characters already read and "abcd"
        /// buffered copies "ab", leaves "cd", and returns true.
        /// </summary>
        internal override bool ProcessData(bool bIsConnected)
        {
            int i = 0;
            lock (StringBuffer)
            {
                for (i = 0; i < StringBuffer.Length; i++)
                {
                    if (StringRead.Length >= CharacterCount)
                        break;
                    StringRead.Append(StringBuffer[i]);
                }
                StringBuffer.Remove(0, i);
            }
            return (ConditionMet = StringRead.Length >= CharacterCount);
        }
        #endregion
    }
}
