/*
 * Holds the settings and callbacks for a database configuration session as plain settable
 * properties, with no validation or defaults beyond those of the language. SAP support is decided
 * only by whether the IDoc type edit handler is set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Seagull.BtSystem;
using Seagull.Data.Core;
using Seagull.Framework.Collections;
using Seagull.Wpf;
using Seagull.Wpf.Settings;

namespace TorraTia
{    
    public class DatabaseConfigurationOptions
    {
        public string SetupXML { get; set; }
        public List<QueryPromptInfo> Prompts { get; set; }
      
        public EditQueryPromptsEventHandler PromptsHandler { get; set; }
        public List<FieldNameChange> FieldNameUpdates { get; set; }
        public string DatabaseConnectionsPath { get; set; }
        public List<SAPIDocTypeDefinition> SAPIDocTypeDefinitions { get; set; }
        /// <summary>
        /// Setting this handler is the only thing that turns on HasSAPSupport. The SAP definitions,
        /// description handler and file location are not checked by it.
        /// </summary>
        public EditSAPIDocTypesEventHandler SAPTypeEditHandler { get; set; }
        public ListSAPIDocSegmentDescriptionsHandler SAPMasterDescriptionsHandler { get; set; }
        public String SAPFileLocation { get; set; }

        /// <summary>
        /// SAP features are offered only when an edit handler for IDoc types is supplied.
        /// </summary>
        public bool HasSAPSupport => this.SAPTypeEditHandler != null;
        
        /// <summary>
        /// Stays IntPtr.Zero when never assigned.
        /// </summary>
        public IntPtr OwnerHandle { get; set; }

        public bool UseInternalBootStrapper { get; set; }
        public bool ShowInTaskbar { get; set; }
        public IWpfWindowSettingService SettingsService { get; set; }
        public ConnectionType SelectedConnectionType { get; set; }
        public DynamicConcurrentDictionary CustomSettings { get; set; }
    }
}
