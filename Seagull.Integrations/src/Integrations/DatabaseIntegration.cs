using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;

using Seagull.Framework.Serialization;
using Seagull.Framework.Extensions;
using Seagull.Support.Data;
using Seagull.Data.XmlSerialization;
using Seagull.Data.XmlSerialization.XmlSerializationUtility;
using Seagull.Framework.Collections;
using Seagull.Support.Collections.Generic;

using Seagull.Integrations.Properties;
using Seagull.Integrations.Support;

namespace Seagull.Integrations.Integrations
{
    /// <summary>
    /// Represents an Integration that triggers event based on the database changes.
    /// </summary>
    [XmlRoot("DatabaseIntegration")]
    [Serializable]
    public class DatabaseIntegration : Integration, IRecordSetFieldsProvider
    {
        /// <summary>
        /// This holds the cached field list. It is reset to null whenever ConnectionInfo changes to
        /// a value that differs regardless of case.
        /// </summary>
        private List<VariableInfo> _fieldVariables;
        private SerializableString _connectionInfo;


        #region Public Properties

        /// <summary>
        /// Gets the variable names in database record set, which could be extended with prefix.
        /// </summary>
        [XmlIgnore]
        public List<VariableInfo> FieldVariables
        {
            get
            {
                // The list is built lazily and stays null while ConnectionInfo is null or empty.
                if (this._fieldVariables == null && !string.IsNullOrEmpty(ConnectionInfo))
                {
                    this._fieldVariables = SeagullDataHelper.GetTableFieldVariableList(ConnectionInfo);
                }

                return this._fieldVariables;
            }
        }


        /// <summary>
        /// Gets the name of the variable which will contain the record set.
        /// </summary>
        [XmlIgnore]
        public string RecordSetVariableName
        {
            // This name must match the "EventData" variable registered in
            // GetBuiltInVariableInfoList and assigned in OnRun.
            get { return "EventData"; }
        }


        /// <summary>
        /// Gets the built in variable informations.
        /// </summary>
        /// <returns>The variable info list.</returns>
        public override List<VariableInfo> GetBuiltInVariableInfoList()
        {
            var variableList = base.GetBuiltInVariableInfoList();

            variableList.Add(new VariableInfo("DatabaseConnectionString", typeof (string), ""));
            variableList.Add(new VariableInfo("EventData", typeof (DbRecordSet)));

            // The list is sorted by ordinal-culture name comparison, so the two added variables
            // end up in sorted order among the base entries.
            variableList.Sort((VariableInfo info1, VariableInfo info2) => 
                { return info1.VariableName.CompareTo(info2.VariableName); });

            return variableList;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseIntegration"/> class.
        /// </summary>
        public DatabaseIntegration()
        {
            Name = Resources.DefaultValue_DatabaseIntegration_Name;
            // The default interval of 0 fails OnValidate, so a poll interval must be configured
            // before the integration can run.
            PollInterval = 0;
            this.DetectionMethod = new AllRecordsDbDetectionMethod();
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the connection information.
        /// </summary>
        /// <value>
        /// The connection information.
        /// </value>
        [XmlElement]
        [DefaultValue("")]
        public SerializableString ConnectionInfo
        {
            get
            {
                return this._connectionInfo;
            }

            set
            {
                const bool ignoreCase = true;
                // A change that differs only in case is ignored, so neither the stored value nor
                // the cached field list changes.
                if (string.Compare(value, this._connectionInfo, ignoreCase) != 0)
                {
                    this._connectionInfo = value;
                    this._fieldVariables = null;
                }
            }
        }


        /// <summary>
        /// Gets or sets the time lag between two consecutive poll.
        /// </summary>
        /// <value>
        /// The poll interval. The default is 0.
        /// </value>
        [XmlAttribute]
        [DefaultValue(0)]
        public int PollInterval { get; set; }


        /// <summary>
        /// Gets or sets the detection method instance
        /// </summary>
        /// <value>
        /// The detection method instance.
        /// </value>
        [XmlElement("DbDetectionMethod.FieldValueChanged", typeof(FieldValueChangeDbDetectionMethod))]
        [XmlElement("DbDetectionMethod.AllRecords", typeof(AllRecordsDbDetectionMethod))]
        [XmlElement("DbDetectionMethod.FieldIncreasing", typeof(FieldIncreasingDbDetectionMethod))]
        [XmlElement("DbDetectionMethod.FieldTimestamp", typeof(FieldTimestampDbDetectionMethod))]
        public DbDetectionMethod DetectionMethod { get; set; }

        /// <summary>
        /// Indicates whether to serialize the DetectionMethod member.
        /// </summary>
        /// <returns>true if serialize DetectionMethod; otherwise, false.</returns>
        public bool ShouldSerializeDetectionMethod()
        {
            // The default AllRecords method is omitted from the XML unless CopyToTable is set; any
            // other method is always written.
            var method = (this.DetectionMethod as AllRecordsDbDetectionMethod);

            // if the record does not need to copy to the table, don't serialize this method
            return (method == null || method.CopyToTable);
        }

        #endregion

        /// <summary>
        /// Runs integration.
        /// </summary>
        /// <param name="actionContext">The context.</param>
        /// <param name="integrationProperties">The property.</param>
        /// <returns>
        /// Result context.
        /// </returns>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction integrationProperties)
        {
            var property = integrationProperties as DatabaseIntegration;
            var stopwatch = new Stopwatch();

            // For the increasing and timestamp methods, the method saved in the property file
            // replaces the configured one. This happens only when the type and field name both
            // match, so the stored last value carries across restarts.
            if (property.PersistLastFieldValueNeeded)
            {
                var oldProperty = this.ReadPropertiesFromFile<DatabaseIntegration>();
                if (oldProperty != null)
                {
                    if (property.DetectionMethod.GetType() == oldProperty.DetectionMethod.GetType())
                    {
                        if (property.DetectionMethod.FieldName == oldProperty.DetectionMethod.FieldName)
                        {
                            property.DetectionMethod = oldProperty.DetectionMethod;
                        }
                    }
                }
            }


            while (KeepRunning)
            {
                stopwatch.Reset();

                // The connection info is resolved again on every poll, so changes to variables
                // take effect on the next cycle.
                DatabaseSetupData databaseSetupData = property.PrepareDatabaseSetupData(actionContext);
                actionContext.Variables["DatabaseConnectionString"] = Serializer.ToString(databaseSetupData);
                actionContext.Connections["Integration Connection"] = databaseSetupData;

                using (var recordSet = new SeagullDataRecordSet(databaseSetupData))
                {
                    recordSet.CancelToken = this.CancelToken;
                    recordSet.DetectionMethod = property.DetectionMethod;
                    recordSet.WriteMessageAction = (ActionMessageLevel level, string format, object[] args)
                        => { this.WriteMessage(actionContext, level, format, args); };

                    // The select statement is updated before the error check and before the
                    // records are read.
                    recordSet.UpdateSelectStatement();
                    if (recordSet.PrimaryRecordSet.HasError)
                    {
                        throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_RecordsetError,
                            DisplayName, recordSet.SelectCommandText, recordSet.PrimaryRecordSet.ErrorMessage);
                    }
                    var dbRecordSet = recordSet.GetDataSet();
                    if (dbRecordSet != null && dbRecordSet.Tables.Count > 0 && dbRecordSet.Tables[0].Rows.Count > 0)
                    {
                        // The property file is saved only when rows were returned, and this
                        // happens before the actions run.
                        if (property.PersistLastFieldValueNeeded)
                        {
                            if (!property.SavePropertiesToFile())
                            {
                                WriteMessage(actionContext, ActionMessageLevel.Warning,
                                             Resources.Msg_DatabaseIntegration_CannotSavePropertyFile,
                                             property.DefaultPropertyFilePath);
                            }
                        }


                        actionContext.Variables["EventData"] = dbRecordSet;
                        actionContext.Variables["EventDate"] = DateTime.Now.ToString("M/d/yyyy");
                        actionContext.Variables["EventTime"] = DateTime.Now.ToString("H:mm:ss");
                        ThrowIfCanceled();

                        var runSuccessfully = false;
                        try
                        {
                            // run actions
                            RunActions(actionContext.Clone());
                            runSuccessfully = this.Actions.RunSuccessfully;

                            // The records are updated only when the actions ran to completion, so
                            // failed or cancelled runs see the same rows again on the next poll.
                            if (this.Actions.Status == IntegrationActionStatus.RanToCompletion)
                            {
                                recordSet.UpdateRecords();
                            }
                        }
                        catch
                        {
                            runSuccessfully = false;
                            throw;
                        }
                        finally
                        {
                            IncreaseTriggerCount(runSuccessfully);
                        }
                    }
                }

                stopwatch.Stop();
                // The time spent polling counts against the interval. For example, with
                // PollInterval 5000 and a cycle that took 1200 ms, the loop waits 3800 ms. It
                // waits on the cancel handle, so cancellation ends the wait at once.
                var remainingTime = property.PollInterval - (int)stopwatch.ElapsedMilliseconds;
                if (remainingTime > 0 && KeepRunning)
                {
                    CancelToken.WaitHandle.WaitOne(remainingTime);
                }
                ThrowIfCanceled();
            }

            return base.OnRun(actionContext, integrationProperties);
        }


        /// <summary>
        /// Validates this instance.
        /// </summary>
        protected override void OnValidate()
        {
            base.OnValidate();

            // Connection info that still contains unresolved variables is checked only at run
            // time, after substitution.
            if (!DynamicConcurrentDictionary.HasUnresolvedVariables(this.ConnectionInfo))
            {
                if (String.IsNullOrWhiteSpace(ConnectionInfo))
                {
                    throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_NoConnectionInfo,
                                                                this.DisplayName);
                }

                PrepareDatabaseSetupData();
            }

            if (this.PollInterval <= 0)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_InvalidPollInterval,
                                                            this.DisplayName, PollInterval);
            }

            if (this.DetectionMethod == null)
            {
                throw new InvalidIntegrationActionException(
                    Resources.Msg_DatabaseIntegration_DetectionMethodIsNull, this.DisplayName);
            }

            // Every method other than AllRecords needs a field name to compare values against.
            if (!(this.DetectionMethod is AllRecordsDbDetectionMethod) 
                && string.IsNullOrEmpty(this.DetectionMethod.FieldName))
            {
                throw new InvalidIntegrationActionException(
                    Resources.Msg_DatabaseIntegration_DetectionFieldIsEmpty, this.DisplayName);
            }
        }


        private DatabaseSetupData PrepareDatabaseSetupData(ActionContext actionContext = null)
        {
            DatabaseSetupData dataSetupData = null;
            try
            {
                // With a context, the variables are substituted twice; without one, as in
                // OnValidate, the raw text is used.
                string connectionInfo = (actionContext == null ? 
                   	                  ConnectionInfo : actionContext.Variables.SubstituteTwice(ConnectionInfo));
                dataSetupData = SeagullDataRecordSet.CreateDatabaseSetupData(connectionInfo);
            }
            catch
            {                
            }

            if (dataSetupData == null || dataSetupData.RecordSets.Count < 1)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_InvalidConnectionInfo, ConnectionInfo);
            }

            // Exactly one record set is allowed, and it must not be a multi-record-set definition.
            if (dataSetupData.RecordSets.Count > 1 || dataSetupData.GetPrimaryRecordSetData() is MultiRecordSetData)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_DatabaseIntegration_MiltipleConnections, DisplayName);
            }

            return dataSetupData;
        }


        private bool PersistLastFieldValueNeeded
        {
            get
            {
                // Only these two methods track a last value that must survive a restart.
                return (this.DetectionMethod is FieldIncreasingDbDetectionMethod ||
                    this.DetectionMethod is FieldTimestampDbDetectionMethod);
            }
        }
	}


    /// <summary>
    /// Represents a detection method that detects based on the change of value.
    /// </summary>

    [Serializable]
    public class FieldValueChangeDbDetectionMethod : DbDetectionMethod
    {
        /// <summary>
        /// Gets or sets the detection value.
        /// </summary>
        /// <value>
        /// The detection value.
        /// </value>
        [XmlAttribute]
        [DefaultValue("")]
        public string Value { get; set; }


        /// <summary>
        /// Gets or sets the new value assigned after a matched row is detected.
        /// </summary>
        /// <value>
        /// The new value.
        /// </value>
        [XmlAttribute]
        [DefaultValue("")]
        public string NewValue { get; set; }


        /// <summary>
        /// Gets or sets a value indicating whether to update the field value after processing.
        /// </summary>
        /// <value>
        /// true if update field value after processing; otherwise, false.
        /// </value>
        [DefaultValue(false)]
        [XmlAttribute]
        public bool UpdateFieldAfterProcessing { get; set; }

        /// <summary>
        /// Indicates whether to serialize the NewValue member.
        /// </summary>
        /// <returns>true if serialize data; otherwise, false.</returns>
        public bool ShouldSerializeNewValue()
        {
            return this.UpdateFieldAfterProcessing;
        }


        /// <summary>
        /// Indicates whether a row value is matched.
        /// </summary>
        /// <returns>
        /// true if matched; otherwise, false.
        /// </returns>
        public override bool IsMatchRow(string fieldValue)
        {
            DateTime oldDateTime;
            DateTime newDateTime;
            if (DateTime.TryParse(Value, out oldDateTime) && DateTime.TryParse(fieldValue, out newDateTime))
            {
                // Date values are compared as dates, so two representations of the same
                // time match.
                return (oldDateTime == newDateTime);
            }

            return (fieldValue == Value);
        }
    }


    /// <summary>
    /// Represents a detection method that detects based on the increasing value.
    /// </summary>

    [Serializable]
    public class FieldIncreasingDbDetectionMethod : DbDetectionMethod
    {
        /// <summary>
        /// This is the largest value seen so far and is not serialized. It starts at 0, so if every
        /// field value is negative, UpdateDefaultLastValue still sets DefaultLastValue to 1.
        /// </summary>
        private int maxValue;


        /// <summary>
        /// Gets or sets the default last value used to compare the increasing field value.
        /// </summary>
        /// <value>
        /// The default last value.
        /// </value>
        [DefaultValue(0)]
        [XmlAttribute]
        public int DefaultLastValue { get; set; }


        /// <summary>
        /// Updates the default last value with LastValue.
        /// </summary>
        public override void UpdateDefaultLastValue()
        {
            if (this.maxValue >= this.DefaultLastValue)
            {
                // The next threshold is one above the largest value seen. If the largest is 41,
                // later scans match only values of 42 or more. A largest value of int.MaxValue
                // overflows here.
                this.DefaultLastValue = this.maxValue + 1;
            }
        }


        /// <summary>
        /// Indicates whether a field value is matched based on the condition of a DbDetectionMethod.
        /// </summary>
        /// <returns>
        /// true if matched; otherwise, false.
        /// </returns>
        public override bool IsMatchRow(string fieldString)
        {
            Int32 fieldValue;
            if (!Int32.TryParse(fieldString, out fieldValue))
            {
                // Text that is not an integer, or is null, never matches and does not affect the
                // largest value.
                return false;
            }

            if (fieldValue > this.maxValue)
            {
                this.maxValue = fieldValue;
            }

            // The largest value is tracked over every parsed row, not only the rows that match.
            return (fieldValue >= DefaultLastValue);
        }
    }


    /// <summary>
    /// Represents a detection method that detects based on the increasing time value.
    /// </summary>
    [Serializable]
    public class FieldTimestampDbDetectionMethod : DbDetectionMethod
    {
        private DateTime maxTimestamp = DateTime.MinValue;


        /// <summary>
        /// Initializes a new instance of the <see cref="FieldTimestampDbDetectionMethod"/> class.
        /// </summary>
        public FieldTimestampDbDetectionMethod()
        {
            // When DefaultLastValue is the default date it is left out of the XML, so every
            // parseable timestamp matches.
            this.DefaultLastValue = default(DateTime);
        }


        /// <summary>
        /// Gets or sets the default last value used to compare the timestamp.
        /// </summary>
        /// <value>
        /// The default last value.
        /// </value>
        [XmlAttribute]
        public DateTime DefaultLastValue { get; set; }

        /// <summary>
        /// Indicates whether to serialize the DefaultLastValue member.
        /// </summary>
        /// <returns>true if serialize DefaultLastValue; otherwise, false.</returns>
        public bool ShouldSerializeDefaultLastValue()
        {
            return this.DefaultLastValue != default(DateTime);
        }


        /// <summary>
        /// Updates the default last value with LastValue.
        /// </summary>
        public override void UpdateDefaultLastValue()
        {
            if (this.maxTimestamp >= this.DefaultLastValue)
            {
                // The threshold moves 1 ms past the latest timestamp seen. If the latest is
                // 10:00:00.000, only rows at 10:00:00.001 or later match afterwards.
                this.DefaultLastValue = this.maxTimestamp.AddMilliseconds(1);
            }
        }


        /// <summary>
        /// Indicates whether a field value is matched based on the condition of a DbDetectionMethod.
        /// </summary>
        /// <returns>
        /// true if matched; otherwise, false.
        /// </returns>
        public override bool IsMatchRow(string fieldString)
        {
            var fieldValue = DateTime.MinValue;
            // The timestamp is parsed with the current culture, and text that fails to parse never
            // matches.
            if (!DateTime.TryParse(fieldString, out fieldValue))
            {
                return false;
            }

            if (fieldValue > this.maxTimestamp)
            {
                this.maxTimestamp = fieldValue;
            }

            return (fieldValue >= this.DefaultLastValue);
        }
    }
}
