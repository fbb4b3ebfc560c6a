/*
 * A stream condition that is met once a fixed number of characters has been read. ProcessData
 * moves characters from the shared buffer into the read text until it holds CharacterCount
 * characters.
 */
using System;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Integrations
{
    [Serializable]
    [XmlRoot("CharacterNumberStreamDataEvent")]
    public class CharacterNumberStreamDataEvent : StreamDataEvent
    {
        [XmlAttribute]
        public int CharacterCount { get; set; }

        public CharacterNumberStreamDataEvent()
        {
            CharacterCount = int.MaxValue;
        }

        public CharacterNumberStreamDataEvent(int charCount)
        {
            CharacterCount = charCount;
        }

        internal override bool ProcessData(bool bIsConnected)
        {
            int i = 0;

            lock(StringBuffer)
            {
                // Copying stops at CharacterCount and only the copied prefix is removed, so
                // surplus characters stay buffered; with a count of 5, 3 already read and a buffer
                // of abcd, ab moves and cd remains.
                for (; i < StringBuffer.Length; i++)
                {
                    if (StringRead.Length >= CharacterCount)
                        break;
                    StringRead.Append(StringBuffer[i]);
                }

                StringBuffer.Remove(0, i);
            }

            // we have met our condition.
            ConditionMet = StringRead.Length >= CharacterCount;
            return ConditionMet;
        }
    }
}
