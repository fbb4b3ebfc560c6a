namespace BarTender.Services.Integrations
{
    using System;

    /// <summary>
    /// Specifies common information about how to connect to a Dropbox file system.
    /// </summary>
    [Serializable]
    public class DropboxFileSystem : AccountNamedFileSystem
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public DropboxFileSystem() { }
        #endregion Constructor

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// The string value of this instance.
        /// </returns>
        public override string ToString()
        {
            return $"Dropbox://{AccountName}";
        }
    }
}
