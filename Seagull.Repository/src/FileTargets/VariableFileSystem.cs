using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Repository.Annotations;
using Seagull.Repository.Properties;

namespace Seagull.Repository.FileTargets
{
    [Serializable]
    [UsedImplicitly]
    public class VariableFileSystem : FileSystem
    {
        public VariableFileSystem()
        {
            Name = string.Empty;
        }

        #region [  P R O P E R T I E S ]

        [DefaultValue("")]
        [XmlAttribute]
        public string Name { get; set; }

        public override string ToString()
        {
            return string.Format("variable://{0}", Name);
        }

        [XmlIgnore]
        public override RepositorySettings Settings
        {
            get { throw new NotImplementedException(Resources.Msg_VariableFileSystem_NotImplemented); }
        }

        [XmlIgnore]
        public override bool IsUnresolvedFileSystem
        {
            get { return true; }
        }

        [XmlIgnore]
        public override string RootPath
        {
            get { return string.Empty; }
        }

        #endregion [ P R O P E R T I E S ]

        #region [  M E T H O D S  ]

        public override FileSystem Substitute(DynamicConcurrentDictionary variableDictionary)
        {
            // The value found is substituted again, so a variable that names another variable
            // resolves along the chain. A null value, or one that is not a FileSystem, ends in an
            // ArgumentException.
            var fileSystem = variableDictionary[Name] as FileSystem;
            if (fileSystem!=null)
                return fileSystem.Substitute(variableDictionary);
            else
                throw new ArgumentException(string.Format(Resources.Msg_VariableFileSystem_ReferenceNotFound, Name));
        }

        public override bool IsCompatiblePath(string path)
        {
            return false;
        }

        public override bool IsSameFileSystem(FileSystem fileSystem)
        {
            return false;
        }

        #endregion [ M E T H O D S  ]
    }
}
