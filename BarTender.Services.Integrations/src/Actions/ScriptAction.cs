/*
 * Describes an action that runs a .NET script held in a data target, in VB by default. Extra
 * namespaces and reference assemblies are written as Namespace and ReferenceAssembly items inside
 * Namespaces and ReferenceAssemblies elements.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
	[System.Serializable]
	[XmlRoot("ScriptAction")]
	public class ScriptAction : IntegrationAction
	{
		public ScriptAction()
		{
			this.InitializeProperties_ScriptAction();
		}

		public void InitializeProperties_ScriptAction()
		{
			this.Script = new DataTarget();
			this.Type = DotNetScriptType.VB;
			this.AdditionalNamespaces = new List<string>();
			this.AdditionalReferenceAssemblies = new List<string>();

			this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_ScriptAction_Name;
			// TypeName is derived from the Name assigned just above, so these two lines must keep
			// this order.
			this.TypeName = MakeActionTypeName(this.Name);
		}

		[XmlElement]
		public DataTarget Script
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(DotNetScriptType.VB)]
		public DotNetScriptType Type
		{
			get;
			set;
		}

		[XmlArrayItem("Namespace")]
		[XmlArray("Namespaces")]
		public List<string> AdditionalNamespaces
		{
			get;
			set;
		}

		[XmlArrayItem("ReferenceAssembly")]
		[XmlArray("ReferenceAssemblies")]
		public List<string> AdditionalReferenceAssemblies
		{
			get;
			set;
		}
	}
}
