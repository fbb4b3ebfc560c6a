/*
 * Defines an integration action that copies a set of user-defined variables into the running
 * context's variables and lists those same variables, with their types and current values, as its
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Seagull.Integrations;

namespace Seagull.Integrations.Actions
{
    [Serializable]
    [XmlRoot("SetVariablesAction")]
    public class SetVariablesAction : IntegrationAction
    {
        /// <summary>
        /// Excluded from XML serialization; the setter converts the given object to the
        /// dictionary's type at run time through dynamic, so a value of another type fails at
        /// assignment.
        /// </summary>
        [XmlIgnore]
        public object Variables
        {
            get { return Private_VariableDictionary; }
            set { Private_VariableDictionary = (dynamic)value; }
        }

        protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
        {
            var actionProps = actionProperties as SetVariablesAction;
            // Merges from the dictionary on actionProperties, not on this instance, before the
            // base run.
            actionContext.Variables.MergeFrom(actionProps.Private_VariableDictionary);

            return base.OnRun(actionContext, actionProperties);
        }

        /// <summary>
        /// Each dictionary entry adds one output, and a null value gets a null type. The list, base
        /// entries included, is sorted by name with string.CompareTo, which is culture-sensitive.
        /// </summary>
        public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
        {
            List<VariableInfo> infoList = base.GetOutputVariableInfoList(false);

            foreach (string key in Private_VariableDictionary.Dictionary.Keys)
            {
                object value = Private_VariableDictionary[key];
                if (value != null)
                    infoList.Add(new VariableInfo(key, value.GetType(), value));
                else
                    infoList.Add(new VariableInfo(key, null, null));
            }

            infoList.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));

            return infoList;
        }

        public SetVariablesAction()
            : base()
        {
            this.Name = Seagull.Integrations.Properties.Resources.DefaultValue_SetVariableAction_Name;
        }
    }
}
