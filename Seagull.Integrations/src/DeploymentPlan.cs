using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Seagull.Framework.Serialization;

namespace Seagull.Integrations
{
	/// <summary>
	///     Used to deploy multiple integrations.
	/// </summary>
	[Serializable]
	[XmlRoot("DeploymentPlan")]
	public class DeploymentPlan : IComparable<DeploymentPlan>
	{
		private static Seagull.Framework.Logging.Log _log = new Seagull.Framework.Logging.Log();

		/// <summary>
		///     Initializes a new instance of the <see cref="DeploymentPlan" /> class.
		/// </summary>
		public DeploymentPlan()
		{
			this.InitializeProperties_DeploymentPlan();
			// The GUID is set after InitializeProperties_DeploymentPlan, so every new plan gets a
			// fresh identity; a deserialized plan takes the GUID from the XML when one is present.
			this.GUID = Guid.NewGuid();
		}

		/// <summary>
		///     Returns the checksum of this object.
		/// </summary>
		public string Checksum
		{
			get
			{
				var hash = string.Empty;
				using (var md5 = MD5.Create())
				{
					// The hash covers the whole serialized plan, so changing any serialized
					// property, including GUID or PositionID, changes the checksum. The 16 MD5
					// bytes become 32 uppercase hex characters once the dashes from BitConverter
					// are removed.
					hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(Serializer.ToString(this)))).Replace("-", string.Empty);
				}

				return hash;
			}
		}

		/// <summary>
		///     Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[XmlElement]
		[DefaultValue("")]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the name of the deployment.
		/// </summary>
		/// <value>The name of the deployment.</value>
		[XmlElement]
		[DefaultValue("")]
		public string DeploymentName
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the GUID.
		/// </summary>
		/// <value>The GUID.</value>
		public Guid GUID
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the deployments.
		/// </summary>
		/// <value>The deployments.</value>
		[XmlArray("Deployments")]
		public List<IntegrationDeploymentSettings> Deployments
		{
			get;
			set;
		}

		/// <summary>
		///     Gets or sets the position ID.
		/// </summary>
		/// <value>The position ID.</value>
		[XmlElement]
		public int PositionID
		{
			get;
			set;
		}

		/// <summary>
		///     Initializes the properties.
		/// </summary>
		public void InitializeProperties_DeploymentPlan()
		{
			this.Name = string.Empty;
			this.DeploymentName = string.Empty;
			this.Deployments = new List<IntegrationDeploymentSettings>();
		}

		/// <summary>
		///     Loads the document.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <returns>The DeploymentPlan.</returns>
		public static DeploymentPlan LoadDocument(string filename)
		{
			if (string.IsNullOrEmpty(filename))
			{
				// Checked before File.Exists so that a null or empty name gives an
				// ArgumentException rather than a missing-file error.
				throw new ArgumentException("The argument filename must not be null or empty.");
			}

			string msg;
			if (!File.Exists(filename))
			{
				msg = string.Format(Properties.Resources.Msg_Configuration_FileDoesNotExist, filename);
				throw new FileNotFoundException(msg);
			}

			string xml;
			DeploymentPlan plan;
			string msg2;
			try
			{
				using (var reader = new StreamReader(filename))
				{
					xml = reader.ReadToEnd();
					plan = Serializer.FromString<DeploymentPlan>(xml);
					return plan;
				}
			}
			catch (Exception e)
			{
				msg2 = string.Format(Properties.Resources.Msg_DeploymentFile_UnableToLoadFile, filename, e.Message);
				throw new IntegrationFileException(msg2);
			}
		}

		/// <summary>
		///     Compares to plan.
		/// </summary>
		/// <param name="plan">The plan.</param>
		/// <returns>A 32-bit signed integer that indicates whether this instance precedes, follows, or appears in the same position in the sort order as the value parameter.</returns>
		public int CompareTo(DeploymentPlan plan)
		{
			// Orders plans by PositionID only, so two plans with equal PositionID compare as
			// equal. A null argument throws NullReferenceException.
			return this.PositionID.CompareTo(plan.PositionID);
		}
	}
}
