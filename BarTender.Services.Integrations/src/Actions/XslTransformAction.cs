/*
 * Defines two actions. One applies an XSL stylesheet to a source data target and stores the output
 * in a named variable. The other turns raw text into a record set using connection info and stores
 * it in a variable. Each sets its defaults in its constructor. Their ShouldSerialize methods leave
 * a data target out of the XML when none of its parts would be written.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Seagull;
using System.Xml;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Actions
{
	[System.Serializable]
    [XmlRoot("XslTransformAction")]
	public class XslTransformAction : IntegrationAction
	{
		public XslTransformAction()
		{
			this.InitializeProperties_XslTransformAction();
		}

		public void InitializeProperties_XslTransformAction()
		{
            this.TransformType = XslTransformType.Custom;
			this.Source = new DataTarget();
			this.XSL = new DataTarget();
            this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_XSLStyleSheetAction_Name;
            this.TypeName = MakeActionTypeName(this.Name);
			this.TransformOutputVariable = "EventData";
		}

		#region Properties

		[XmlElement]
		public DataTarget Source
		{
			get;
			set;
		}

		[XmlElement]
		public DataTarget XSL
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(XslTransformType.Custom)]
		public XslTransformType TransformType
		{
			get;
			set;
		}

		[XmlAttribute()]
        [DefaultValue("EventData")]
		public string TransformOutputVariable
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// Source is written when its data system, value or value bytes would be written, and is
		/// omitted otherwise. The method relies on Source holding an object, as the constructor
		/// ensures.
		/// </summary>
		public bool ShouldSerializeSource()
		{
			return Source.ShouldSerializeDataSystem()
				|| Source.ShouldSerializeValue()
				|| Source.ShouldSerializeValueBytes();
		}

		public bool ShouldSerializeXSL()
		{
			return XSL.ShouldSerializeDataSystem()
				|| XSL.ShouldSerializeValue()
				|| XSL.ShouldSerializeValueBytes();
		}
    }

	[System.Serializable]
	[XmlRoot("TransformTextToRecordSetAction")]
	public class TransformTextToRecordSetAction : IntegrationAction
	{
		public TransformTextToRecordSetAction()
		{
			this.ConnectionInfo = (Seagull.Framework.Serialization.SerializableString)"";
			
			this.Text = new DataTarget { Value = (Seagull.Framework.Serialization.SerializableString)"" };
			
			// Both actions default their output variable to "EventData", which matches the
			// DefaultValue, so that value is not written to XML.
			this.RecordSetVariableName = "EventData";
		}

		#region Properties
		[XmlElement]
		[DefaultValue("")]
		public Seagull.Framework.Serialization.SerializableString ConnectionInfo
		{
			get;
			set;
		}

		/// <summary>
		/// The raw text to parse.
		/// </summary>
		[XmlElement]
		public DataTarget Text
		{
			get;
			set;
		}

		/// <summary>
		/// The name of the variable that holds the record set once the
		/// transform is complete.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("EventData")]
		public string RecordSetVariableName
		{
			get;
			set;
		}
		#endregion

		/// <summary>
		/// A null Text, or one whose data system and value would both be skipped, is left out of
		/// the XML. Value bytes are not consulted here, unlike the XSL action's checks.
		/// </summary>
		private bool ShouldSerializeText()
		{
			return this.Text != null && (this.Text.ShouldSerializeDataSystem() || this.Text.ShouldSerializeValue());
		}
	}
}
