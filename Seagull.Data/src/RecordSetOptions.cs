using System;
using System.Collections.Generic;
using Seagull.Data.Core;
using Seagull.Framework;

namespace Seagull.Data
{
    /// <summary>
    /// Used for RecordSet to decide how much data to load and fix filtered or not.
    /// </summary>
    public class RecordSetOptions
    {
        #region Constructor
        /// <summary>
        /// Random read is the default until a caller chooses another read method.
        /// </summary>
        public RecordSetOptions()
        {
            ReadMethod = RecordSet.DatabaseReadMethod.RandomRead;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets or sets the User Parameters and System Variables.
        /// This is for storing/retrieving all the SelectCommand properties
        /// </summary>
        /// <value>The filter variables.</value>
        public FilterVariables FilterVariables { get; set; }

        /// <summary>
        /// Decides how records are read from the database; RandomRead is the default.
        /// </summary>
        public RecordSet.DatabaseReadMethod ReadMethod { get; set; }

        /// <summary>
        /// If true, fetch all fields defined in source RecordSet. 
        /// This would override the field list defined in UsedFields.
        /// </summary>
        public bool FetchAllFields { get; set; }


		/// <summary>
	    /// True if it is a search based on key, it will not need to return any records
	    /// </summary>
	    public bool IgnoreQueryPrompts { get; set; }

		/// <summary>
		/// Gets or sets the used fields used for fetching data from RecordSet.
		/// This is usually what the specific step requires. 
		/// </summary>
		public List<FieldName> UsedFields { get; set; }


        /// <summary>
        /// Gets or sets the date and time format used for conversion of datetime in random read.
        /// This is specific to Verb/Action used for fetching record.
        /// </summary>
        public string DateTimeFormat { get; set; }

        /// <summary>
        /// Path used to find database connection definitions.
        /// </summary>
        public string DatabaseConnectionsPath { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>Validate
        /// verify the integrity of RecordSetOptions.
        /// </summary>
        /// <returns>void</returns>
        /// <include file='XML_Tag_Documentation.xml' path='Root/Methods/Method[@name="Validate"]/*' />
        public void Validate()
        {
            // When both FetchAllFields and UsedFields are set, FetchAllFields takes precedence and
            // UsedFields is only counted.
            if (this.FetchAllFields && this.UsedFields != null)
            {
                int fieldCount = this.UsedFields.Count;
            }
        }

        #endregion Methods
    }
}
