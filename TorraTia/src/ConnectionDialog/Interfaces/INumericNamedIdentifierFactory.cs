/*
 * Creates an identifier of type T from a number and optional extra context.
 */
namespace TorraTia.ConnectionDialog.Interfaces
{
	internal interface INumericNamedIdentifierFactory<T>
	{
		T CreateIdentifier(int idNumber, object additionalContext = null);
	}
}
