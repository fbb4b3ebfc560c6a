/*
 * Builds a BarTender DbRecordSet from text and stores it in a named action variable, using a
 * text-file database connection described by ConnectionInfo. OnValidate checks that the
 * connection's primary data connection is a text file and that a variable name is set. OnRun takes
 * the text's local file path, or writes the text to a temporary UTF-16 file. It points the primary
 * connection string at that file, opens the record set and assigns its data set to the variable.
 * The temporary file is deleted afterwards. FieldVariables caches the table fields read from
 * ConnectionInfo, and the ConnectionInfo setter clears that cache when the value changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Seagull.BarTender.Integration;
using Seagull.BarTender.Integration.Actions;
using Seagull.BarTender.Integration.Forms;
using Seagull.Data;
using Seagull.Data.Core;
using Seagull.Data.TextFileClient;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Framework.Serialization;
using Seagull.Integrations.Integrations;
using Seagull.Integrations.Properties;
using Seagull.Repository.FileTargets;

namespace Seagull.Integrations.Actions
{
    /// <summary>
    /// Transforms text data from a record set or XML file to a valid BarTender DbRecordSet object.
    /// </summary>
    [Serializable]
    [XmlRoot("TransformTextToRecordSetAction")]
    public class TransformTextToRecordSetAction : IntegrationAction, IRecordSetFieldsProvider
    {
        private List<VariableInfo> _fieldVariables;

        /// <summary>
        /// Gets the list of fields currently assigned in the ConnectionInfo
        /// </summary>
        /// <value>
        /// The field variables.
        /// </value>
        [XmlIgnore]
        public List<VariableInfo> FieldVariables
        {
            get
            {
                // Computed lazily on first read; while ConnectionInfo is null or empty this
                // returns null rather than an empty list, and it keeps retrying on later reads.
                if (_fieldVariables == null && !string.IsNullOrEmpty(ConnectionInfo))
                {
                    _fieldVariables = SeagullDataHelper.GetTableFieldVariableList(ConnectionInfo);
                }
                return _fieldVariables;
            }
        }

        /// <summary>
        /// Call this method of the integration action to get its output variables, so that these variables can be displayed in the call wizard.
        /// </summary>
        /// <param name="unconditional">Whether output variable is unconditional. Some integration action can generate conditional output variable and we need to know it at the design time. </param>
        /// <returns>
        /// Returns an array of VariableInfo.
        /// </returns>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            // The unconditional flag is not used; the list holds one DbRecordSet entry when a
            // variable name is set and is empty otherwise.
            List<VariableInfo> variableInfoList = new List<VariableInfo>();

            var dbRecordSetVariableName = RecordSetVariableName;
            if (!string.IsNullOrEmpty(dbRecordSetVariableName))
                variableInfoList.Add(new VariableInfo(dbRecordSetVariableName, typeof(DbRecordSet), null));

            return variableInfoList;
        }
        protected override void OnValidate()
        {
            base.OnValidate();

            // Any failure parsing ConnectionInfo or resolving its primary connection ends in the
            // catch below.
            try
            {
                DatabaseSetupData dbSetupData = SeagullDataRecordSet.CreateDatabaseSetupData(ConnectionInfo);

                DatabaseErrorCode databaseErrorCode;
                string errorMessage;
                var primaryDataConnectionData = XmlSerializationUtility.GetDatabaseConnectionData(dbSetupData.GetPrimaryRecordSetData().Connection, dbSetupData.DatabaseConnections, string.Empty, out databaseErrorCode, out errorMessage);

                if (primaryDataConnectionData == null || primaryDataConnectionData.Type != ConnectionType.TextFile)
                    throw new InvalidIntegrationActionException(Resources.Msg_TextToRecordSetAction_NoTextDatabase, DisplayName);
            }
            catch (Exception ex)
            {
                // Only the no-text-database error from a non-blank ConnectionInfo passes through
                // unchanged; a blank ConnectionInfo or any other exception is reported as invalid
                // connection info.
                if (!string.IsNullOrWhiteSpace(ConnectionInfo) && ex is InvalidIntegrationActionException)
                    throw;
                throw new InvalidIntegrationActionException(Resources.Msg_TextToRecordSetAction_InvalidConnectionInfo, DisplayName);
            }

            // The variable name is checked only after the connection has passed.
            if (string.IsNullOrEmpty(RecordSetVariableName))
                throw new InvalidIntegrationActionException(Resources.Msg_TextToRecordSetAction_EmptyRecordSetVariableName, DisplayName);
        }
        ///<summary>
        ///Executes the integration action.
        ///</summary>
        ///<param name="actionContext">The actionContext.</param>
        ///<param name="actionCopy"></param>
        ///<returns>The action context.</returns>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionCopy)
        {
            var textToRecordSetAction = actionCopy as TransformTextToRecordSetAction;

            string textRecordSetFile = string.Empty;
            bool tempFileCreated = false;

            try
            {
                var dbSetupData = SeagullDataRecordSet.CreateDatabaseSetupData(ConnectionInfo);

                // useData is true when the text is not a file and has no inline value; the
                // connection is then opened exactly as configured, with no path rewrite.
                var useData = !(textToRecordSetAction.Text.DataSystem is FileDataSystem) && string.IsNullOrEmpty(textToRecordSetAction.Text.Value);

                if (textToRecordSetAction.Text != null && !useData)
                {
                    if (textToRecordSetAction.Text.DataSystem is FileDataSystem)
                    {
                        var fileDataSystem = textToRecordSetAction.Text.DataSystem as FileDataSystem;

                        // Only local files are read in place; a file on any other file system
                        // falls through and its content is copied to a temporary file below.
                        if (fileDataSystem.File.FileSystem is LocalFileSystem)
                        {
                            textRecordSetFile = actionContext.Variables.SubstituteTwice(fileDataSystem.File.Path);
                        }
                    }

                    // Reached for inline text or non-local files, whose resolved content is
                    // written to a temporary file the text-file driver can open.
                    if (string.IsNullOrEmpty(textRecordSetFile))
                    {
                        string textIn = textToRecordSetAction.Text.ToStringValue(actionContext.Variables, 2, CancelToken);
                        // Cancellation is checked after resolving the text so that no temporary
                        // file is created for a cancelled run.
                        ThrowIfCanceled();
                        try
                        {
                            textRecordSetFile = SaveToTemporaryFile(textIn);
                            // Set only after the write succeeds, so the finally block deletes
                            // files this method created, never a user's file.
                            tempFileCreated = true;
                        }
                        catch (Exception ex)
                        {
                            // Write failures are rethrown with the underlying exception message.
                            throw new InvalidIntegrationActionException(Resources.Msg_TextToRecrodSetAction_FailedReason, DisplayName, ex.Message);
                        }
                    }
                    if (!string.IsNullOrEmpty(textRecordSetFile))
                    {
                        DatabaseErrorCode databaseErrorCode;
                        string errorMessage;
                        var primaryDataConnectionData = XmlSerializationUtility.GetDatabaseConnectionData(dbSetupData.GetPrimaryRecordSetData().Connection, dbSetupData.DatabaseConnections, string.Empty, out databaseErrorCode, out errorMessage);
                        TextFileDbConnectionStringBuilder connectionStringBuilder = new TextFileDbConnectionStringBuilder(primaryDataConnectionData.ConnectionString);
                        // Only PathName is replaced; the other settings in the configured
                        // connection string, such as delimiters, stay as they were.
                        connectionStringBuilder.PathName = textRecordSetFile;
                        if (tempFileCreated)
                        {
                            // The temporary file was written with Encoding.Unicode, so the code
                            // page must match it; local files keep their configured code page.
                            connectionStringBuilder.CodePage = Encoding.Unicode.CodePage;
                        }
                        primaryDataConnectionData.ConnectionString = connectionStringBuilder.ConnectionString;
                    }
                }

                // Messages from the record set are forwarded to this action's WriteMessage with
                // the current context.
                using (SeagullDataRecordSet seagullDataRecordSet = new SeagullDataRecordSet(dbSetupData) { CancelToken = CancelToken, WriteMessageAction = new SeagullDataRecordSet.WriteMessageDelegate((level, format, args) => WriteMessage(actionContext, level, format, args)) })
                {
                    // An open failure is raised with the record set's own error message instead of
                    // yielding an empty variable.
                    if (seagullDataRecordSet.PrimaryRecordSet.HasError)
                        throw new InvalidIntegrationActionException(Resources.Msg_TextToRecrodSetAction_FailedReason, DisplayName, seagullDataRecordSet.PrimaryRecordSet.ErrorMessage);

                    if (!string.IsNullOrEmpty(textToRecordSetAction.RecordSetVariableName))
                        actionContext.Variables[textToRecordSetAction.RecordSetVariableName] = seagullDataRecordSet.GetDataSet();
                }
            }
            finally
            {
                // Runs on success, error or cancellation, so a temporary copy of the text does not
                // outlive the run.
                if (tempFileCreated && !string.IsNullOrEmpty(textRecordSetFile))
                    File.Delete(textRecordSetFile);
            }

            return base.OnRun(actionContext, actionCopy);
        }
        private string SaveToTemporaryFile(string textOut)
        {
            // GetTempFileName creates an empty file, so OpenOrCreate opens that existing file
            // rather than creating a new one.
            string filePath = Path.GetTempFileName();

            // Writing through a StreamWriter at position zero with Encoding.Unicode emits a UTF-16
            // byte order mark before the text.
            using (FileStream str = File.Open(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
            using (StreamWriter sw = new StreamWriter(str, Encoding.Unicode))
            {
                sw.Write(textOut);
            }

            return filePath;
        }

        #region Action properties
        /// <summary>
        /// Sets the defaults; "EventData" matches the DefaultValue attribute on
        /// RecordSetVariableName.
        /// </summary>
        public TransformTextToRecordSetAction()
        {
            ConnectionInfo = string.Empty;

            Text = new DataTarget()
            {
                Value = string.Empty
            };

            RecordSetVariableName = "EventData";
        }
        private SerializableString _connectionInfo;
        [DefaultValue("")]
        [XmlElement]
        public SerializableString ConnectionInfo
        {
            get { return _connectionInfo; }
            // The comparison ignores case, so changing only the casing, such as "abc" to "ABC",
            // stores nothing and keeps the cached field list.
            set
            {
                bool ignoreCase = true;
                if (string.Compare(value, _connectionInfo, ignoreCase) != 0)
                {
                    // Only reset field list if value changed
                    _connectionInfo = value;
                    // Clearing the cache makes the next FieldVariables read reload fields from the
                    // new connection.
                    _fieldVariables = null;
                }
            }
        }
        [XmlElement]
        public DataTarget Text { get; set; }
        /// <summary>
        /// Returns false when Text is null or when neither its data system nor its value needs
        /// serializing, so the element can be left out of the XML.
        /// </summary>
        private bool ShouldSerializeText()
        {
            return (Text != null && (Text.ShouldSerializeDataSystem() || Text.ShouldSerializeValue()));
        }
        [DefaultValue("EventData")]
        [XmlAttribute]
        public string RecordSetVariableName { get; set; }
        #endregion
    }
}
