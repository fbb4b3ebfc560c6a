/*
 * A connection descriptor that adds a file path name.
 */
namespace TorraTia.Interfaces
{
	public interface IFileBasedConnectionDescriptor : IDatabaseConnectionDescriptor
	{
		string PathName { get; set; }
	}
}
