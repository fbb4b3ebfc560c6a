using System.IO;
using System.Xml.Serialization;
using Seagull.Data.ClientBase;

namespace Seagull.Data.SAPIDocFileClient
{
    /// <summary>
    ///     This class parses the SAP IDoc client Db attributes. These are everything between () in the application config file.
    /// </summary>
    public class SAPIDocProviderParametersStringBuilder : ClientConnectionStringBuilder
    {
        private static readonly string MasterSegmentNameKey = "masterSegmentName";

        private static readonly string IDocFields = "idocfields";

        public SAPIDocProviderParametersStringBuilder()
        {
            // ErrorCode starts as None, even before any validation has run.
            ErrorCode = SAPIDocAtrtibuteErrorCode.None;
        }

        public SAPIDocProviderParametersStringBuilder(string attributeString)
        {
            ErrorCode = SAPIDocAtrtibuteErrorCode.None;
            ConnectionString = attributeString;
        }

        /// <summary>
        ///     Gets or sets the master segment name. The mater segment name represents the top-most segment used for grouping in the
        ///     parser file.
        /// </summary>
        public string MasterSegmentName
        {
            get
            {
                if (ContainsKey(MasterSegmentNameKey))
                {
                    // A value of any non-string type reads as null here.
                    return this[MasterSegmentNameKey] as string;
                }
                return null;
            }
            set { this[MasterSegmentNameKey] = value; }
        }

        /// <summary>
        ///     Gets or sets the fields of interest in the IDoc.
        /// </summary>
        public string SAPIDocFieldsText
        {
            get
            {
                if (ContainsKey(IDocFields))
                {
                    return this[IDocFields] as string;
                }

                return null;
            }
            set { this[IDocFields] = value; }
        }

        /// <summary>
        ///     Gets or sets the SAP IDoc file Db fields.
        /// </summary>
        public SAPIDocFields SAPIDocFields
        {
            get
            {
                // The XML text is deserialized again on every get, so each call returns a new
                // object. Changes to that object are lost unless it is assigned back.
                var idocFields = SAPIDocFieldsText;
                if (string.IsNullOrWhiteSpace(idocFields))
                {
                    return null;
                }

                var reader = new StringReader(idocFields);
                var xmlSerializer = new XmlSerializer(typeof (SAPIDocFields));
                return xmlSerializer.Deserialize(reader) as SAPIDocFields;
            }

            set
            {
                if (value == null)
                {
                    // Null is stored as an empty string rather than as a removed key, and the
                    // getter reads that back as null.
                    SAPIDocFieldsText = "";
                    return;
                }

                var writer = new StringWriter();
                var xmlSerializer = new XmlSerializer(typeof (SAPIDocFields));
                xmlSerializer.Serialize(writer, value);
                this[IDocFields] = writer.ToString();
            }
        }

        /// <summary>
        /// Gets the error code for the SAP IDoc file DB string.
        /// </summary>
        public SAPIDocAtrtibuteErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// The caller should test this when their program is completely initialized.
        /// </summary>
        /// <returns>true if parsed attribute string conforms to syntax.</returns>
        public bool IsConnectionStringValid()
        {
            // Only emptiness and the presence of the master segment key are checked. Neither the
            // XML nor the segment name is checked for validity.
            if (string.IsNullOrEmpty(ConnectionString))
            {
                ErrorCode = SAPIDocAtrtibuteErrorCode.ConnectionStringEmpty;
                return false;
            }
            if (!ContainsKey(MasterSegmentNameKey))
            {
                ErrorCode = SAPIDocAtrtibuteErrorCode.MasterSegmentNameMissing;
                return false;
            }

            ErrorCode = SAPIDocAtrtibuteErrorCode.None;
            return true;
        }

        /// <summary>
        /// The set of error classifications available from the fluent attribute string builder.
        /// </summary>
        public enum SAPIDocAtrtibuteErrorCode
        {
            /// <summary>
            /// Unkown error.
            /// </summary>
            Unknown,

            /// <summary>
            /// No error.
            /// </summary>
            None,

            /// <summary>
            /// No connection string is defined.
            /// </summary>
            ConnectionStringEmpty,

            /// <summary>
            /// The master segment name is missing.
            /// </summary>
            MasterSegmentNameMissing
        }
    }
}
