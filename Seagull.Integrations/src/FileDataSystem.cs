/*
 * Supplies action data by reading a file instead of holding it in memory. `Encoding` decides which
 * read path works: `Binary` serves bytes through `ValueBytes` and `ToValueBytes`, and any other
 * value serves decoded text through `Value` and `ToStringValue`. The two `To…` methods first
 * resolve the file system and path against the run's variables and then read the file. The plain
 * property getters use `File` exactly as stored. Setting either value throws, because the content
 * always comes from the file.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Repository;
using Seagull.Repository.Exceptions;
using Seagull.Repository.FileTargets; 

namespace Seagull.Integrations
{
    /// <summary>
    /// FileDataSystem has properties of file encodings, etc.
    /// </summary>
    [Serializable]
    public class FileDataSystem : DataSystem
    {
        #region contructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public FileDataSystem()
        {
            // XML deserialization starts from this constructor and then overwrites `File` and
            // `Encoding` with the stored element and attribute, so these are only the defaults.
            File = new FileTarget();
            Encoding = ActionTextEncoding.UnicodeUTF8;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="encoding">File encoding</param>
        public FileDataSystem(string path, ActionTextEncoding encoding = ActionTextEncoding.UnicodeUTF8)
        {
            File = new FileTarget() { Path = path };
            Encoding = encoding;
        }
        #endregion

        #region properties

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        [XmlElement()]
        public FileTarget File { get; set; }

        /// <summary>
        /// Exactly one of `IsBinary` and `IsText` is true, so at most one of `ValueBytes` and
        /// `Value` can return data for a given instance.
        /// </summary>
        [XmlIgnore]
        public bool IsBinary
        {
            get { return Encoding == ActionTextEncoding.Binary; }
        }

        [XmlIgnore]
        public bool IsText
        {
            get { return !IsBinary; }
        }

        /// <summary>
        /// Gets or sets the encoding of the file.
        /// </summary>
        [XmlAttribute()]
        [System.ComponentModel.DefaultValue(ActionTextEncoding.UnicodeUTF8)]
        public ActionTextEncoding Encoding { get; set; }
        #endregion

        #region override pubic methods / properties from DataSystem
        [XmlIgnore]
        public override byte[] ValueBytes
        {
            get
            {
                // Reads the whole file on every access. It returns null for a text encoding, a
                // blank path or a missing file object.
                if (File != null && !string.IsNullOrWhiteSpace(File.Path) && IsBinary)
                {
                    var file = File.File;
                    if (file != null)
                        return file.ReadAllBytes(File.CancelToken);
                }
                return null;
            }
            set { throw new InvalidOperationException("Set 'ValueByates' is not supported in FileDataSystem"); }
        }

        [XmlIgnore]
        public override Framework.Serialization.SerializableString Value
        {
            get
            {
                // Mirror of `ValueBytes`: text is decoded with the configured encoding, and binary
                // files yield null.
                if (File != null && !string.IsNullOrWhiteSpace(File.Path) && IsText)
                {
                    var file = File.File;
                    if (file != null)
                        return file.ReadAllText(Encoding.ToSystemTextEncoding(), File.CancelToken, true);
                }
                return null;
            }
            set { throw new InvalidOperationException("Set 'Value' is not supported in FileDataSystem"); }
        }

        /// <summary>
        /// Validate the integrity of the file path.
        /// </summary>
        public override void Validate()
        {
            // Replaces the base check on in-memory data. Here only the path and the encoding are
            // checked.
            if (File == null || string.IsNullOrWhiteSpace(File.Path))
                throw new InvalidIntegrationActionException(Properties.Resources.Msg_DataSystem_FilePathIsEmpty);
            // Existence is checked only when neither the path nor the file system still contains
            // variables. Otherwise the real location is known only after substitution at run time.
            if (!DynamicConcurrentDictionary.HasUnresolvedVariables(File.Path) && !File.FileSystem.IsUnresolvedFileSystem)
            {
                if (!File.Exists)
                    throw new RepositoryFileNotFoundException(string.Format(Properties.Resources.Msg_DataSystem_FileNotFound, File.Path));
            }
            if (IsText)
            {
                try
                {
                    // The converted encoding is discarded. The call only proves that the code page
                    // maps to a .NET encoding, and any failure is rethrown with the encoding and
                    // the original message.
                    Encoding.ToSystemTextEncoding();
                }
                catch (Exception ex)
                {
                    throw new InvalidIntegrationActionException(Properties.Resources.Msg_TextEncoding_Unsupported_CodePage, Encoding, ex.Message);
                }
            }
        }

        /// <summary>
        /// Gets the file content as string value with substitution of variables.
        /// </summary>
        public override string ToStringValue(VariableDictionary variableDictionary, int variableSubstituteLevel, CancellationToken cancelToken)
        {
            // The path is substituted once, while the file content is substituted according to
            // `variableSubstituteLevel`. Unlike the base class, there is no range check on the
            // level: 0 or below returns the raw text, 1 uses `Substitute`, and 2 or more uses
            // `SubstituteTwice`.
            var realPath = File.Path;
            var fileTarget = File.ResolveFileSystem(variableDictionary);
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(realPath))
            {
                fileTarget.Path = variableDictionary.Substitute(realPath);
            }
            fileTarget.CancelToken = cancelToken;
            if (fileTarget != null && !string.IsNullOrWhiteSpace(fileTarget.Path) && IsText)
            {
                var file = fileTarget.File;
                if (file != null)
                {
                    var fileTextRead = file.ReadAllText(Encoding.ToSystemTextEncoding(), File.CancelToken, true);

                    if (variableDictionary != null && variableSubstituteLevel > 0 && !string.IsNullOrEmpty(fileTextRead))
                    {
                        if (variableSubstituteLevel == 1)
                            return variableDictionary.Substitute(fileTextRead);
                        else
                            return variableDictionary.SubstituteTwice(fileTextRead);
                    }
                    else
                        return fileTextRead;
                }
            }
            // Reached for binary files, a blank resolved path or no file object.
            return null;
        }

        /// <summary>
        /// Get the file content as byte array whithout conversion.
        /// </summary>
        public override byte[] ToValueBytes(VariableDictionary variableDictionary, CancellationToken cancelToken)
        {
            // Resolves the file system and path exactly as `ToStringValue` does. The bytes are
            // returned unchanged, with no substitution of their content.
            var realPath = File.Path;
            var fileTarget = File.ResolveFileSystem(variableDictionary);
            if (DynamicConcurrentDictionary.HasUnresolvedVariables(realPath))
            {
                fileTarget.Path = variableDictionary.Substitute(realPath);
            }
            fileTarget.CancelToken = cancelToken;
            if (fileTarget != null && !string.IsNullOrWhiteSpace(fileTarget.Path) && IsBinary)
            {
                var file = fileTarget.File;
                if (file != null)
                    return file.ReadAllBytes(cancelToken);
            }
            return null;
        }
        #endregion
    }
}
