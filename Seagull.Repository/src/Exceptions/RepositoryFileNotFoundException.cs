/*
 * Exception for a repository file that cannot be found. The message is passed as is, or built by
 * string.Format from a format and its arguments.
 */
namespace Seagull.Repository.Exceptions
{
    public class RepositoryFileNotFoundException : RepositoryException
    {
        public RepositoryFileNotFoundException(string message)
            : base(message)
        {

        }

        public RepositoryFileNotFoundException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
