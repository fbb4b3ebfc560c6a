using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Actions
{
	/// <summary>
	/// Common result options for print actions; every flag defaults to false, so a false flag is
	/// omitted from the XML.
	/// </summary>
	[System.Serializable]
	public class PrintActionBase : IntegrationAction
    {
		public PrintActionBase()
		{
			this.InitializeProperties_PrintActionBase();
		}

		public void InitializeProperties_PrintActionBase()
		{
		}

		/// <summary>
		/// Represents whether the print data should be returned in the action result.
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		public bool ReturnPrintData
		{
			get;
			set;
		}

		/// <summary>
		/// Represents whether the print job summary should be returned in the action result.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool ReturnPrintSummary
		{
			get;
			set;
		}

		/// <summary>
		/// Represents whether the label data should be returned in the action result.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool ReturnLabelData
		{
			get;
			set;
		}

		/// <summary>
		/// Whether to include a checksum value along with the action result.
		/// </summary>
		[DefaultValue(false)]
		[XmlAttribute]
		public bool ReturnChecksum
		{
			get;
			set;
		}
	}
}
