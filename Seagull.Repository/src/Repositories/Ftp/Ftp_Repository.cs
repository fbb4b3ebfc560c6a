namespace Seagull.Repository.Repositories.Ftp
{
    internal class Ftp_Repository : Repository
    {
        internal Ftp_Repository(string uriString, RepositorySettings settings)
            : base(uriString)
        {
            _rootFolder = new Ftp_Folder(uriString, settings);
        }
    }
}
