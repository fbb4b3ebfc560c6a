using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Windows.Forms;
using System.Xml;
using System.Linq;

using Seagull.Framework;
using Seagull.Framework.XML;
using Seagull.Security.Interop;
using Seagull.Security;

namespace Seagull.Security
{
	/// <summary>
	/// This class allows manipulation of the data in the ProgramData\Seagull\BarTender Band 4\Seagull Security.xml file
	/// WARNING: Since it uses so many enum types, this class must be able to handle documents that were written by a later version of BarTender.
	/// </summary>
	public class SecurityXmlDoc
	{
		SecurityElement _securityElement; // Not null.
		SecurityStorageElement _securityStorageElement; // Not null.
		SecurityOptionsElement _securityOptionsElement; // Not null.
		Dictionary<string, UserRightElement> _userRightElements; // Not null.
		Dictionary<SecurityApplication, ApplicationElement> _applications; // Not null.
		Dictionary<SecurityApplication, ApplicationLoggingElement> _loggingElements; // Not null.
		Dictionary<SecurityApplication, ApplicationSignatureElement> _digitalSignatureElements; // Not null.

		public List<EncryptionKeyElement> EncryptionKeys; // Not null.

		public bool EncryptWhenSaving; // If this is set to false, then encrypt files only if the file already has been encrypted with the active key. The Security file encrypts itself if it is active, and leaves itself unencrypted otherwise.
		public bool LoadedXML; // If this is true, then the document has been initialized from a load of the Extended Settings node of the Security.xml file.  If this is false, then the document has been initialized with the default settings that need to be written as a new Security.xml file.

		/// <summary>
		/// Create a SecurityXmlDoc object initialized with default values.
		/// </summary>
		/// <remarks>
		/// NOTE: After construction, this object does not represent the current data in XML format until Write or Serialize is called. Call LoadFile, LoadXml or Load to load an existing server setting xml file.
		/// </remarks>
		public SecurityXmlDoc()
		{
			// Clear any information already inside the Security XML document. This sets default values to all the settings in the XML document.
			Clean();
		}

		/// <summary>
		/// Returns a separate copy of this object, read back from what Serialize writes.
		/// </summary>
		/// <returns>SecurityXmlDoc</returns>
		public SecurityXmlDoc Clone()
		{
			SecurityXmlDoc copy = new SecurityXmlDoc();
			copy.Load(Serialize());
			copy.LoadedXML = LoadedXML;
			return copy;
		}

		/// <summary>
		/// Load the contents of xmlString into this Security.xml document object.
		/// </summary>
		/// <param name="xmlString"></param>
		/// <returns>Returns true is Loaded successfully. Returns false and cleans the object to the default state if there was an error.</returns>
		public bool Load(string xmlString)
		{
			XmlDocument doc = new SafeXmlDocument();
			try
			{
				doc.LoadXml(xmlString);
				return LoadXml(doc);
			}
			catch (Exception)
			{
				Clean();
				return false;
			}
		}

		internal static SecurityApplication ParseSecurityApplication(XmlNode node, string attribute = "Application")
		{
			try
			{
				// Names are parsed against HistoricSecurityApplications and then cast to
				// SecurityApplication, so a name is accepted only if that enum has it. A missing
				// attribute or an unknown name, such as one written by a later version, throws and
				// ends up as None.
				return (SecurityApplication)Enum.Parse(typeof(HistoricSecurityApplications), node.Attributes[attribute].Value);
			}
			catch
			{
				// None tells callers to skip the node rather than fail the whole load.
				return SecurityApplication.None;
			}
		}

		void ProcessApplicationElements<T>(
			Dictionary<SecurityApplication, T> output,
			XmlNodeList nodes,
			Func<XmlNode, SecurityApplication, T> create,
			string attribute = "Application")
		{
			foreach (XmlNode node in nodes)
			{
				try
				{
					SecurityApplication application = ParseSecurityApplication(node, attribute);

					if (application != SecurityApplication.None)
					{
						// If the same application appears twice, the later node wins. Applications
						// not in the file keep the defaults that Clean created.
						output[application] = create(node, application);
					}
				}
				catch
				{
				}
			}
		}

		bool LoadXml(XmlDocument doc)
		{
			// Starting from defaults means anything absent from the file keeps its stock value.
			Clean();

			XmlNode topNode = doc.DocumentElement;

			if (Licensing.IsFeatureLicensed(Licensing.SecurityFeature.Encryption))
			{
				// See if we need to encrypt files when saving.
				XmlNodeList activeKeys = topNode.SelectNodes("/Security/Encryption/EncryptionKey[@IsActiveKey = \"True\"]");
				// No keys have been added yet, so returning here leaves the object in its default
				// state.
				if (activeKeys.Count > 1) // There can only be one active key.
				{
					return false;
				}

				if (topNode.SelectNodes("/Security/Encryption[@EncryptWhenSaving = \"True\"]").Count > 0)
				{
					if (activeKeys.Count != 1) // Since EncryptWhenSaving is true, there must be exactly one active key.
					{
						return false;
					}
					// Set only after the single-active-key check passes.
					EncryptWhenSaving = true;
				}

				// Read in all the encryption keys.
				XmlNodeList encryptionKeys = topNode.SelectNodes("/Security/Encryption/EncryptionKey");
				foreach (XmlNode node in encryptionKeys)
				{
					EncryptionKeys.Add(new EncryptionKeyElement(node));
				}
			}

			XmlNodeList security = topNode.SelectNodes("/Security");
			XmlNodeList securityStorage = topNode.SelectNodes("/Security/SecurityStorage");
			XmlNodeList securityOptions = topNode.SelectNodes("/Security/SecurityOptions");

			// Ensure we have the expected collections each with a single element.
			if (security.Count != 1
				|| securityStorage.Count != 1
				|| securityOptions.Count != 1)
			{
				// Clean is needed here because encryption keys and EncryptWhenSaving may already
				// have been filled in above.
				Clean();
				return false;
			}

			_securityElement = new SecurityElement(security[0]);
			_securityStorageElement = new SecurityStorageElement(securityStorage[0]);
			_securityOptionsElement = new SecurityOptionsElement(securityOptions[0]);

			ProcessApplicationElements(
				_applications,
				topNode.SelectNodes("/Security/Applications/Application[@Name]"),
				(node, app) => new ApplicationElement(node),
				"Name");

			ProcessApplicationElements(
				_loggingElements,
				topNode.SelectNodes("/Security/Logging/ApplicationLogging[@Application]"),
				(node, app) => new ApplicationLoggingElement(node, app));

			ProcessApplicationElements(
				_digitalSignatureElements,
				topNode.SelectNodes("/Security/ElectronicSignatures/ApplicationSignature[@Application]"),
				(node, app) => new ApplicationSignatureElement(node, app));

			// Build the user array to reflect the domain accounts that will be used.
			// NOTE: Don't delete stale user accounts in this method. Use DeleteStaleAccounts instead when necessary since this method may be called on a machine that doesn't have access to the accounts.
			foreach (AccountType accountType in Enum.GetValues(typeof(AccountType)))
			{
				// Each AccountType is read from its own element name. If a SID appears more than
				// once, the last node wins. A node without a SID throws and is skipped.
				foreach (XmlNode node in topNode.SelectNodes("/Security/UserRights/" + accountType.ToString()))
				{
					try
					{
						string sid = node.Attributes["SID"].Value;
						_userRightElements[sid] = new UserRightElement(node, accountType);
					}
					catch
					{

					}
				}
			}

			// Perform any upgrades
			switch (_securityElement.Version)
			{
				// Upgrades run after user rights are read because they change each user's Allow
				// and Deny bits. Users read after this point would miss the upgrade.
				case "9.1":
					UpgradeFrom91();
					break;

				case "9.2":
				case "9.3":
					UpgradeFrom93();
					break;

				case "9.4":
					UpgradeFrom94();
					break;

				case "10.0":
					UpgradeFrom100();
					break;

				case "10.1":
					UpgradeFrom101();
					break;
			}

			// Set only on a successful load. Every failure path returns false with LoadedXML left
			// false.
			LoadedXML = true;

			return true;
		}

		/// <summary>
		/// Clears all Security.xml settings in this object and sets default stock values. Clean does not modify any files.
		/// </summary>
		void Clean()
		{
			_securityElement = new SecurityElement();
			_securityStorageElement = new SecurityStorageElement();
			_securityOptionsElement = new SecurityOptionsElement();
			_userRightElements = new Dictionary<string, UserRightElement>();
			_applications = new Dictionary<SecurityApplication, ApplicationElement>();
			_loggingElements = new Dictionary<SecurityApplication, ApplicationLoggingElement>();
			_digitalSignatureElements = new Dictionary<SecurityApplication, ApplicationSignatureElement>();
			EncryptionKeys = new List<EncryptionKeyElement>();
			EncryptWhenSaving = false;
			LoadedXML = false;

			// Every SecurityApplication value gets default application, logging and signature
			// entries, so lookups by application find an entry even when a file leaves one out.
			foreach (SecurityApplication application in Enum.GetValues(typeof(SecurityApplication)))
			{
				_applications[application] = new ApplicationElement(application);
				_loggingElements[application] = new ApplicationLoggingElement(application);
				_digitalSignatureElements[application] = new ApplicationSignatureElement(application);
			}
		}

		static void AddElements<A, B>(
			XmlDocument doc,
			XmlElement root,
			Func<B, XmlElement> toXml,
			string name,
			Dictionary<A, B> elements)
		{
			// The wrapper element is always written, even when the dictionary is empty.
			var e = doc.CreateElement(name);

			foreach (B element in elements.Values)
			{
				e.AppendChild(toXml(element));
			}

			root.AppendChild(e);
		}
 
		public string Serialize(bool includeEncryptionKey = true)
		{
			XmlDocument doc = new XmlDocument();

			XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
			doc.AppendChild(xmldecl);

			XmlElement security = _securityElement.ToXml(doc);
			security.AppendChild(_securityStorageElement.ToXml(doc));
			security.AppendChild(_securityOptionsElement.ToXml(doc));

			// Entries are written in the order of the dictionary's enumeration.
			AddElements(doc, security, i => i.ToXml(doc), "Applications", _applications);
			AddElements(doc, security, i => i.ToXml(doc), "UserRights", _userRightElements);
			AddElements(doc, security, i => i.ToXml(doc), "Logging", _loggingElements);
			AddElements(doc, security, i => i.ToXml(doc), "ElectronicSignatures", _digitalSignatureElements);

			// With includeEncryptionKey false, or without the encryption license, the whole
			// Encryption element is left out, including EncryptWhenSaving.
			if (includeEncryptionKey
				&& Licensing.IsFeatureLicensed(Licensing.SecurityFeature.Encryption))
			{
				XmlElement encryption = doc.CreateElement("Encryption");
				encryption.SetAttribute("EncryptWhenSaving", EncryptWhenSaving.ToString());

				foreach (var key in EncryptionKeys)
				{
					encryption.AppendChild(key.ToXml(doc));
				}

				security.AppendChild(encryption);
			}

			// The root is appended only after all its children are built. The XML declaration must
			// come first.
			doc.AppendChild(security);

			using (UTF8Writer writer = new UTF8Writer())
			{
				using (XmlTextWriter tw = new XmlTextWriter(writer))
				{
					tw.Formatting = Formatting.Indented;
					// Indentation is three spaces per level.
					tw.Indentation = 3;

					doc.Save(tw);

					return writer.ToString();
				}
			}
		}

		void UpgradeFrom91()
		{
			// Add BatchMaker application and copy permissions from BarTender.
			Upgrade_NewApplication(SecurityApplication.BatchMaker);
			// The old and new permissions may belong to different applications. Both are looked up
			// by their own application.
			Upgrade_CopyPermission(SecurityPermission.BarTender_RunXMLScript, SecurityPermission.BarTender_PrintPublishedBatchFiles);
			Upgrade_CopyPermission(SecurityPermission.BarTender_PrintUnpublishedLabelFormats, SecurityPermission.BarTender_PrintPublishedLabelFormats);

			// Add Librarian application.
			Upgrade_NewApplication(SecurityApplication.Librarian);

			// NOTE: The new permissions from BarTender will be added below by UpgradeFrom93.
			_securityElement.Version = "9.2";
			// The version is set before moving on, so the next step and a later Serialize see the
			// upgraded version.
			UpgradeFrom93();
		}

		void UpgradeFrom93()
		{
			Upgrade_CopyPermission(SecurityPermission.BarTender_SaveFormat, SecurityPermission.BarTender_SaveFormatAs);

			_securityElement.Version = "9.4";
			UpgradeFrom94();
		}

		void UpgradeFrom94()
		{
			// Typo fix
			Upgrade_CopyPermission(SecurityPermission.BarTender_PrintUnpublishedBatchFiles, SecurityPermission.BarTender_PrintPublishedBatchFiles);

			// Changed enumeration value
			Upgrade_CopyPermission(SecurityPermission.IntegrationBuilder_Administer, SecurityPermission.IntegrationBuilder_ModifyTaskLists);
			// Administer is copied to three permissions. Each copy only writes its own new bit, so
			// the order of these calls does not matter.
			Upgrade_CopyPermission(SecurityPermission.IntegrationBuilder_Administer, SecurityPermission.IntegrationBuilder_RunUnpublishedTaskLists);
			Upgrade_CopyPermission(SecurityPermission.IntegrationBuilder_Administer, SecurityPermission.IntegrationBuilder_RunPublishedTaskLists);

			// Add PrintStation application.
			Upgrade_NewApplication(SecurityApplication.PrintStation);

			Upgrade_NewPermission(SecurityPermission.HistoryExplorer_ExportView);
			Upgrade_NewPermission(SecurityPermission.ReprintConsole_ExportView);

			_securityElement.Version = "10.0";
			UpgradeFrom100();
		}

		void UpgradeFrom100()
		{
			Upgrade_NewPermission(SecurityPermission.BarTender_ModifyGlobalDataFields);

			_securityElement.Version = "10.1";
			UpgradeFrom101();
		}

		void UpgradeFrom101()
		{
			_securityElement.AlwaysDeferToLocalSecurity = true;
			
			Upgrade_NewApplication(SecurityApplication.BarTenderPrintPortal);
			Upgrade_NewApplication(SecurityApplication.AdminConsole);

			// "11.0" is the version that Serialize writes after a full upgrade.
			_securityElement.Version = "11.0";
			UpgradeFrom110();
		}

		void UpgradeFrom110()
		{

		}

		/// <summary>
		/// Upgrading permissions is tricky since the bit values for the permissions can change or whole new permission sets can be added or removed for future updates.
		/// Future updates should add new Upgrade_NewApplication if a new application was added, and Upgrade_CopyPermission if an old permission is split into at least two new permissions.
		/// </summary>
		/// <param name="application"></param>
		void Upgrade_NewApplication(SecurityApplication application)
		{
			// This replaces any existing entry for the application, and every user's rights for it
			// are reset to the default Allow mask.
			_applications[application] = new ApplicationElement(application);
			uint defaultAllow = SecurityManager.PermissionInfo.GetDefaultApplicationPermissions(application);

			foreach (var userRight in _userRightElements.Values)
			{
				// Deny starts at whatever a new ApplicationRightElement holds. Only Allow is set
				// from the defaults.
				var applicationRight = new ApplicationRightElement(application);
				applicationRight.Allow = defaultAllow;
				userRight.Application[application] = applicationRight;
			}

			_loggingElements[application] = new ApplicationLoggingElement(application);
			_digitalSignatureElements[application] = new ApplicationSignatureElement(application);
		}

		/// <summary>
		/// Use this if a new permission is added to an existing application.
		/// </summary>
		/// <param name="permission"></param>
		void Upgrade_NewPermission(SecurityPermission permission)
		{
			SecurityApplication application = SecurityManager.GetSecurityApplication(permission);
			uint bitValue = SecurityManager.GetPermissionBit(permission);
			uint defaultBitValue = SecurityManager.PermissionInfo.GetDefaultApplicationPermissions(application);
			// The single bit is tested against the application's default mask. For example, with a
			// default of 0x5 and a bit of 0x4, the result is nonzero, so the permission is allowed
			// by default.
			bool defaultAllow = ((defaultBitValue & bitValue) != 0);

			foreach (UserRightElement userRight in _userRightElements.Values)
			{
				ApplicationRightElement applicationRight = userRight.Application[application];

				// Default allow bit enabled. Default allow bit disabled.
				if (defaultAllow)
				{
					// Only this bit changes. For example, an Allow of 0x1 with a bit of 0x4
					// becomes 0x5.
					applicationRight.Allow = (applicationRight.Allow | bitValue);
				}
				else
				{
					// For example, an Allow of 0x5 with a bit of 0x4 becomes 0x1.
					applicationRight.Allow = (applicationRight.Allow & ~bitValue);
				}

				// Always ensure permission is not denied, regardless of default setting.
				applicationRight.Deny = (applicationRight.Deny & ~bitValue);
			}
		}

		/// <summary>
		/// Use this if an old permission is 'split' into more than one new permission. In this case, set the permission that was the most similar to the old permission to 'old' and the rest to 'new'.
		/// This case exists since Allow/Deny information must be copied from the old permission bit (which is about to retire) to the new bit(s).
		/// </summary>
		/// <param name="permissionOld"></param>
		/// <param name="permissionNew"></param>
		void Upgrade_CopyPermission(SecurityPermission permissionOld, SecurityPermission permissionNew)
		{
			SecurityApplication applicationOld = SecurityManager.GetSecurityApplication(permissionOld);
			SecurityApplication applicationNew = SecurityManager.GetSecurityApplication(permissionNew);
			uint bitValueOld = SecurityManager.GetPermissionBit(permissionOld);
			uint bitValueNew = SecurityManager.GetPermissionBit(permissionNew);

			foreach (UserRightElement userRight in _userRightElements.Values)
			{
				var applicationRightOld = userRight.Application[applicationOld];
				var applicationRightNew = userRight.Application[applicationNew];
				// Both Allow and Deny are copied bit for bit. The old bit is left as it is, so the
				// old and new permissions agree until the old one is no longer used.
				bool allow = ((applicationRightOld.Allow & bitValueOld) != 0);
				bool deny = ((applicationRightOld.Deny & bitValueOld) != 0);

				if (allow)
				{
					// For example, if the old bit is set in Allow and the new bit is 0x8, an Allow
					// of 0x1 becomes 0x9.
					applicationRightNew.Allow = (applicationRightNew.Allow | bitValueNew);
				}
				else
				{
					// An existing new bit is cleared when the old one was not set, so the copy
					// overwrites rather than merges.
					applicationRightNew.Allow = (applicationRightNew.Allow & ~bitValueNew);
				}

				if (deny)
				{
					applicationRightNew.Deny = (applicationRightNew.Deny | bitValueNew);
				}
				else
				{
					applicationRightNew.Deny = (applicationRightNew.Deny & ~bitValueNew);
				}
			}
		}

		public SecurityElement Security { get { return _securityElement; } }
		public SecurityStorageElement SecurityStorage { get { return _securityStorageElement; } }
		public SecurityOptionsElement SecurityOptions { get { return _securityOptionsElement; } }

		public Dictionary<SecurityApplication, ApplicationElement> Applications { get { return _applications; } }
		public Dictionary<string, UserRightElement> UserRights { get { return _userRightElements; } }
		public Dictionary<SecurityApplication, ApplicationLoggingElement> Logging { get { return _loggingElements; } }
		public Dictionary<SecurityApplication, ApplicationSignatureElement> DigitalSignatures { get { return _digitalSignatureElements; } }
	}
}
