using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using Ninject;
using Seagull.Wpf.Mvvm;
using Ninject.Parameters;
using Seagull.Librarian.LocationSetup;
using Seagull.Services.Integration.Management;
using Seagull.Librarian.Core;

namespace Seagull.IntegrationUI.Management.Models
{
    /// <summary>
    /// This class represents a single integration file.  This is a Model class
    /// and should never have knowledge of any UI elements.  Properties 
    /// INPC should be implemented through PropertyNotifierBase.  
    /// All properties should be bindable, those properties that do not 
    /// require bindable should be backed by an interface and copied to the class.
    /// In the event that more fine-grained control is needed, the class should
    /// be subclassed to a derived type that has the bindable attributes.
    /// </summary>
    public class IntegrationFile : PropertyNotifierBase
    {

        #region Private Fields

        /// <summary>
        /// Is this integration file being run as a test
        /// instance?
        /// </summary>
        private bool _isTestInstance;

        /// <summary>
        /// Is this integration file being run in interactive
        /// mode?
        /// </summary>
        private bool _isInteractive;

        /// <summary>
        /// Integration Name
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// Integration Description
        /// </summary>
        private string _description = string.Empty;

        /// <summary>
        /// The GUID of the XML blob, so we 
        /// know if something has changed
        /// </summary>
        private Guid _guid = Guid.Empty;

        /// <summary>
        /// Checksum of the files ContentXml
        /// </summary>
        private string _checksum = string.Empty;

        /// <summary>
        /// The on-disk location of the file.
        /// </summary>
        private string _path = string.Empty;

        /// <summary>
        /// The status of this integration file.
        /// </summary>
        private string _status = string.Empty;

        /// <summary>
        /// Raw XML load directly from the server.
        /// </summary>
        private string _contentXml = string.Empty;

        /// <summary>
        /// The integrations contained in this file.
        /// </summary>
        private IntegrationCollection _integrationCollection = new IntegrationCollection();

        #endregion

        #region Constructors

        /// <summary>
        /// Marks this constructor for Ninject when it builds the model.
        /// </summary>
        [Inject]
        public IntegrationFile()
        {
            // Every new instance starts with this placeholder path. Name therefore reads "File"
            // until either Name or SourcePath is set.
            SourcePath = @"c:\SomeLocation\File.xml";
        }

        #endregion

        #region Events / Delegates

        #endregion

        #region Enums

        #endregion
        
        #region Properties

        /// <summary>
        /// Name of the Integration.  This is an optional value in the
        /// schema, if the name isn't there, make it the filename.
        /// </summary>
        public string Name
        {
            get
            {
                // Whitespace-only names count as missing too. The fallback is computed on each
                // read and never stored, so it follows SourcePath. A null SourcePath gives a null
                // Name.
                if(string.IsNullOrWhiteSpace(_name))
                {
                    return Path.GetFileNameWithoutExtension(SourcePath);
                }
                return _name;
            }
            set
            {
                // The stored value may be blank, but readers still get the file-name fallback. The
                // expression names the property to notify, so a rename carries over.
                SetProperty(ref _name, value, (() => Name));

            }
        }

        /// <summary>
        /// Description of the Integration.  This is an optional
        /// value in the schema.  If none is provided, leave the 
        /// string empty.
        /// </summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                SetProperty(ref _description, value, (() => Description));
            }
        }

        /// <summary>
        /// The GUID assigned to the Integration XML document, used
        /// to determine whether something has changed.
        /// </summary>
        public Guid GUID
        {
            get
            {
                return _guid;
            }
            set
            {
                // Guid.Empty is the starting value until a document GUID is assigned.
                SetProperty(ref _guid,value,(()=> GUID));
            }
        }

        /// <summary>
        /// Checksum of the ContentXml property.  We have to have
        /// this to make sure that the files have the same version,
        /// even if they come from different locations on disk.
        /// </summary>
        public string Checksum
        {
            get
            {
                return _checksum;
            }
            set
            {
                // Holds any string. No format is checked here.
                SetProperty(ref _checksum, value, (() => Checksum));
            }
        }

        /// <summary>
        /// Location integration file was from.
        /// </summary>
        public string SourcePath
        {
            get
            {
                return _path;
            }
            set
            {
                // Any string, including null, is stored. Name derives its fallback from this
                // value.
                SetProperty(ref _path, value, (() => SourcePath));
            }
        }

        /// <summary>
        /// Execution status of this integration.  For example,
        /// faulted, succeeded, etc.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                // Free text with no fixed set of values enforced here.
                SetProperty(ref _status, value, (() => Status));
            }
        }

        /// <summary>
        /// Raw XML Load, just in case.
        /// </summary>
        public string ContentXml
        {
            get
            {
                return _contentXml;
            }
            set
            {
                SetProperty(ref _contentXml, value, (() => ContentXml));
            }
        }

        /// <summary>
        /// Is this integration file being run as a test
        /// instance?
        /// </summary>
        public bool IsTestInstance
        {
            get
            {
                return _isTestInstance;
            }
            set
            {
                // Defaults to false until set.
                SetProperty(ref _isTestInstance, value, (() => IsTestInstance));
            }
        }

        /// <summary>
        /// Is this integration file being run in interactive
        /// mode?
        /// </summary>
        public bool IsInteractive
        {
            get
            {
                return _isInteractive;
            }
            set
            {
                // Defaults to false until set.
                SetProperty(ref _isInteractive, value, (() => IsInteractive));
            }
        }

        /// <summary>
        /// Integration Collection
        /// </summary>
        public IntegrationCollection IntegrationCollection
        {
            get
            {
                return _integrationCollection;
            }
            set
            {
                // Starts as an empty collection, but the setter also accepts null, and the getter
                // then returns null.
                SetProperty(ref _integrationCollection, value, (() => this.IntegrationCollection));
            }
        }

        /// <summary>
        /// Reference to the client on the server that
        /// responds to this integration file.
        /// </summary>
        public IntegrationServiceClient ServiceClient { get; set; }

        #endregion

        #region Private / Protected Methods

        #endregion

        #region Public Methods

        #endregion

    }
}
