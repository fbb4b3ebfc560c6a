/*
 * Holds the value a data target writes to and forwards almost all work to its DataSystem, which
 * may be a plain DataSystem, a FileDataSystem or a WebUrlDataSystem. Value and ValueBytes are
 * stored on that DataSystem, so assigning a new DataSystem replaces them. The ToStringValue and
 * ToStringValueBytes overloads all end in the four-argument form, which hands the variable
 * dictionary on only when SubstituteVariables is true. XML output depends on the DataSystem type:
 * file targets write only the DataSystem element, plain targets only Value and ValueBytes, and web
 * URL targets may write both.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using Seagull.Framework.Serialization;
using System.Threading;

namespace Seagull.Integrations {
   [Serializable]
   public class DataTarget
 {
      #region public properties
      [XmlIgnore]
      public string Path {
         // Reads as an empty string for non-file targets, while the setter throws.
         get { return ((this.DataSystem as FileDataSystem != null)) ? (((FileDataSystem)this.DataSystem).File.Path) : String.Empty; }
         set {
            if(this.DataSystem as FileDataSystem != null) {
               ((FileDataSystem)this.DataSystem).File.Path = value;
            }
            else {
               throw new InvalidOperationException("Set 'Path' is only supported in FileDataSystem");
            }
         }
      }

      [XmlIgnore]
      public ActionTextEncoding Encoding {
         // Unlike Path, reading Encoding on a non-file target also throws.
         get {
            if(this.DataSystem as FileDataSystem != null) {
               return ((FileDataSystem)this.DataSystem).Encoding;
            }
            else {
               throw new InvalidOperationException("Get 'Encoding' is only supported in FileDataSystem");
            }
         }
         set {
            if(this.DataSystem as FileDataSystem != null) {
               ((FileDataSystem)this.DataSystem).Encoding = value;
            }
            else {
               throw new InvalidOperationException("Set 'Encoding' is only supported in FileDataSystem");
            }
         }
      }

      [XmlIgnore]
      public Boolean IsText {
         get {
            if(this.DataSystem as FileDataSystem != null) {
               return ((FileDataSystem)this.DataSystem).IsText;
            }
            else {
               // For non-file targets, a non-empty Value counts as text.
               return !String.IsNullOrEmpty(this.Value);
            }
         }
      }

      [XmlIgnore]
      public Boolean IsBinary {
         get {
            if(this.DataSystem as FileDataSystem != null) {
               return ((FileDataSystem)this.DataSystem).IsBinary;
            }
            else {
               // For non-file targets, IsBinary is independent of IsText, so both can be true at
               // once.
               return this.ValueBytes != null;
            }
         }
      }
      #endregion

      #region public methods
      public void Validate() {
         this.DataSystem.Validate();
      }
      /// <summary>
      /// Throws ArgumentNullException for a null target before delegating.
      /// </summary>
      public static void Validate(DataTarget target) {
         if(target == null) {
            throw new ArgumentNullException("target");
         }
         target.Validate();
      }

      /// <summary>
      /// A null DataTarget converts to an empty string rather than throwing.
      /// </summary>
      public static implicit operator string(DataTarget data) {
         return data != null ? (string)data.Value : string.Empty;
      }

      /// <summary>
      /// A null dictionary is passed down when SubstituteVariables is false.
      /// </summary>
      public string ToStringValue(VariableDictionary variableDictionary, Int32 variableSubstituteLevel, CancellationToken cancelToken) {
         return (this.DataSystem.ToStringValue(this.SubstituteVariables ? variableDictionary : null, variableSubstituteLevel, cancelToken));
      }
      public string ToStringValue(VariableDictionary variableDictionary, Int32 variableSubstituteLevel) {
         return ToStringValue(variableDictionary, variableSubstituteLevel, CancellationToken.None);
      }
      public string ToStringValue(VariableDictionary variableDictionary, CancellationToken cancelToken) {
         // Two is the default substitution level for the string forms that take a dictionary.
         return ToStringValue(variableDictionary, 2, cancelToken);
      }
      public string ToStringValue(VariableDictionary variableDictionary) {
         return (ToStringValue(variableDictionary, CancellationToken.None));
      }
      public byte[] ToStringValueBytes(Encoding encoding, VariableDictionary variableDictionary, Int32 variableSubstituteLevel, CancellationToken cancelToken) {
         return (this.DataSystem.ToStringValueBytes(encoding, this.SubstituteVariables ? variableDictionary : null, variableSubstituteLevel, cancelToken));
      }
      public byte[] ToStringValueBytes(Encoding encoding, VariableDictionary variableDictionary, Int32 variableSubstituteLevel) {
         return (ToStringValueBytes(encoding, variableDictionary, variableSubstituteLevel, CancellationToken.None));
      }
      public byte[] ToStringValueBytes(Encoding encoding, CancellationToken cancelToken) {
         // This form substitutes nothing: it passes a null dictionary and level 1.
         return ToStringValueBytes(encoding, null, 1, cancelToken);
      }
      public byte[] ToStringValueBytes(Encoding encoding) {
         return (ToStringValueBytes(encoding, CancellationToken.None));
      }
      public byte[] ToValueBytes(VariableDictionary variableDictionary, CancellationToken cancelToken) {
         // Passes the dictionary as given, whatever SubstituteVariables is set to.
         return (this.DataSystem.ToValueBytes(variableDictionary, cancelToken));
      }
      public byte[] ToValueBytes(VariableDictionary variableDictionary) {
         return (ToValueBytes(variableDictionary, CancellationToken.None));
      }
      #endregion

      #region static methods
      public static DataTarget CreateFileDataTarget() {
         return new DataTarget() { DataSystem = new FileDataSystem() };
      }
      public static DataTarget CreateWebUrlDataTarget() {
         return new DataTarget() { DataSystem = new WebUrlDataSystem() };
      }
      /// <summary>
      /// Sets Value on the plain DataSystem created by the constructor.
      /// </summary>
      public static DataTarget CreateDataTarget(String value = "") {
         return new DataTarget() { Value = value };
      }
      #endregion

      #region constructors
      /// <summary>
      /// SubstituteVariables starts true to match its DefaultValue(true), and a plain DataSystem
      /// with an empty Value keeps DataSystem non-null for the forwarding members.
      /// </summary>
      public DataTarget() {
         this.SubstituteVariables = true;
         this.DataSystem = new DataSystem() { Value = String.Empty };
      }
      #endregion
      public virtual String ToXML() {
         // Serializes the whole object graph, including the concrete DataSystem type.
         return (Serializer.ToString(this));
      }

      #region public properties
      [XmlElement()]
      [DefaultValue(null)]
      public virtual Byte[] ValueBytes {
         get { return this.DataSystem.ValueBytes; }
         set { this.DataSystem.ValueBytes = value; }
      }
      [XmlElement()]
      public virtual SerializableString Value {
         get { return this.DataSystem.Value; }
         set { this.DataSystem.Value = value; }
      }
      [XmlAttribute]
      [DefaultValue(true)]
      public Boolean SubstituteVariables { get; set; }
      /// <summary>
      /// The element name records the concrete DataSystem type, so a file or web URL system is
      /// restored as the same type on read.
      /// </summary>
      [XmlElement("DataSystem", typeof(DataSystem))]
      [XmlElement("DataSystem.File", typeof(FileDataSystem))]
      [XmlElement("DataSystem.WebUrl", typeof(WebUrlDataSystem))]
      public DataSystem DataSystem { get; set; }
      #endregion
      public Boolean ShouldSerializeValue() {
         // File targets keep their content in the file system, so Value is written only for other
         // systems and only when non-empty.
         return !(this.DataSystem is FileDataSystem) && !String.IsNullOrEmpty(this.Value);
      }
      public Boolean ShouldSerializeValueBytes() {
         return !(this.DataSystem is FileDataSystem) && this.ValueBytes != null;
      }
      public Boolean ShouldSerializeDataSystem() {
         // A plain DataSystem is never written as an element; its content travels through Value
         // and ValueBytes.
         return this.DataSystem is FileDataSystem || this.DataSystem is WebUrlDataSystem;
      }
      #region public methods
      /// <summary>
      /// Throws ArgumentException for null or empty input before deserializing.
      /// </summary>
      public static T FromXML<T>(String xml) where T : new() {
         if(String.IsNullOrEmpty(xml)) {
            throw new ArgumentException("The xml string must not be empty or null.");
         }
         else {
            return Serializer.FromString<T>(xml);
         }
      }
      #endregion
   }
}
