using System;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Repository;

namespace Seagull.Integrations
{
    /// <summary>
    /// The is provide source data.
    /// </summary>
    [Serializable]
    public class DataSystem
    {
        /// <summary>
        /// Gets or sets the current action data.
        /// </summary>
        [XmlIgnore]
        [System.ComponentModel.DefaultValue(null)]
        public virtual byte[] ValueBytes { get; set; }

        /// <summary>
        /// Gets or sets the current action data.
        /// </summary>
        [XmlIgnore]
        public virtual Framework.Serialization.SerializableString Value { get; set; }


        /// <summary>
        /// Validate the integrity of the value.
        /// </summary>
        public virtual void Validate()
        {
            // Exactly one of Value and ValueBytes must be set: neither fails as empty data, both
            // fail as invalid data. An empty string counts as unset.
            if (string.IsNullOrEmpty(Value) && ValueBytes == null)
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_DataSystem_EmptyData);
            if (!string.IsNullOrEmpty(Value) && ValueBytes != null)
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_DataSystem_InvalidData);
        }

        /// <summary>
        /// Get this data as string.
        /// <para>If the variableDictionary is null, variable is not substitute.</para>
        /// </summary>
        /// <param name="variableDictionary">Substitute variables in variableDictionary.</param>
        /// <param name="variableSubstituteLevel">Substitute Level 1 or 2 times</param>
        public virtual string ToStringValue(VariableDictionary variableDictionary, int variableSubstituteLevel, CancellationToken cancelToken)
        {
            // Level 0 returns the value as is, 1 substitutes once, and 2 substitutes twice so
            // variables produced by the first pass also resolve.
            if (variableSubstituteLevel < 0 || variableSubstituteLevel > 2)
                throw new ArgumentOutOfRangeException("variableSubstituteLevel");
            else
            {
                string origValue = Value;
                // A null dictionary, level 0 or empty text skips substitution and returns Value
                // unchanged, which may be null.
                if (variableDictionary != null && variableSubstituteLevel > 0 && !string.IsNullOrEmpty(origValue))
                {
                    if (variableSubstituteLevel == 1)
                        return variableDictionary.Substitute(origValue);
                    else
                        return variableDictionary.SubstituteTwice(origValue);
                }
                else
                    return origValue;
            }
        }

        /// <summary>
        /// Get this data as bytes, substitute variables by variableDictionary.
        /// </summary>
        public virtual byte[] ToStringValueBytes(Encoding encoding, VariableDictionary variableDictionary, int variableSubstituteLevel, CancellationToken cancelToken)
        {
            // Checked before reading the value, so a null encoding throws even when there is no
            // data.
            if (encoding == null)
                throw new ArgumentNullException("encoding");

            var stringValue = this.ToStringValue(variableDictionary, variableSubstituteLevel, cancelToken);
            // Null or empty text gives null rather than an empty array.
            if (string.IsNullOrEmpty(stringValue))
                return null;
            else
                return encoding.GetBytes(stringValue);
        }

        /// <summary>
        /// Get this data as bytes without substitute variable.
        /// </summary>
        public virtual byte[] ToStringValueBytes(Encoding encoding, CancellationToken cancelToken)
        {
            // The null dictionary turns off substitution, so the level 1 passed here has no
            // effect.
            return ToStringValueBytes(encoding, null, 1, cancelToken); // doesn't substitute variable.
        }

        /// <summary>
        /// Get this data.
        /// </summary>
        public virtual byte[] ToValueBytes(VariableDictionary variableDictionary, CancellationToken cancelToken)
        {
            // Returns the stored bytes; the dictionary and token are not used in this base
            // version.
            return ValueBytes;
        }
    }
}
