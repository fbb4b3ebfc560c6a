/*
 * A FileSystem whose only behavior is that ToString returns the "lib:" scheme prefix.
 */
using System;

namespace BarTender.Services.Integrations
{
	/// <summary>
	/// Represents the "lib:" pseudo-file-system scheme.
	/// </summary>
    [Serializable]
    public class LibrarianFileSystem : FileSystem
    {
        #region Overrides of Object

        public override string ToString()
        {
            return "lib:";
        }

        #endregion Overrides of Object
    }
}
