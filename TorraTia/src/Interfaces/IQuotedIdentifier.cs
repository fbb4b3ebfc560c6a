/*
 * Names a schema element with an optional alias and parent, and exposes that name in quoted,
 * escaped, aliased and parent-qualified forms alongside a SyntaxHelper. UnQuoteName takes a name
 * string.
 */
namespace TorraTia.Interfaces
{
	public interface IQuotedIdentifier
	{
		IQuotedIdentifier Parent { get; set; }

		ISyntaxHelper SyntaxHelper { get; set; }

		string Name { get; set; }

		string Alias { get; set; }

		bool HasAlias { get; set; }

		string AliasOrName { get; }

		string QuotedName { get; } // no escape syntax!

		string QuotedEscapedName { get; }

		string QuotedAlias { get; }

		string QuotedEscapedAlias { get; }

		string ParentChildName { get; } // parent.child

		string AliasedParentPlainChildName { get; } // parentAlias.child

		string AliasedParentChildName { get; }

		string QuotedEscapedParentChildName { get; }

		string QuotedEscapedFullName { get; } // adds safe escape syntax parent.child.name

		string QuotedEscapedAliasedParentChildName { get; }

		string QuotedEscapedRecordSetParentedName { get; }

		string UnQuoteName(string name);
	}
}
