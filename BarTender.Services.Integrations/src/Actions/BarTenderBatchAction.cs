/*
 * Configures a print action driven by a batch XML data target. The constructor fills in defaults
 * for the print server, polling, retries, timeout, interactivity and response variable. Each
 * setting is written as an attribute, and BatchXml is written as a child element.
 */
using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Actions
{
	[System.Serializable]
    [XmlRoot("BarTenderBatchAction")]
	public class BarTenderBatchAction : PrintActionBase
	{
		public BarTenderBatchAction()
		{
			// Base-class constructors run before this body, so the defaults set here override any
			// values assigned by PrintActionBase or IntegrationAction.
			this.InitializeProperties_BarTenderBatchAction();
		}

		public void InitializeProperties_BarTenderBatchAction()
		{
			this.Asynchronous = false;
			
			this.PrintServer = string.Empty;
			
			this.CloseDocumentsAfterCompletion = true;
			
			this.PollingSleepTime = 1000;
			
			this.BatchXml = new DataTarget();

            this.BatchScriptTimeout = -1;

            this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_PrintBatchAction_Name;
            // TypeName is derived from the Name assigned just above, so the two assignments must
            // stay in this order.
            this.TypeName = MakeActionTypeName(this.Name);

            this.IsInteractive = false;
			
			this.ResendFailedJobs = true;
			
			this.MaximumRetriesOnEngineFailure = 1;
			
			this.PrintResponseVariable = "Response";
		}

		#pragma warning disable 0414
		private XmlDocument _doc = new XmlDocument();
		#pragma warning restore 0414

		#region Properties

		[XmlElement]
		public DataTarget BatchXml
		{
			get;
			set;
		}

        [XmlAttribute]
        [DefaultValue("")]
        public string PrintServer
        {
            get;
            set;
        }

		[XmlAttribute]
		[DefaultValue(false)]
		public bool Asynchronous
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue("Response")]
		public string PrintResponseVariable
		{
			get;
			set;
		}

		[DefaultValue(0)]
		[XmlAttribute]
        public int BatchScriptTimeout
		{
			get; set;
		}

        [DefaultValue(true)]
		[XmlAttribute]
		public bool CloseDocumentsAfterCompletion
		{
			get; set;
		}

		/// <summary>
		/// XmlSerializer omits an attribute whose value equals its DefaultValue. The constructor
		/// also sets 1000, so a missing PollingSleepTime attribute reads back as 1000.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(1000)]
		public int PollingSleepTime
		{
			get; set;
		}

		[DefaultValue(false)]
		[XmlAttribute]
		public bool IsInteractive
		{
			get; set;
		}

		[DefaultValue(1)]
		[XmlAttribute]
		public int MaximumRetriesOnEngineFailure
		{
			get; set;
		}

		[DefaultValue(true)]
		[XmlAttribute]
		public bool ResendFailedJobs
		{
			get; set;
		}
		#endregion
	}
}
