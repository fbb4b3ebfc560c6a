/*
 * A file-system kind for the local machine whose text form is the file: prefix.
 */
using System;

namespace BarTender.Services.Integrations
{
    [Serializable]
    public class LocalFileSystem : FileSystem
    {
        public LocalFileSystem() : base()
        { }

        public override String ToString()
        {
            return "file:";
        }
    }
}
