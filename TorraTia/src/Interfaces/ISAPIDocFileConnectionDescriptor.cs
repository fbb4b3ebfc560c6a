/*
 * A file-based connection descriptor with IDoc and parser file paths, provider parameters, a table
 * name, and a table schema update.
 */
using TorraTia.Model;

namespace TorraTia.Interfaces
{
	public interface ISAPIDocFileConnectionDescriptor : IFileBasedConnectionDescriptor
	{
		string IDocFilePathName { get; set; }

		string ParserFilePathName { get; set; }

		string ProviderParametersString { get; set; }

		string TableName { get; }

		bool UpdateFieldSchema(TableDescriptor table);
	}
}
