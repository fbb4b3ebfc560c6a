/*
 * Converts between numbers, internal names and user-friendly names, configured by an internal name
 * prefix and a user-friendly format. Every conversion returns a bool for success and hands its
 * result through an out parameter.
 */
namespace TorraTia.ConnectionDialog.Interfaces
{
	internal interface INumericNameTransformer
	{
		string InternalNamePrefix { get; set; }
		string UserFriendlyFormat { get; set; }

		bool IsInternalName(string name);
		bool IsUserFriendlyName(string name);

		bool ToUserFriendlyName(int number, out string userFriendlyName);
		bool ToUserFriendlyName(string internalName, out string userFriendlyName);
		bool ExtractUserFriendyNumber(string userFriendlyName, out int number);

		bool ToInternalName(int number, out string internalName);
		bool ToInternalName(string userFriendlyName, out string internalName);
		bool ExtractInternalNumber(string internalName, out int number);
	}
}
