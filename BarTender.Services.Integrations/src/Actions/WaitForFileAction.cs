namespace BarTender.Services.Integrations.Actions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using BarTender.Services.Integrations.Integrations;
    using BarTender.Services.Integrations.Properties;

    using Seagull.Framework.Serialization;

    /// <summary>
    /// Represents a wait for file action.
    /// </summary>
    [Serializable]
    [XmlRoot("WaitForFileAction")]
    public class WaitForFileAction : IntegrationAction, IFileFolderOptions
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public WaitForFileAction()
        {
            // The constructor delegates to the public initializer so that every default stays in
            // one place.
            InitializeProperties_WaitForFileAction();
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Initializes the properties.
        /// </summary>
        public void InitializeProperties_WaitForFileAction()
        {
            // Immediate detection is possible only when CanUseImmediateDetectionMethod is true,
            // which requires the local file system that is the default here.
            DetectionMethod = DetectionMethod.Immediate;
            // While polling, or after an immediate check fails, the folder is checked again every
            // 1000 ms by default.
            PollingInterval = 1000;
            ScanFolder = new FolderTarget();
            Filter = string.Empty;
            FilterType = FilterType.Wildcard;
            IncludeSubFolders = false;
            DetectedFileSortOrderList = new List<SortOrderItem>();
            DetectedFileMinimumSize = 0;
            // A value of -1 means there is no maximum size; any negative value has the same
            // meaning.
            DetectedFileMaximumSize = -1; 
            // A value of -1 disables the age requirement, and any negative value does the same.
            DetectedFileAge = -1;
            // "FileName" is the default variable for the path that was found, and it matches
            // DefaultValue("FileName").
            OutputVariableName = "FileName";
            Name= Resources.DefaultValue_WaitForFileAction_Name;
            TypeName = MakeActionTypeName(Name);
        }
        #endregion Public Methods

        /// <summary>
        /// Gets and sets the detection method to be used when looking for the wait file.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(DetectionMethod.Immediate)]
        public DetectionMethod DetectionMethod { get; set; }

        /// <summary>
        ///  Gets a flag value that is true if the option are set so that using immediate detection is possible.
        /// </summary>
        [XmlIgnore]
        public bool CanUseImmediateDetectionMethod 
        { 
            // A null ScanFolder and any non-local file system both rule out immediate detection.
            get { return ScanFolder != null && ScanFolder.FileSystem is LocalFileSystem; } 
        }

        /// <summary>
        /// Gets and sets the time delay in milliseconds between checks when either polling or immediate (on 
        /// failure to immediately detect) detection methods are used.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(1000)]
        public int PollingInterval { get; set; }

        /// <summary>
        /// Gets and sets the file, or search criteria for multiple files of the file to look for. 
        /// Some file systems allow wildcard tags such as * or ? in the name.
        /// </summary>
        [XmlElement]
        public FolderTarget ScanFolder { get; set; }

        /// <summary>
        /// Gets and sets the filter to use when looking for the file. Example * or *.tmp
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        public string Filter { get; set; }

        /// <summary>
        /// Gets and sets the filter type to use when looking for the file.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(FilterType.Wildcard)]
        public FilterType FilterType { get; set; }

        /// <summary>
        /// Gets and sets a flag that controls whether subdirectories should be included in the search. Currently this is only honored
        /// when using the LocalFileSystem type.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(false)]
        public bool IncludeSubFolders { get; set; }

        /// <summary>
        /// Gets and sets the sorted list of properties that determine the sort order in which to check for matching file.
        /// </summary>
        [XmlArrayItem("SortOrderItem")]
        [XmlArray("DetectedFileSortOrderItems")]
        public List<SortOrderItem> DetectedFileSortOrderList { get; set; }

        /// <summary>
        /// Gets and sets the minimum size (in bytes) that a matching file must have in order for it to detected.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int DetectedFileMinimumSize { get; set; }

        /// <summary>
        /// Gets and sets the maximum size (in bytes) that a matching file must have in order for it to be detected. If the value
        /// is less than zero no maximum is enforced.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(-1)]
        public int DetectedFileMaximumSize { get; set; }

        /// <summary>
        /// Gets and sets a value indicating the age (in milliseconds) a file must be before that file can be detected. Use this value 
        /// to require file ages based on modified or created times specified in the the DetectedFileSortOrder property. 
        /// If the value is less than zero no maximum is enforced.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(-1)]
        public int DetectedFileAge { get; set; }

        /// <summary>
        /// Gets and sets the output variable name that contains the full path of the file information that was found. 
        /// If this value is set to some empty string path information will not be included in the file name.
        /// This path information will also be inserted into the contents of the variable named by this property. By default 
        /// the variable contents will be inserted into a variable called FileName.
        /// </summary>
        [XmlElement]
        [DefaultValue("FileName")]
        public SerializableString OutputVariableName { get; set; }
    }
}
