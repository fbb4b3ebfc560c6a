/*
 * Records label formats in the database and answers questions about them. Store looks a format up
 * by GUID or overall checksum and falls back to the base store only when no format ID results;
 * SaveBlob and SaveObjectChecksums then attach the file bytes and per-object checksums to that
 * row. CreateFormatForReprint and DoFormatCheck both need FormatID set first, reload the row, and
 * then either build a reprint format pointing at a temp file or the stored name, or compare stored
 * checksums with those returned by a ReturnChecksum request. The format and file-name entities
 * share one lazily created connection, while blob and diff queries open their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Seagull.BarTender.Print;
using Seagull.BtSystem.BtStringResources;
using Seagull.BtSystem.DataAccess;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
	class FormatLogger : BaseLogger
	{
		#region Public Data
		public int FormatID { get { return m_formatID; } set { m_formatID = value; } }
		public int FormatFileNameID { get { return m_formatFileNameID; } }
		public int BaseFormatFileNameID { get { return m_baseFormatFileNameID; } }
		#endregion
		#region Private Data
		/// <summary>
		/// Starts at int.MinValue and is filled by LookupOperation, StoreOperation or the FormatID
		/// setter.
		/// </summary>
		private int m_formatID = int.MinValue;
		private int m_formatFileNameID = int.MinValue;
		private int m_baseFormatFileNameID = int.MinValue;
		/// <summary>
		/// Set by DoFormatCheck just before ChecksumDiffOperation runs, which reads it and
		/// m_printer.
		/// </summary>
		private Guid m_requestGuid = Guid.Empty;
		private string m_printer = string.Empty;
		/// <summary>
		/// Filled in DoFormatCheck from the stored file-name ID and reused as the name in the
		/// checksum request.
		/// </summary>
		private string m_sFormatFileName = string.Empty;
		private string m_sBaseFormatFileName = string.Empty;

		private BtFormatsEntity m_formatEntity = null;
		private BtFormatFileNamesEntity m_formatNameEntity = null;
		#endregion
		#region Constructor
		public FormatLogger()
		{
		}
		public FormatLogger(BaseLogger parent)
			: base(parent)
		{
		}
		#endregion
		#region Overrides
		public override bool Store(bool bHandleExceptions)
		{
			// The lookup's result is not checked; a successful LookupOperation fills m_formatID,
			// and an ID set earlier through FormatID also passes the test below.
			Lookup(bHandleExceptions);
			if (Support.Utils.IsValidID(m_formatID))
			{
				// Format exists.
				return true;
			}
			return base.Store(bHandleExceptions);
		}
		public override bool CreateEntities()
		{
			// Both entities are created together, so a non-null format entity is taken to mean the
			// name entity exists too.
			if (m_formatEntity != null)
				return true;
			if (m_connection == null)
				m_connection = EntityFactory.CreateConnection(true);
			if (m_connection == null)
				return false;
			if (m_formatEntity == null)
				m_formatEntity = EntityFactory.CreateEntity<BtFormatsEntity>(m_connection);
			if (m_formatNameEntity == null)
				m_formatNameEntity = EntityFactory.CreateEntity<BtFormatFileNamesEntity>(m_connection);
			return m_formatEntity != null
				&& m_formatNameEntity != null;
		}
		/// <summary>
		/// Uses m_connection as it stands, so CreateEntities must already have run, as it does
		/// during Store. One entity instance is reused, each item overwriting its fields before
		/// SaveUnique, and the method returns true whether or not any row was new.
		/// </summary>
		public bool SaveObjectChecksums()
		{
			if (m_xmlSummary.FormatChecksum == null
				|| m_xmlSummary.FormatChecksum.Items == null
				|| m_xmlSummary.FormatChecksum.Items.Length <= 0)
				return true;
			LabelObjectNameCache nameCache = LabelObjectNameCache.Instance;
			BtObjectChecksumsEntity objEntity = EntityFactory.CreateEntity<BtObjectChecksumsEntity>(m_connection);
			BtObjectNamesEntity nameEntity = EntityFactory.CreateEntity<BtObjectNamesEntity>(m_connection);
			StringResourceCache stringCache = StringResourceCache.Instance;
			bool bUnique = false;
			foreach (FormatChecksumTypeObject obj in m_xmlSummary.FormatChecksum.Items)
			{
				objEntity.FormatID = m_formatID;
				objEntity.ObjectTypeStringID = stringCache.FindId(EResourceCategories.IDC_ATTR_BBQ_TYPE, obj.Type, m_connection);
				objEntity.ObjectNameID = nameCache.FindId(obj.Name, nameEntity);
				// Checksums arrive as hex text: "1A" becomes 26, and "FFFFFFFF" becomes -1 because
				// the hex style fills all 32 bits.
				objEntity.Value = int.Parse(obj.Checksum, System.Globalization.NumberStyles.HexNumber);

				objEntity.SaveUnique(out bUnique);
			}
			return true;
		}
		public bool SaveBlob(Guid formatGuid, int checksumAll, byte[] formatBlob)
		{
			// Rejected only when both key parts are empty or there are no bytes; a non-empty GUID
			// with checksum 0 is accepted.
			if (((formatGuid == Guid.Empty) && (checksumAll == 0))
				|| (formatBlob == null)
				|| (formatBlob.Length <= 0))
				return false;
			if (!CreateEntities())
				return false;
			m_formatEntity.FormatGUID = formatGuid;
			m_formatEntity.ChecksumAll = checksumAll;

			// The key fields set above are what StoreBlobOperation reads to find or create the
			// blob row.
			return SafeOperation(new EntityOperation(StoreBlobOperation), formatBlob);
		}
		/// <summary>
		/// Returns null when entities cannot be created, FormatID is not a valid ID, or the row is
		/// not found; the result of PrepFormatOperation is ignored, so a returned format may carry
		/// only the close-at-end flags.
		/// </summary>
		public FormatForReprintType CreateFormatForReprint()
		{
			FormatForReprintType format = null;

			// First, determine if the format exists in the database.
			if (!CreateEntities())
				return format;

			if (!Support.Utils.IsValidID(m_formatID))
				return format;

			// Setting FormatID makes LookupOperation search by ID rather than by checksum.
			m_formatEntity.FormatID = m_formatID;

			if (!SafeOperation(new EntityOperation(LookupOperation), null))
				return format;

			// Prepare the format.
			format = new FormatForReprintType();
			format.CloseAtEndOfJob = true;
			format.CloseAtEndOfJobSpecified = true;

			SafeOperation(new EntityOperation(PrepFormatOperation), format);

			return format;
		}
		/// <summary>
		/// Returns null on the same failures as CreateFormatForReprint; otherwise Exists tells
		/// whether the format can be found, and ChecksumDiff is filled only when checksums differ.
		/// </summary>
		public XmlValidationResult DoFormatCheck(Guid requestGuid, string printer)
		{
			XmlValidationResult result = null;

			// First, determine if the format exists in the database.
			if (!CreateEntities())
				return result;

			if (!Support.Utils.IsValidID(m_formatID))
				return result;

			m_formatEntity.FormatID = m_formatID;

			if (!SafeOperation(new EntityOperation(LookupOperation), null))
				return result;

			result = new XmlValidationResult();

			// A separate connection is used so blob reads do not touch the shared m_connection.
			using (EntityConnection conn = EntityFactory.CreateConnection(true))
			{
				BtFormatBlobsEntity blobEntity = EntityFactory.CreateEntity<BtFormatBlobsEntity>(conn);
				BtFormatFileNamesEntity nameEntity = EntityFactory.CreateEntity<BtFormatFileNamesEntity>(conn);
				FormatNameCache formatName = FormatNameCache.Instance;

				m_sFormatFileName = formatName.FindString(m_formatEntity.FileNameID, nameEntity);
				m_sBaseFormatFileName = formatName.FindString(m_formatEntity.BaseFileNameID, nameEntity);

				result.Name = m_sFormatFileName;

				// GUID takes priority over the overall checksum, matching the key
				// StoreBlobOperation saves under.
				if (m_formatEntity.FormatGUID != Guid.Empty)
					blobEntity.FormatGUID = m_formatEntity.FormatGUID;
				else
					blobEntity.ChecksumAll = m_formatEntity.ChecksumAll;

				blobEntity.Find(false, true);

				// If the format blob is in the database,
				// then return with "Exists" and "FormatBlobInDatabase" set.
				if (blobEntity.Blob != null)
				{
					result.Exists = true;
					result.FormatBlobInDatabase = true;
					return result;
				}
				// If the format was in the database, but we did not save it, then tell client
				// to resend the format.
				else if ((m_formatEntity.Flags & 0x2) != 0)
				{
					result.Exists = false;
					result.FormatBlobInDatabase = false;
					result.SendFormat = true;
					result.SendFormatSpecified = true;
					return result;
				}
			}
			// Does it exist?
			if (!File.Exists(result.Name))
			{
				Seagull.Librarian.RepositoryClientSupport repository = new Seagull.Librarian.RepositoryClientSupport();
				if (!repository.Exists(result.Name))
				{
					result.Exists = false;
					return result;
				}
			}
			result.Exists = true;
			// Now, do the checksums match?
			m_requestGuid = requestGuid;
			m_printer = printer;

			ChecksumDiffType checksumDiff = new ChecksumDiffType();
			SafeOperation(new EntityOperation(ChecksumDiffOperation), checksumDiff);
			// When the overall checksums match, ChecksumDiffOperation leaves both parts null and
			// no diff is attached.
			if (checksumDiff.Components != null
				|| checksumDiff.Objects != null)
			{
				result.ChecksumDiff = checksumDiff;
			}
			return result;
		}
		#endregion
		#region Implementation
		protected override bool LookupOperation(object clientData)
		{
			// Passes true as the second argument of Find only when the entity has no valid ID,
			// which is the case after PopulateEntitiesForLookup but not in CreateFormatForReprint
			// or DoFormatCheck.
			bool bUseChecksumAll = !Support.Utils.IsValidID(m_formatEntity.FormatID) ? true : false;

			int nRowsDataFound = m_formatEntity.Find(true, bUseChecksumAll);
			if (nRowsDataFound > 0)
			{
				m_formatID = m_formatEntity.FormatID;
				m_baseFormatFileNameID = m_formatEntity.BaseFileNameID;
				m_formatFileNameID = m_formatEntity.FileNameID;
			}
			return nRowsDataFound > 0;
		}
		protected override bool StoreOperation(object clientData)
		{
			// Save's return value becomes the format ID, so a failed save leaves m_formatID
			// invalid and the operation returns false.
			m_formatID = m_formatEntity.Save();
			return Support.Utils.IsValidID(m_formatID);
		}
		protected override bool UpdateOperation(object clientData)
		{
			return m_formatEntity.Update(true, true) > 0;
		}
		protected override bool PopulateEntitiesForLookup()
		{
			if (m_xmlSummary == null)
				return false;
			if (!CreateEntities())
				return false;

			FormatNameCache cache = FormatNameCache.Instance;

			// When there is no GUID, FormatChecksum must be present, since its All text is parsed
			// as hex to key the lookup.
			if (m_xmlSummary.FormatGUID != Guid.Empty)
				m_formatEntity.FormatGUID = m_xmlSummary.FormatGUID;
			else
				m_formatEntity.ChecksumAll = int.Parse(m_xmlSummary.FormatChecksum.All, System.Globalization.NumberStyles.HexNumber);
			// The full format name is resolved to its ID so the lookup can also match on name and
			// revision.
			m_formatEntity.FileNameID = cache.FindId(m_xmlSummary.FormatName, m_formatNameEntity);
			m_formatEntity.Revision = m_xmlSummary.FormatRevision;

			return true;
		}
		protected override bool PopulateEntitiesForStore()
		{
			if (m_xmlSummary == null)
				return false;
			if (!CreateEntities())
				return false;

			m_formatEntity.ToggleAllSelected(false);

			FormatNameCache cache = FormatNameCache.Instance;

			m_formatEntity.FormatGUID = m_xmlSummary.FormatGUID;
			// Flag bits record the summary's send-format state: specified and true adds 0x3,
			// specified and false adds only 0x1, and unspecified adds nothing.
			if (m_xmlSummary.SendFormatSpecified)
			{
				m_formatEntity.Flags |= 0x1;
				if (m_xmlSummary.SendFormat)
					m_formatEntity.Flags |= 0x2;
			}
			m_formatEntity.FileNameID = cache.FindId(m_xmlSummary.FormatName, m_formatNameEntity);
			// The base name is the file-name part alone, so "C:\labels\box.lbl" gives "box.lbl".
			m_formatEntity.BaseFileNameID = cache.FindId(Path.GetFileName(m_xmlSummary.FormatName), m_formatNameEntity);
			m_formatFileNameID = m_formatEntity.FileNameID;
			m_baseFormatFileNameID = m_formatEntity.BaseFileNameID;
			m_formatEntity.Revision = m_xmlSummary.FormatRevision;

			// Now is the default and stays when the supplied text is empty or Convert.ToDateTime
			// throws, since that exception is swallowed.
			m_formatEntity.ModifiedDateTime = DateTime.Now;
			if ((m_xmlSummary.FormatLastModified != null)
				&& (m_xmlSummary.FormatLastModified != string.Empty))
			{
				try
				{
					m_formatEntity.ModifiedDateTime = Convert.ToDateTime(m_xmlSummary.FormatLastModified);
				}
				catch
				{
					// Eat errors.
				}
			}
			// These parses are not guarded, so a missing or non-hex value throws out of this
			// method.
			m_formatEntity.ChecksumAll = int.Parse(m_xmlSummary.FormatChecksum.All, System.Globalization.NumberStyles.HexNumber);
			m_formatEntity.ChecksumPageSetup = int.Parse(m_xmlSummary.FormatChecksum.PageSetup, System.Globalization.NumberStyles.HexNumber);
			m_formatEntity.ChecksumPCMActions = int.Parse(m_xmlSummary.FormatChecksum.PCMActions, System.Globalization.NumberStyles.HexNumber);
			m_formatEntity.ChecksumPCMScript = int.Parse(m_xmlSummary.FormatChecksum.PCMScript, System.Globalization.NumberStyles.HexNumber);
			m_formatEntity.ChecksumPrintMethod = int.Parse(m_xmlSummary.FormatChecksum.ObjectPrintMethod, System.Globalization.NumberStyles.HexNumber);
			m_formatEntity.ChecksumRegionalSettings = int.Parse(m_xmlSummary.FormatChecksum.RegionalSettings, System.Globalization.NumberStyles.HexNumber);
			m_formatEntity.BTVersion = m_xmlSummary.FormatChecksum.BarTenderVersion;

			return true;
		}
		/// <summary>
		/// Requires a known ID, refills every field from the summary, then sets FormatID so the
		/// update targets that existing row.
		/// </summary>
		protected override bool PopulateEntitiesForUpdate()
		{
			if (!Support.Utils.IsValidID(m_formatID))
				return false;

			if (!PopulateEntitiesForStore())
				return false;

			m_formatEntity.FormatID = m_formatID;

			return true;
		}
		/// <summary>
		/// Returns true when a blob already exists under the format's key or a new one saves with a
		/// valid ID; an existing blob is never overwritten.
		/// </summary>
		bool StoreBlobOperation(object clientData)
		{
			byte[] blob = clientData as byte[];
			if (blob == null)
				return false;
			BtFormatBlobsEntity blobEntity = null;
			bool bExists = false;

			blobEntity = EntityFactory.CreateEntity<BtFormatBlobsEntity>(m_connection);
			if (m_formatEntity.FormatGUID != Guid.Empty)
				blobEntity.FormatGUID = m_formatEntity.FormatGUID;
			else
				blobEntity.ChecksumAll = m_formatEntity.ChecksumAll;
			// Make sure the blob entity is not already there.
			blobEntity.LookupKey(true, true);
			if (Support.Utils.IsValidID(blobEntity.BlobID))
			{
				bExists = true;
			}
			else
			{
				blobEntity.FormatGUID = m_formatEntity.FormatGUID;
				// The new row keeps only one key part: the checksum is stored only when there is
				// no GUID, otherwise 0.
				blobEntity.ChecksumAll = m_formatEntity.FormatGUID == Guid.Empty
					? m_formatEntity.ChecksumAll
					: 0;
				blobEntity.Blob = blob;
				bExists = Support.Utils.IsValidID(blobEntity.Save());
			}
			return bExists;
		}
		/// <summary>
		/// Prefers a temp copy of the stored blob; GetTempFormat is expected to return an empty
		/// string when no temp file exists, and only then is the blob read and written out.
		/// </summary>
		bool PrepFormatOperation(object clientData)
		{
			FormatForReprintType format = clientData as FormatForReprintType;
			FormatNameCache formatNameCache = FormatNameCache.Instance;
			if (format == null)
				return false;
			string sTempName = GetTempFilename();
			string sTempFile = BtRequestManager.Instance.GetTempFormat(sTempName);

			if (sTempFile == string.Empty)
			{
				using (EntityConnection conn = EntityFactory.CreateConnection(true))
				{
					BtFormatBlobsEntity blobEntity = EntityFactory.CreateEntity<BtFormatBlobsEntity>(conn);
					if (m_formatEntity.FormatGUID != Guid.Empty)
						blobEntity.FormatGUID = m_formatEntity.FormatGUID;
					else
						blobEntity.ChecksumAll = m_formatEntity.ChecksumAll;

					blobEntity.Find(false, true);

					if (blobEntity.Blob != null)
						sTempFile = BtRequestManager.Instance.CreateTempFormat(sTempName, blobEntity.Blob);
				}
			}

			string sFormatFileName = formatNameCache.FindString(m_formatEntity.FileNameID, m_formatNameEntity);
			// A non-zero revision is appended after "?", so revision 3 of "box.lbl" becomes
			// "box.lbl?3".
			if (m_formatEntity.Revision != 0)
				sFormatFileName += "?" + m_formatEntity.Revision;

			string sBaseFormatFileName = formatNameCache.FindString(m_formatEntity.BaseFileNameID, m_formatNameEntity);
			// With a temp file the value is its path and Name is the base file name without
			// extension; otherwise the stored name and revision are used.
			if (sTempFile != string.Empty)
			{
				format.Value = sTempFile;
				format.Name = Path.GetFileNameWithoutExtension(sBaseFormatFileName);
			}
			else
			{
				format.Value = sFormatFileName;
			}
			return true;
		}
		/// <summary>
		/// Names the temp file after the blob key: the GUID as 32 hex digits without hyphens, or
		/// else the checksum in decimal, such as "-1".
		/// </summary>
		string GetTempFilename()
		{
			string sTempName = null;
			if (m_formatEntity.FormatGUID != Guid.Empty)
				sTempName = m_formatEntity.FormatGUID.ToString("N");
			else
				sTempName = m_formatEntity.ChecksumAll.ToString();
			return sTempName;
		}
		/// <summary>
		/// Asks for the current checksums of the stored format file on the given printer, then
		/// fills checksumDiff with component flags and per-object changes. Returns false, leaving
		/// the diff empty, when no checksum comes back.
		/// </summary>
		bool ChecksumDiffOperation(object clientData)
		{
			ChecksumDiffType checksumDiff = clientData as ChecksumDiffType;
			if (checksumDiff == null)
				return false;
			RequestCommandReturnChecksum checksumRequestBtFormat = new RequestCommandReturnChecksum();
			checksumRequestBtFormat.Name = m_sFormatFileName;
			checksumRequestBtFormat.Printer = m_printer;
			checksumRequestBtFormat.Version = m_formatEntity.BTVersion;
			checksumRequestBtFormat.VersionSpecified = true;

			RequestCommand requestCommand = new RequestCommand();
			requestCommand.DataServices = new XmlRequestCommandDataServices();
			requestCommand.DataServices.RequestGuid = m_requestGuid;
			requestCommand.DataServices.User = System.Environment.UserName;
			requestCommand.Checksums = new RequestCommandReturnChecksum[] { checksumRequestBtFormat };

			Request request = new Request();
			request.Commands = new RequestCommand[] { requestCommand };
			request.Version = "2.0";
			request.Name = "ReturnChecksum";
			request.noNamespaceSchemaLocation = "btxmlscript_internal_2.0.xsd";

			XmlSerializer serializer = new XmlSerializer(typeof(Request));
			StringWriter sw = new StringWriter();
			serializer.Serialize(sw, request);

			string req_to_run = sw.ToString();
			BtRequestResult requestResult = BtRequestManager.Instance.Execute(req_to_run, m_requestGuid);
			string response = requestResult.Response;

			XmlResponse printResponse = XmlResponse.Deserialize(response);
			FormatChecksumType formatChecksum = null;
			try
			{
				// Any missing command, checksum entry or null response throws here and is logged
				// instead of propagating.
				formatChecksum = printResponse.Commands[0].Checksums[0].FormatChecksum;
			}
			catch
			{
				LogErrorMessage(string.Format(BtStrings.IDS_NO_CHECKSUMS_RECEIVED, BtStrings.IDS_BARTENDER, m_sFormatFileName));
			}
			if (formatChecksum == null)
				return false;
			// A matching overall checksum ends the comparison with Components left null.
			if (m_formatEntity.ChecksumAll == int.Parse(formatChecksum.All, System.Globalization.NumberStyles.HexNumber))
				return true;

			// Each component flag is true when its stored checksum differs from the returned one.
			checksumDiff.Components = new ComponentChecksumsType();
			checksumDiff.Components.PrintMethod = m_formatEntity.ChecksumPrintMethod != int.Parse(formatChecksum.ObjectPrintMethod, System.Globalization.NumberStyles.HexNumber);
			checksumDiff.Components.PageSetup = m_formatEntity.ChecksumPageSetup != int.Parse(formatChecksum.PageSetup, System.Globalization.NumberStyles.HexNumber);
			checksumDiff.Components.PcmActions = m_formatEntity.ChecksumPCMActions != int.Parse(formatChecksum.PCMActions, System.Globalization.NumberStyles.HexNumber);
			checksumDiff.Components.PcmScript = m_formatEntity.ChecksumPCMScript != int.Parse(formatChecksum.PCMScript, System.Globalization.NumberStyles.HexNumber);
			checksumDiff.Components.Regional = m_formatEntity.ChecksumRegionalSettings != int.Parse(formatChecksum.RegionalSettings, System.Globalization.NumberStyles.HexNumber);
			checksumDiff.Components.BtVersion = m_formatEntity.BTVersion != formatChecksum.BarTenderVersion;

			LabelObjectNameCache nameCache = LabelObjectNameCache.Instance;

			using (EntityConnection conn = EntityFactory.CreateConnection(true))
			{
				BtObjectChecksumsEntity objEntity = EntityFactory.CreateEntity<BtObjectChecksumsEntity>(conn);
				BtObjectNamesEntity nameEntity = EntityFactory.CreateEntity<BtObjectNamesEntity>(conn);

				objEntity.FormatID = m_formatID;
				// Loads the per-object checksums saved for this format by SaveObjectChecksums.
				List<BtObjectChecksumsEntity> objectChecksums = objEntity.LoadCollection<BtObjectChecksumsEntity>(false, true, ETableLockType.Blocking);

				if (objectChecksums == null && formatChecksum.Items == null)
				{
					return true;
				}
				// With nothing stored, every returned object is reported as added.
				if (objectChecksums == null)
				{
					checksumDiff.Objects = new ObjectChecksumType[formatChecksum.Items.Length];
					for (int i = 0; i < formatChecksum.Items.Length; i++)
					{
						ObjectChecksumType newType = new ObjectChecksumType();
						newType.Name = formatChecksum.Items[i].Name;
						newType.Change = ObjectChecksumType.ChangeType.Add;
						checksumDiff.Objects[i] = newType;
					}
					return true;
				}
				// With nothing returned, every stored object is reported as deleted, its name read
				// back by ID.
				if (formatChecksum.Items == null)
				{
					checksumDiff.Objects = new ObjectChecksumType[objectChecksums.Count];
					for (int i = 0; i < objectChecksums.Count; i++)
					{
						nameEntity.ObjectNameID = objectChecksums[i].ObjectNameID;
						nameEntity.Find(false, false);
						ObjectChecksumType newType = new ObjectChecksumType();
						newType.Name = nameEntity.Name;
						newType.Change = ObjectChecksumType.ChangeType.Delete;
						checksumDiff.Objects[i] = newType;
					}
					return true;
				}

				ArrayList objects = new ArrayList();
				// reply[i] stays true while returned object i has not been matched by name to a
				// stored object; unmatched ones become additions afterwards.
				bool[] reply = new bool[formatChecksum.Items.Length];
				for (int i = 0; i < formatChecksum.Items.Length; i++)
				{
					reply[i] = true;
				}
				foreach (BtObjectChecksumsEntity element in objectChecksums)
				{
					nameEntity.ObjectNameID = element.ObjectNameID;
					nameEntity.Find(false, false);

					bool bAdd = true;
					for (int i = 0; i < formatChecksum.Items.Length; i++)
					{
						FormatChecksumTypeObject xmlObj = formatChecksum.Items[i];
						// Names are compared exactly, and only the first returned object with that
						// name is matched.
						if (nameEntity.Name == xmlObj.Name)
						{
							reply[i] = false;
							bAdd = false;
							if (element.Value != int.Parse(xmlObj.Checksum, System.Globalization.NumberStyles.HexNumber))
							{
								ObjectChecksumType newType = new ObjectChecksumType();
								newType.Name = nameEntity.Name;
								newType.Change = ObjectChecksumType.ChangeType.Modify;
								objects.Add(newType);
							}
							break;
						}
					}
					if (bAdd)
					{
						ObjectChecksumType newType = new ObjectChecksumType();
						newType.Name = nameEntity.Name;
						newType.Change = ObjectChecksumType.ChangeType.Delete;
						objects.Add(newType);
					}
				}
				// Output order is modifications and deletions in stored order, then additions in
				// returned order. For example, stored {A:1, B:2} against returned {A:1, C:5}
				// yields B Delete then C Add, while A reported as 2 would give A Modify.
				for (int i = 0; i < reply.Length; i++)
				{
					if (reply[i])
					{
						ObjectChecksumType newType = new ObjectChecksumType();
						newType.Name = formatChecksum.Items[i].Name;
						newType.Change = ObjectChecksumType.ChangeType.Add;
						objects.Add(newType);
					}
				}
				checksumDiff.Objects = (ObjectChecksumType[])objects.ToArray(typeof(ObjectChecksumType));
			}
			return true;
		}
		#endregion
	}
}
