namespace TorraTia.ConnectionDialog.Interfaces
{
	/// <summary>
	/// A name that can be user-assigned or built from an Id by the Transformer.
	/// </summary>
	internal interface INumericNamedIdentifier
	{
		string AssignedName { get; set; }

		bool IsUsingAssignedName { get; }

		bool IsSharedName { get; }

		int Id { get; set; }

		string InternalName { get; set; }

		/// <summary>
		/// Friendly user name
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Internal name use not shown to user
		/// </summary>
		string NonDisplayName { get; }

		string UserFriendlyName { get; }

		/// <summary>
		/// Needed to build the internal and user-friendly forms from Id.
		/// </summary>
		INumericNameTransformer Transformer { get; set; }

		bool IsEditable { get; set; }
	}
}
