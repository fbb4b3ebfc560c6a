using System;

namespace Seagull.Repository.Exceptions
{
    /// <summary>
    /// Base of the repository's errors.
    /// </summary>
    public class RepositoryException : Exception
    {
        public RepositoryException(string message)
            : base(message)
        {
        }

        public RepositoryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The message is built with string.Format.
        /// </summary>
        public RepositoryException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }

    /// <summary>
    /// Thrown when a path is not a well-formed repository path.
    /// </summary>
    public class InvalidRepositoryPathException : RepositoryException
    {
        public InvalidRepositoryPathException(string message)
            : base(message)
        {
        }

        public InvalidRepositoryPathException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Thrown when a requested repository folder cannot be found.
    /// </summary>
    public class RepositoryFolderNotFoundException : RepositoryException
    {
        public RepositoryFolderNotFoundException(string message)
            : base(message)
        {
        }

        public RepositoryFolderNotFoundException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        }
    }
}
