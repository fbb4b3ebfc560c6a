/*
 * Configures an integration that watches a folder for files. It covers detection (immediate or by
 * polling), which files match and how they are sorted, size and age limits, and what happens to a
 * file after detection and after failure. Each constructor default equals the property's
 * DefaultValue, so a setting left unchanged is not written to XML and reads back the same.
 * Multiple scanning and immediate detection are tied to the scan folder's file system being a
 * LocalFileSystem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using BarTender.Services.Integrations.Properties;

namespace BarTender.Services.Integrations.Integrations
{
	[System.Serializable]
	[XmlRoot("FileTriggerIntegration")]
	public class FileTriggerIntegration : Integration, IFileFolderOptions, IFileSourceOptions
	{
		/// <summary>
		/// Keeps the requested multiple-scanning flag; the public property can report false even
		/// when this field is true.
		/// </summary>
		private bool _multipleScanning;

		public FileTriggerIntegration()
		{
			this.InitializeProperties_FileTriggerIntegration();
		}

		public void InitializeProperties_FileTriggerIntegration()
		{
			this.DetectionMethod = DetectionMethod.Immediate;

			this.PollingInterval = 1000;

			this.ScanFolder = new FolderTarget();

			this.MultipleScanning = true;

			this.Filter = string.Empty;

			this.FilterType = FilterType.Wildcard;

			this.DetectionAction = FileAction.Rename;

			this.DetectionActionFileOperation = FileOperation.Serialize;

			this.DetectionExtension = string.Empty;

			this.LockedFileTimeout = 180000;

			this.Encoding = ActionTextEncoding.WindowsDefault;

			this.IncludeSubFolders = false;

			// Both move-to folders start as null, and XmlSerializer leaves null elements out of
			// the XML.
			this.MoveToFolder = null;

			this.DetectedFileSortOrderList = new List<SortOrderItem>();

			this.DetectedFileMinimumSize = 0;

			this.DetectedFileMaximumSize = -1;

			this.DetectedFileAge = -1;

			this.FailureAction = FileAction.Rename;

			this.FailureActionFileOperation = FileOperation.Serialize;

			this.FailureMoveToFolder = null;

			this.FailureRenameExtension = "failed";

			this.Name = BarTender.Services.Integrations.Properties.Resources.DefaultValue_FileTriggerIntegration_Name;
			// TypeName is derived from the Name assigned just above, so Name must be set first.
			this.TypeName = MakeIntegrationTypeName(this.Name);
		}

		#region Properties

		[XmlAttribute]
		[DefaultValue(DetectionMethod.Immediate)]
		public DetectionMethod DetectionMethod
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool CanUseImmediateDetectionMethod
		{
			get
			{
				// True only when a scan folder exists and its file system is a LocalFileSystem or
				// a type derived from it.
				return this.ScanFolder != null && this.ScanFolder.FileSystem is LocalFileSystem;
			}
		}

		[XmlAttribute]
		[DefaultValue(1000)]
		public int PollingInterval
		{
			get;
			set;
		}

		[XmlElement]
		public FolderTarget ScanFolder
		{
			get;
			set;
		}

		[XmlIgnore]
		public bool CanUseMultipleScanning
		{
			get
			{
				return this.ScanFolder != null && this.ScanFolder.FileSystem is LocalFileSystem;
			}
		}

		[XmlAttribute]
		[DefaultValue(true)]
		public bool MultipleScanning
		{
			get
			{
				// The stored flag is masked by the folder check. With no scan folder or a
				// non-local one, the property reads false even after true was assigned. Because
				// false differs from the default true, the attribute is then written as false.
				return this.CanUseMultipleScanning && this._multipleScanning;
			}
			set
			{
				_multipleScanning = value;
			}
		}

		[XmlAttribute]
		[DefaultValue("")]
		public string Filter
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(FilterType.Wildcard)]
		public FilterType FilterType
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(FileAction.Rename)]
		public FileAction DetectionAction
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(FileOperation.Serialize)]
		public FileOperation DetectionActionFileOperation
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue("")]
		public string DetectionExtension
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(180000)]
		public int LockedFileTimeout
		{
			get;
			set;
		}

		[DefaultValue(ActionTextEncoding.WindowsDefault)]
		[XmlAttribute]
		public ActionTextEncoding Encoding
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(false)]
		public bool IncludeSubFolders
		{
			get;
			set;
		}

		[XmlElement]
		public FolderTarget MoveToFolder
		{
			get;
			set;
		}

		/// <summary>
		/// Sort order entries are written as SortOrderItem elements inside
		/// DetectedFileSortOrderItems, in list order.
		/// </summary>
		[XmlArray("DetectedFileSortOrderItems")]
		[XmlArrayItem("SortOrderItem")]
		public List<SortOrderItem> DetectedFileSortOrderList
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(0)]
		public int DetectedFileMinimumSize { get; set; }

		[XmlAttribute]
		[DefaultValue(-1)]
		public int DetectedFileMaximumSize { get; set; }

		[XmlAttribute]
		[DefaultValue(-1)]
		public int DetectedFileAge { get; set; }

		[XmlAttribute]
		[DefaultValue(FileAction.Rename)]
		public FileAction FailureAction
		{
			get;
			set;
		}

		[XmlAttribute]
		[DefaultValue(FileOperation.Serialize)]
		public FileOperation FailureActionFileOperation
		{
			get;
			set;
		}

		[XmlElement]
		public FolderTarget FailureMoveToFolder
		{
			get;
			set;
		}

		[XmlAttribute()]
		[DefaultValue("failed")]
		public string FailureRenameExtension
		{
			get;
			set;
		}
		#endregion
	}
}
