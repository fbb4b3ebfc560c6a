/*
 * Turns a dictionary of name/value variables into a URL-encoded query string, optionally
 * substituting variables into both names and values first. The inherited single-value properties
 * are not used: getters return null and setters throw. The constructor starts with an empty
 * dictionary, and Validate rejects null values before ToStringValue runs.
 */
namespace Seagull.Integrations
{
    using System;
    using System.Text;
    using System.Threading;
    using System.Web;
    using System.Xml.Serialization;
    using Seagull.Framework.Serialization;

    [Serializable]
    public class WebUrlDataSystem : DataSystem
    {
        #region Property ValueBytes

        public override byte[] ValueBytes
        {
            get => null;
            set => throw new InvalidOperationException("Set 'ValueByates' is not supported in WebUrlDataTarget");
        }

        #endregion Property ValueBytes

        #region Property Value

        public override SerializableString Value
        {
            get => null;
            set => throw new InvalidOperationException("Set 'Value' is not supported in WebUrlDataTarget");
        }

        #endregion Property Value

        #region Xml fields

        [XmlElement]
        public SerializableStringDictionary Variables { get; set; }

        #endregion Xml fields

        #region Method Validate

        /// <summary>
        /// Throws on the first variable with a null value; names are not checked.
        /// </summary>
        public override void Validate()
        {
            foreach (var variablePair in Variables)
            {
                if (variablePair.Value == null)
                {
                    throw new Exception($"Null value is not allowed for variable '{variablePair.Key}'.");
                }
            }
        }

        #endregion Method Validate

        public override string ToStringValue(
            VariableDictionary variableDictionary,
            int variableSubstituteLevel,
            CancellationToken cancelToken)
        {
            // Level 0 leaves text as it is, level 1 substitutes once, and level 2 substitutes
            // twice; with a null dictionary, no substitution happens at any level.
            if (variableSubstituteLevel < 0 || variableSubstituteLevel > 2)
            {
                throw new ArgumentOutOfRangeException("variableSubstituteLevel");
            }

            var builder = new StringBuilder();
            foreach (var variablePair in Variables)
            {
                var variableName = variablePair.Key;
                var variableValue = variablePair.Value;
                if (variableDictionary != null && variableSubstituteLevel > 0)
                {
                    variableName = variableSubstituteLevel == 2
                        ? variableDictionary.SubstituteTwice(variableName)
                        : variableDictionary.Substitute(variableName);
                    variableValue = variableSubstituteLevel == 2
                        ? variableDictionary.SubstituteTwice(variableValue)
                        : variableDictionary.Substitute(variableValue);
                }

                // Pairs are joined with "&" after the first one. For example, a=1 and b=x y gives
                // "a=1&b=x+y", since encoding turns the space into "+".
                var format = (builder.Length == 0 ? "" : "&") + "{0}={1}";
                builder.AppendFormat(format, HttpUtility.UrlEncode(variableName), HttpUtility.UrlEncode(variableValue));
            }

            return builder.ToString();
        }

        #region Constructor

        public WebUrlDataSystem() => Variables = new SerializableStringDictionary();

        #endregion Constructor
    }
}
