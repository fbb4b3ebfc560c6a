namespace Seagull.Repository.Repositories.Librarian {
    /// <summary>
    /// Provides librarian repository specific values and methods
    /// </summary>
    internal class Librarian_Repository : Repository {
        /// <summary>
        /// The root folder is built from the same URI string and receives the repository settings.
        /// </summary>
        internal Librarian_Repository(string uriString, RepositorySettings settings) : base(uriString) {  
           _rootFolder = new Librarian_Folder(uriString, settings);  
        }  
  }
}
