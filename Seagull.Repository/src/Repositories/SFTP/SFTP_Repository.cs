namespace Seagull.Repository.Repositories.SFTP
{
    internal class SFTP_Repository : Repository
    {
        internal SFTP_Repository(string uriString, RepositorySettings settings)
            : base(uriString)
        {
            _rootFolder = new SFTP_Folder(uriString, settings);
        }
    }
}
