/*
 * Exception for a repository file that already exists. The second constructor builds its message
 * with string.Format from a format and its arguments.
 */
namespace Seagull.Repository.Exceptions
{
    public class RepositoryFileAlreadyExistsException : RepositoryException
    {
        public RepositoryFileAlreadyExistsException(string message)
            : base(message)
        {

        }

        public RepositoryFileAlreadyExistsException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
