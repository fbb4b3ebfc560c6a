/*
 * Runs the group's child actions once for each row of the first table of a record set, and
 * publishes that row's column values as variables before each pass. The record set is either a
 * literal DbRecordSet or a DataTarget. A DataTarget's value may name a %variable% that holds a
 * DbRecordSet, or it may be substituted and parsed as XML at run time. At design time, the output
 * variable list walks up the enclosing groups to find providers bound to the same record set
 * variable, and renames their field variables with the prefix and postfix. WriteMore and ReadMore
 * store the record set either as raw record set XML or as a serialized DataTarget element.
 */
namespace Seagull.Integrations.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.Serialization;
    using Seagull.Framework.Serialization;
    using Seagull.Integrations.Properties;
    using Seagull.Data.Core;

    [Serializable]
    [XmlRoot("ForEachDatabaseRecordAction")]
    public class ForEachDatabaseRecordAction : ActionGroup
    {
        private const string RecordSetTag = "RecordSet";
        private const string RecordSetSourceTag = "RecordSet.DataTarget";
        private const string FieldVariableNamePrefixTag = "FieldVariableNamePrefix";
        private const string FieldVariableNamePostfixTag = "FieldVariableNamePostfix";

        /// <summary>
        /// Holds either a DbRecordSet or a DataTarget; the RecordSet setter rejects anything else.
        /// </summary>
        [XmlElement]
        private object _recordset;

        /// <summary>
        /// The group itself is the container for the per-record child actions.
        /// </summary>
        [XmlIgnore]
        public ActionGroup Actions
        {
            get
            {
                return this;
            }
        }

        protected override void OnValidate()
        {
            base.OnValidate();

            if (RecordSet == null)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_ForEachDBRecordAction_NullRecordSet, DisplayName);
            }
        }

        /// <summary>
        /// Walks from this action up through each enclosing ActionGroup, gathering output variables
        /// of the actions that precede the current child at every level; returns null instead of an
        /// empty list.
        /// </summary>
        public override List<VariableInfo> GetInputVariableInfoList()
        {
            List<VariableInfo> variableList = new List<VariableInfo>();

            IntegrationAction child = this;
            ActionGroup parent;
            while (child.Parent is ActionGroup)
            {
                parent = child.Parent as ActionGroup;
                CollectPreviousActionOutputVariables(parent, child, variableList);
                child = parent;
            }

            return variableList.Count > 0 ? variableList : null;
        }

        /// <summary>
        /// Adds record set field variables found at every ancestor level to the base outputs, then
        /// adds CurrentRecord, which at run time holds a record set built from the current row.
        /// </summary>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            List<VariableInfo> variableList = base.GetOutputVariableInfoList(unconditional);

            IntegrationAction child = this;
            ActionGroup parent;
            while (child.Parent is ActionGroup)
            {
                parent = child.Parent as ActionGroup;
                CollectRecordSetFieldVariables(parent, child, variableList);
                child = parent;
            }

            variableList.Add(new VariableInfo("CurrentRecord", typeof(DbRecordSet), (Func<object>)null));

            return variableList;
        }

        /// <summary>
        /// Only groups that run once contribute. The parent and the group itself are checked as
        /// providers first, then children are scanned in order until currentAction is reached. For
        /// example, in a group [A, B(provider), this], B's fields are collected, but a provider
        /// placed after this is not.
        /// </summary>
        protected void CollectRecordSetFieldVariables(ActionGroup actionGroup, IntegrationAction currentAction, List<VariableInfo> variableList)
        {
            if (actionGroup.RunMethod != RunMethodOption.RunOnce)
            {
                return;
            }

            if (actionGroup.Parent is IRecordSetFieldsProvider)
            {
                UnionVariableList(GetRecordSetFieldVariableList(actionGroup.Parent as IRecordSetFieldsProvider), variableList);
            }

            if (actionGroup is IRecordSetFieldsProvider)
            {
                UnionVariableList(GetRecordSetFieldVariableList(actionGroup as IRecordSetFieldsProvider), variableList);
            }

            for (int i = 0; i < actionGroup.Count; i++)
            {
                if (actionGroup[i] == currentAction)
                {
                    return;
                }

                if (actionGroup[i] is ActionGroup)
                {
                    // Passing null means the nested loop never meets currentAction, so every child
                    // of the nested group is examined.
                    CollectRecordSetFieldVariables(actionGroup[i] as ActionGroup, null, variableList);
                }
                else if (actionGroup[i] is IRecordSetFieldsProvider)
                {
                    UnionVariableList(GetRecordSetFieldVariableList(actionGroup[i] as IRecordSetFieldsProvider), variableList);
                }
            }
        }

        /// <summary>
        /// Settings are read from the run copy. A record set with no tables or no rows only logs a
        /// warning and returns the context unchanged. When there are extra tables, only the first
        /// is iterated.
        /// </summary>
        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionCopy)
        {
            ForEachDatabaseRecordAction forEachDatabaseRecordAction = actionCopy as ForEachDatabaseRecordAction;

            DbRecordSet recordSet = forEachDatabaseRecordAction.PrepareRecordSet(actionContext);
            if (recordSet == null)
            {
                throw new InvalidIntegrationActionException(Resources.Msg_ForEachDBRecordAction_InvalidRecordSet, DisplayName);
            }

            if (recordSet.Tables.Count == 0 || recordSet.Tables[0].Rows.Count == 0)
            {
                WriteMessage(actionContext, ActionMessageLevel.Warning, Resources.Msg_ForEachDBRecordAction_EmptyRecordSet, DisplayName);
                return actionContext;
            }
            if (recordSet.Tables.Count > 1)
            {
                WriteMessage(actionContext, ActionMessageLevel.Warning, Resources.Msg_ForEachDBRecordAction_WarningMoreThanOneTables, DisplayName);
            }

            int recordCount = recordSet.Tables[0].Rows.Count;
            actionContext.Variables["RecordCount"] = recordCount;

            // Substituted once per run, so the prefix and postfix may contain variable references.
            string fieldVariableNamePrefix = actionContext.Variables.SubstituteTwice(forEachDatabaseRecordAction.FieldVariableNamePrefix);
            string fieldVariableNamePostfix = actionContext.Variables.SubstituteTwice(forEachDatabaseRecordAction.FieldVariableNamePostfix);

            for (int i = 0; i < recordCount; i++)
            {
                DataRow row = recordSet.Tables[0].Rows[i];

                foreach (DataColumn column in recordSet.Tables[0].Columns)
                {
                    // Whitespace is stripped from the whole combined name. For example, prefix
                    // "db_" and column "First Name" give "db_FirstName".
                    string key = Regex.Replace(string.Format("{0}{1}{2}", fieldVariableNamePrefix, column.ColumnName, fieldVariableNamePostfix), @"\s", "");
                    actionContext.Variables[key] = row[column];
                }

                // CurrentRecord receives a clone of the record set with this row imported into its
                // first table.
                DbRecordSet sameStructureRecordSet = recordSet.Clone();
                sameStructureRecordSet.Tables[0].ImportRow(row);
                actionContext.Variables["CurrentRecord"] = sameStructureRecordSet;

                // Cancellation is checked before each row's children run. MergeFrom folds their
                // results back, so variables they set are visible on the next row and in the
                // returned context.
                ThrowIfCanceled();
                ActionContext result = base.OnRun(actionContext, forEachDatabaseRecordAction);
                actionContext.MergeFrom(result);
            }

            return actionContext;
        }

        /// <summary>
        /// A literal DbRecordSet is returned as the same instance. For a DataTarget whose value is
        /// exactly %name%, and whose variable holds a DbRecordSet, that object is used directly.
        /// Otherwise the value is substituted twice and parsed as record set XML, and any parse
        /// failure yields null, which OnRun turns into an exception.
        /// </summary>
        private DbRecordSet PrepareRecordSet(ActionContext actionContext)
        {
            if (RecordSet is DbRecordSet)
            {
                return (DbRecordSet)RecordSet;
            }

            if (RecordSet is DataTarget)
            {
                DataTarget dataTarget = (DataTarget)RecordSet;

                string dataTargetValue = (string)dataTarget.Value;
                // Matches only a single %name% token spanning the whole string with no inner
                // percent signs, so "%a%b%" does not match.
                Regex regex = new Regex(@"^(%)([^%]+)(%)$");
                Match match = regex.Match(dataTargetValue);
                if (match.Success)
                {
                    string variableName = match.Groups[2].Value;
                    if (actionContext.Variables.Contains(variableName) && (actionContext.Variables[variableName] is DbRecordSet))
                    {
                        return (DbRecordSet)actionContext.Variables[variableName];
                    }
                }

                try
                {
                    return DbRecordSet.FromXML(actionContext.Variables.SubstituteTwice(dataTargetValue));
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Field variables are taken only from providers bound to the same record set variable name
        /// as this action; otherwise null is handed to UnionVariableList. The unsubstituted prefix
        /// and postfix are used here, with the same whitespace stripping as at run time.
        /// </summary>
        private List<VariableInfo> GetRecordSetFieldVariableList(IRecordSetFieldsProvider provider)
        {
            if (provider.RecordSetVariableName == GetRecordSetVariableName() && provider.FieldVariables != null)
            {
                List<VariableInfo> fieldVariables = new List<VariableInfo>();
                provider.FieldVariables.ForEach(x =>
                {
                    string fieldVariableName = Regex.Replace(string.Format("{0}{1}{2}", FieldVariableNamePrefix, x.VariableName, FieldVariableNamePostfix), @"\s", "");
                    fieldVariables.Add(new VariableInfo(fieldVariableName, x.VariableType, x.SampleValue));
                });

                return fieldVariables;
            }

            return null;
        }

        /// <summary>
        /// Returns the variable name inside a %name% DataTarget value, and String.Empty for a
        /// literal record set or any other value.
        /// </summary>
        private string GetRecordSetVariableName()
        {
            if (RecordSet is DataTarget)
            {
                DataTarget dataTarget = (DataTarget)RecordSet;

                string dataTargetValue = (string)dataTarget.Value;
                Regex regex = new Regex(@"^(%)([^%]+)(%)$");
                Match match = regex.Match(dataTargetValue);
                if (match.Success)
                {
                    return match.Groups[2].Value;
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Element names match RecordSetTag and RecordSetSourceTag, mirroring WriteMore. Other
        /// elements are left alone, and false is returned in every case.
        /// </summary>
        protected override bool ReadMore(XmlReader reader)
        {
            switch (reader.Name)
            {
                case "RecordSet":
                    string xml = reader.ReadInnerXml();
                    RecordSet = DbRecordSet.FromXML(xml);
                    break;
                case "RecordSet.DataTarget":
                    XmlSerializer xmlSerializer = Serializer.GetXmlSerializer(typeof(DataTarget), RecordSetSourceTag);
                    RecordSet = xmlSerializer.Deserialize(reader);
                    break;
                default:
                    break;
            }

            return false;
        }

        [XmlAttribute]
        [DefaultValue("")]
        public string FieldVariableNamePrefix
        {
            get;
            set;
        }

        [XmlAttribute]
        [DefaultValue("")]
        public string FieldVariableNamePostfix
        {
            get;
            set;
        }

        /// <summary>
        /// Assigning null, or anything that is neither a DbRecordSet nor a DataTarget, throws
        /// InvalidOperationException.
        /// </summary>
        public object RecordSet
        {
            get
            {
                return _recordset;
            }
            set
            {
                if (!(value is DbRecordSet) && !(value is DataTarget))
                {
                    throw new InvalidOperationException();
                }
                _recordset = value;
            }
        }

        /// <summary>
        /// Starting with a new literal DbRecordSet means RecordSet is set right after construction.
        /// </summary>
        public ForEachDatabaseRecordAction()
            : base()
        {
            Name = Resources.DefaultValue_ForEachDatabaseRecordAction_Name;

            RecordSet = new DbRecordSet();
        }

        /// <summary>
        /// A literal record set is written as unescaped XML inside a RecordSet element. A
        /// DataTarget is serialized under the RecordSet.DataTarget root so ReadMore can recognize
        /// it.
        /// </summary>
        protected override void WriteMore(XmlWriter writer)
        {
            if (RecordSet is DbRecordSet)
            {
                writer.WriteStartElement(RecordSetTag);
                writer.WriteRaw(((DbRecordSet)RecordSet).ToXML());
                writer.WriteEndElement();
            }
            else if (RecordSet is DataTarget)
            {
                XmlSerializer xs = Seagull.Framework.Serialization.Serializer.GetXmlSerializer(typeof(DataTarget), RecordSetSourceTag);
                XmlSerializerNamespaces xml = new XmlSerializerNamespaces();
                // An empty prefix-to-namespace mapping stops XmlSerializer from emitting the
                // default xsi and xsd namespace declarations.
                xml.Add("", "");
                xs.Serialize(writer, RecordSet, xml);
            }
        }

        protected override void OnSerializeReadDerivedXmlAttributes(System.Xml.XmlReader reader)
        {
            // Missing attributes read back as empty strings, matching the DefaultValue("")
            // declared on both properties.
            FieldVariableNamePrefix = reader.GetAttribute(FieldVariableNamePrefixTag) ?? String.Empty;
            FieldVariableNamePostfix = reader.GetAttribute(FieldVariableNamePostfixTag) ?? String.Empty;
        }

        protected override void OnSerializeWriteDerivedXmlAttributes(System.Xml.XmlWriter writer)
        {
            // Empty values are omitted, and reading restores them as empty strings.
            if (!String.IsNullOrEmpty(FieldVariableNamePrefix))
            {
                writer.WriteAttributeString(FieldVariableNamePrefixTag, FieldVariableNamePrefix);
            }
            if (!String.IsNullOrEmpty(FieldVariableNamePostfix))
            {
                writer.WriteAttributeString(FieldVariableNamePostfixTag, FieldVariableNamePostfix);
            }
        }
    }
}
