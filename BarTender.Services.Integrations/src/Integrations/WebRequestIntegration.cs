using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Actions;
using Seagull.Framework.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Integrations
{
	/// <summary>
	/// Integration that receives web requests on the specified port
	/// </summary>
	[Serializable]
	[XmlRoot("WebRequestIntegration")]
	public class WebRequestIntegration : Integration
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public WebRequestIntegration()
		{
			InitializeProperties_WebRequestIntegration();
		}


		/// <summary>
		/// Initialize this integration
		/// </summary>
		public void InitializeProperties_WebRequestIntegration()
		{
			// The service name holds the %IntegrationName% placeholder rather than a fixed name;
			// it matches the DefaultValue attribute, so it is left out of the XML while unchanged.
			ServiceName = "%IntegrationName%";
			Port = 80;
			ResponseAction = null;
			ResponseHeaders = new SerializableStringDictionary();
			ResponseFormat = ResponseFormat.Xml;
			// The response body comes from the variable named Response, giving the value
			// %Response%.
			ResponseData = new DataTarget { Value = string.Format("%{0}%", "Response") };
			ResponseWaitForCompletion = true;
			Authentication = WebRequestAuthenticationType.Anonymous;
			Name = Resources.DefaultValue_WebRequestIntegration_Name;
			// The type name is built from the default name, so it is fixed here and does not
			// follow later changes to Name.
			TypeName = MakeIntegrationTypeName(Name);
			SendResponseToClient = true;
		}


		/// <summary>
		/// HTTP port.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(80)]
		public int Port { get; set; }


		/// <summary>
		/// The general name for this integration's services
		/// </summary>
		[XmlAttribute]
		[DefaultValue("%IntegrationName%")]
		public string ServiceName { get; set; }


		/// <summary>
		/// The action group that processes the response
		/// </summary>
		[XmlElement]
		public ActionGroup ResponseAction { get; set; }


		/// <summary>
		/// Name-value pairs to include with the response.
		/// </summary>
		[XmlElement]
		public SerializableStringDictionary ResponseHeaders { get; set; }

		/// <summary>
		/// Response Format.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(ResponseFormat.Xml)]
		public ResponseFormat ResponseFormat { get; set; }

		/// <summary>
		/// Response Data.
		/// </summary>
		[XmlElement]
		public DataTarget ResponseData { get; set; }

		/// <summary>
		/// Wait for the response to complete before terminating the response?
		/// </summary>
		[XmlAttribute]
		[DefaultValue(true)]
		public bool ResponseWaitForCompletion { get; set; }

		/// <summary>
		/// Select the authentication method to grant/restrict web access to this source
		/// </summary>
		[XmlAttribute]
		[DefaultValue(WebRequestAuthenticationType.Anonymous)]
		public WebRequestAuthenticationType Authentication { get; set; }

		/// <summary>
		/// Whether to initiate contact with the client web browser upon completion of this integration.
		/// </summary>
		[DefaultValue(true)]
		[XmlAttribute]
		public bool SendResponseToClient { get; set; }
	}
}
