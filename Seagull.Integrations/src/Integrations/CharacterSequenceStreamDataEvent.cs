using System;
using System.Xml.Serialization;
using System.Text;
using Seagull.Framework.Serialization;

namespace Seagull.Integrations.Integrations
{
	/// <summary>
	/// The device sends a specific byte sequence at the end of every message. This event will trigger when the device sends the "end of message" character sequence.
	/// </summary>
	[Serializable]
    [XmlRoot("CharacterSequenceStreamDataEvent")]
	public class CharacterSequenceStreamDataEvent : StreamDataEvent
	{
		/// <summary>
		/// The character sequence
		/// </summary>
		[XmlElement]
		public SerializableString CharacterSequence { get; set; }

		/// <summary>
		/// The StreamDataEvent ends when the specified string is found. Should the received data include the CharacterSequence?
		/// </summary>
		[XmlAttribute]
		public bool IncludeInStreamData { get; set; }

		/// <summary>
		/// Holds the characters of a possibly partial terminator match between calls, so a sequence
		/// split across reads is still found.
		/// </summary>
		private StringBuilder _matchedString = new StringBuilder();


		/// <summary>
		/// Default constructor
		/// </summary>
		public CharacterSequenceStreamDataEvent()
		{
			CharacterSequence = string.Empty;
			IncludeInStreamData = false;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="characterSequence">The character sequence that the device will use to indicate the end of each message.</param>
		/// <param name="includeInStreamData">True if the termination character sequence should be read from the data stream. When true, the terminating character sequence will also be seen in each stream.StringRead.</param>
		public CharacterSequenceStreamDataEvent(string characterSequence, bool includeInStreamData)
		{
			CharacterSequence = characterSequence;
			IncludeInStreamData = includeInStreamData;
		}

		/// <summary>
		/// Clone the object
		/// </summary>
		/// <returns>clone of this object</returns>
		public override object Clone()
		{
			CharacterSequenceStreamDataEvent clone = (CharacterSequenceStreamDataEvent)base.Clone();
			// Gives the clone its own copy of the partial match so the two objects do not share
			// matching state.
			clone._matchedString = new StringBuilder(_matchedString.ToString());
			return clone;
		}

		internal override bool ProcessData(bool bIsConnected)
		{
			lock (StringBuffer)
			{
				// Once the terminator is found, no more data is consumed until the event is reset.
				if (ConditionMet)
				{
					return true;
				}

				int count = 0;
				// Move each character in StringBuffer to StringRead until the character sequence is found
				string cs = (string)CharacterSequence;
				while (count < StringBuffer.Length)
				{
					char currChar = StringBuffer[count]; // Read the character to be checked. Do not remove it from StringBuffer, because we don't know if we will use it in below conditional
					// Only the next expected character is compared; on a mismatch the match
					// restarts and the current character is rechecked as a new start, though some
					// overlapping terminators can still be missed.
					if (cs.Length > 0 && (currChar == cs[_matchedString.Length]))
					{
						//Found a matching character
						if (IncludeInStreamData)
						{
							StringRead.Append(currChar); // Copy the character to StringRead
						}

						_matchedString.Append(currChar); // save the character for later

						if (_matchedString.Length == cs.Length) // The whole character sequence matches
						{
							// The last terminator character is consumed here; characters after it
							// stay in StringBuffer for the next message.
							count++; // The character sequence has completed. Remove it from buffer
							break; // All done, Exit the while loop
						}
					}
					else // Not a match, dump _matchedString back into StringRead.StringRead
					{
						bool hadPartialMatch = _matchedString.Length > 0;
						// When the terminator is included, the matched characters were already
						// copied, so copying them again would duplicate them.
						if (!IncludeInStreamData) // When including the characterSequence, _matchString matches StringRead.StringRead and keeping _matchString makes sense
						{
							StringRead.Append(_matchedString);
						}
						_matchedString.Clear();
						if (hadPartialMatch)
						{
							continue; // Check the current character again as a possible new start
						}

						// ..and don't forget the current character
						StringRead.Append(currChar); // Copy the character to StringRead
					}

					count++;
				}

				// Only the scanned characters are removed, so data after the terminator is kept.
				StringBuffer.Remove(0, count); // Delete the characters we used
				// An empty sequence never matches in the loop but equals an empty match here, so
				// the condition is met as soon as any data is processed.
				if (_matchedString.ToString() == cs)
				{
					_matchedString.Clear();
					ConditionMet = true;
				}
			}
			return ConditionMet;
		}
	}
}
