using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Seagull.Framework.Extensions
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Joins the messages of the exception and of all its inner exceptions into one line. An
        /// AggregateException gives the messages of the exceptions it holds instead of its own.
        /// A message repeated by a wrapping exception is given once.
        /// </summary>
        public static string FlattenMessage(this Exception exception)
        {
            var messages = new List<string>();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                var aggregate = e as AggregateException;
                if (aggregate != null)
                {
                    messages.AddRange(aggregate.Flatten().InnerExceptions.Select(FlattenMessage));
                    break;
                }
                messages.Add(e.Message);
            }
            return string.Join(" ", messages.Distinct());
        }

        /// <summary>
        /// True when the file could not be opened because another process holds it open or has
        /// locked a part of it (ERROR_SHARING_VIOLATION or ERROR_LOCK_VIOLATION).
        /// </summary>
        public static bool IsFileLockedOut(this IOException exception)
        {
            int error = exception.HResult & 0xFFFF;
            return error == 32 || error == 33;
        }

        /// <summary>
        /// True when the file could not be created because it already exists (ERROR_FILE_EXISTS or
        /// ERROR_ALREADY_EXISTS).
        /// </summary>
        public static bool FileExists(this IOException exception)
        {
            int error = exception.HResult & 0xFFFF;
            return error == 80 || error == 183;
        }
    }
}
