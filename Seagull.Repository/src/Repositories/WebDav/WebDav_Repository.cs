namespace Seagull.Repository.Repositories.WebDav
{
    internal class WebDav_Repository : Repository
    {
        internal WebDav_Repository(string uriString, RepositorySettings settings)
            : base(uriString)
        {
            _rootFolder = new WebDav_Folder(uriString, settings);
        }
    }
}
