namespace DriverInteropLibrary
{
	/// <summary>
	/// Reads the security descriptor parts of a named object.
	/// </summary>
	public partial class SecurityInfo
	{
		private string _objectName;
		private SecurityObjectType _objectType;

		/// <summary>
		/// static constructor that turns on the security privileges needed to read the security descriptors
		/// </summary>
		static SecurityInfo()
		{
			// Runs once per process, before the first SecurityInfo is created or used, so the
			// privileges are enabled before any descriptor read.
			EnableSecurityPrivileges();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="objectName">The name of the object that we should obtain the security information for.</param>
		/// <param name="objectType">The type of the object that we should obtain the security information for.</param>
		public SecurityInfo(string objectName, SecurityObjectType objectType)
		{
			_objectName = objectName;
			_objectType = objectType;
		}

		/// <summary>
		/// Gets the DACL of the object.
		/// </summary>
		public string DACL {
			// The numbers passed select which part of the descriptor is read: 4 for the DACL, 8
			// for the SACL, 1 for the owner and 2 for the group.
			get{ return GetNamedSecuritySDDL(4); }
		}

		/// <summary>
		/// Gets the SACL of the object.
		/// </summary>
		public string SACL {
			// Reading the SACL is the part that relies on the privileges enabled in the static
			// constructor.
			get{ return GetNamedSecuritySDDL(8); }
		}

		/// <summary>
		/// Gets the owner of the object.
		/// </summary>
		public string Owner {
			get{ return GetNamedSecuritySDDL(1); }
		}

		/// <summary>
		/// Gets the group of the object.
		/// </summary>
		public string Group {
			get{ return GetNamedSecuritySDDL(2); }
		}
	}
}
