/*
 * Defines an action with no settings of its own; its constructor only assigns a default display
 * name from resources.
 */
using System;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Actions
{
	[System.Serializable]
    [XmlRoot("SetVariablesAction")]
	public class SetVariablesAction : IntegrationAction
	{
        public SetVariablesAction()
		{
            this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_SetVariableAction_Name;
		}
	}
}
