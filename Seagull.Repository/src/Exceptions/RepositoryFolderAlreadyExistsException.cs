/*
 * Exception for a repository folder that already exists. The message is passed as is, or built by
 * string.Format from a format and its arguments.
 */
namespace Seagull.Repository.Exceptions
{
    public class RepositoryFolderAlreadyExistsException : RepositoryException
    {
        public RepositoryFolderAlreadyExistsException(string message)
            : base(message)
        {

        }

        public RepositoryFolderAlreadyExistsException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
