namespace DriverInteropLibrary
{
	/// <summary>
	/// Hosts the security page for a printer.
	/// </summary>
	public unsafe class PrinterSecurityForm
	{
		ISecurityInformation_Printer* _iSecurityInformation;

		HWND__* _hContainerWnd;
		HWND__* _hSecuritySheet;
		HWND__* _hSecurityPage;

		/// <summary>
		/// Detach the page from parent window, so container can destroy parent.
		/// </summary>
		public void Detach() {
			// The page is re-parented to its sheet before the sheet is ended, so that destroying
			// the container's window does not also destroy the page.
			NativeMethods.SetParent( _hSecurityPage, _hSecuritySheet );
			NativeMethods.EndDialog( _hSecuritySheet, 2 );
		}

		#region Public Properties

		/// <summary>
		/// Property for SecurityDACL member.
		/// </summary>
		public string SecurityDACL {
			// Each property builds a new managed copy of the native string, and needs
			// _iSecurityInformation to be set first.
			get{ return new string( _iSecurityInformation->GetDACL() ); }
		}
		/// <summary>
		/// Property for SecuritySACL member.
		/// </summary>
		public string SecuritySACL {
			get{ return new string( _iSecurityInformation->GetSACL() ); }
		}
		/// <summary>
		/// Property for SecurityGroup member.
		/// </summary>
		public string SecurityGroup {
			get{ return new string( _iSecurityInformation->GetGroup() ); }
		}
		/// <summary>
		/// Property for SecurityOwner member.
		/// </summary>
		public string SecurityOwner {
			get{ return new string( _iSecurityInformation->GetOwner() ); }
		}
		/// <summary>
		/// Property for PrinterName member.
		/// </summary>
		public string PrinterName {
			get{ return new string( _iSecurityInformation->GetObjectName() ); }
		}
		/// <summary>
		/// Property for ServerName member.
		/// </summary>
		public string ServerName {
			get{ return new string( _iSecurityInformation->GetServerName() ); }
		}
		#endregion
	}
}
