namespace BarTender.Services.Integrations
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using Seagull.Framework.Serialization;

    /// <summary>
    /// Specifies information about where an destination of the required data can be found and how it should be used.
    /// </summary>
    [Serializable]
    public class DataTarget
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        public DataTarget()
        {
            // Variable tokens are substituted by default, and this matches DefaultValue(true).
            SubstituteVariables = true;
            // DataSystem must not be null: Value and ValueBytes pass straight through to it and
            // would throw otherwise.
            DataSystem = new DataSystem {Value = string.Empty};
        }
        #endregion Constructors

        /// <summary>
        /// Returns an XML representation of this Data target.
        /// </summary>
        /// <returns>An XML representation of this Data target.</returns>
        public virtual string ToXML()
        {
            return Serializer.ToString(this);
        }

        /// <summary>
        /// Gets and sets the raw data of this target. Only used with the <see cref="DataSystem"/>
        /// </summary>
        [DefaultValue(null)]
        [XmlElement]
        public virtual byte[] ValueBytes
        {
            get
            {
                // This throws NullReferenceException if DataSystem has been set to null.
                return DataSystem.ValueBytes; 
            }
            set 
            {
                DataSystem.ValueBytes = value;
            }
        }

        /// <summary>
        /// Gets and sets the serializable string that contains this target's data. Only used with the <see cref="DataSystem"/>
        /// </summary>
        [XmlElement]
        public virtual SerializableString Value
        {
            get
            {
                // Value is stored on DataSystem rather than on this object, so replacing
                // DataSystem also replaces the value.
                return DataSystem.Value;
            }
            set
            {
                DataSystem.Value = value;
            }
        }

        /// <summary>
        /// Determines if and how the Data Target's data will be interpreted for variables and tokens. Applies to 
        /// <see cref="DataTarget.Value"/> or the <see cref="DataSystem"/>'s value.
        /// </summary>
        /// <remarks>If data contains tokens such as "%Variable-Name%" those tokens will be replaced with their string 
        /// values unless this property is set to false.  In such a case those tokens will be returned as is.  A variable's 
        /// value supercedes its format string so variables can include tokens as their values and they will be handled 
        /// accordingly.
        /// </remarks>
        [DefaultValue(true)]
        [XmlAttribute]
        public bool SubstituteVariables { get; set; }
        
        /// <summary>
        /// Gets and sets the DataSystem used for reading and writing content data
        /// </summary>
        [XmlElement(typeof(DataSystem))]
        [XmlElement("DataSystem.File", typeof(FileDataSystem))]
        [XmlElement("DataSystem.WebUrl", typeof(WebUrlDataSystem))]
        public DataSystem DataSystem { get; set; }

        /// <summary>
        /// Determines whether this object should serialize the Value.
        /// </summary>
        /// <returns>true if the Value should be serialized, false otherwise.</returns>
        public bool ShouldSerializeValue()
        {
            // FileDataSystems have their own serialization scheme for the value.
            return !(DataSystem is FileDataSystem) && !string.IsNullOrEmpty(Value);
        }

        /// <summary>
        /// Determines whether this object should serialize the ValueBytes.
        /// </summary>
        /// <returns>true if the ValueBytes should be serialized, false otherwise.</returns>
        public bool ShouldSerializeValueBytes()
        {
            // FileDataSystems have their own serialization scheme for the value.
            return !(DataSystem is FileDataSystem) && ValueBytes != null;
        }

        /// <summary>
        /// Determines whether this object should serialize the DataSystem.
        /// </summary>
        /// <returns>true if the DataSystem should be serialized, false otherwise.</returns>
        public bool ShouldSerializeDataSystem()
        {
            // FileDataSystems and WebUrlDataSystems have their own serialization scheme for the value.
            return DataSystem is FileDataSystem || DataSystem is WebUrlDataSystem;
        }

        /// <summary>
        /// Deserializes an instance of type T from an xml string.
        /// </summary>
        /// <typeparam name="T">The type of object to deserialize to.</typeparam>
        /// <param name="xml">The serialized string of data representing the desired object.</param>
        /// <returns>An object of specified type.</returns>
        public static T FromXML<T>(string xml) where T : new()
        {
            // A null or empty string is rejected with ArgumentException before the deserializer
            // runs.
            if (string.IsNullOrEmpty(xml))
            {
                throw new ArgumentException("The xml string must not be empty or null.");
            }

            // The type constraint new() requires a parameterless constructor, the same one
            // XmlSerializer needs.
            return Serializer.FromString<T>(xml);
        }
    }
}
