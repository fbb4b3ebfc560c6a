using System;
using System.Security.Principal;
using Seagull.Librarian.Core;
using Seagull.Web.BarTender.Database;

namespace Seagull.Web.BarTender
{
	/// <summary>
	/// Runs code as the signed-in Windows user between construction and Dispose. Intended for use
	/// in a using block.
	/// </summary>
	public class CurrentUserImpersonator : IDisposable
	{
		private WindowsIdentity _identity;
		private User _user;
		private WindowsImpersonationContext _impersonationContext = null;
		private ScopedSecurityContext _librarianScopedSecurityContext;
		
		public WindowsIdentity Identity
		{
			get
			{
				return _identity;
			}
		}

		public User User
		{
			get
			{
				return _user;
			}
		}

		public string UserName
		{
			get
			{
				if (_identity != null)
				{
					return _identity.Name;
				}

				return string.Empty;
			}
		}

		public bool IsImpersonated
		{
			get
			{
				return (_impersonationContext != null);
			}
		}

		public CurrentUserImpersonator(User userToImpersonate)
		{
			_user = userToImpersonate;
			Intialize();
		}

		public CurrentUserImpersonator()
		{
			var userProvider = new UserProvider();
			_user = userProvider.CurrentUser;
			Intialize();
		}

		/// <summary>
		/// This method will initialize things for this instance of the object.
		/// This can be called by the constructor, or if someone creates the object without the 
		/// constructor afterwards this MUST be called to initialize it.
		/// </summary>
		private void Intialize()
		{
			// Created before any early return, so Dispose always has a context to release.
			_librarianScopedSecurityContext = new ScopedSecurityContext();			

			var adminSettingsFactory = new AdminSettingsFactory();
			var currentAdminSettings = adminSettingsFactory.CurrentSettings;

			// When settings are missing, the code still goes on to try impersonation.
			if (currentAdminSettings != null)
			{
				if (currentAdminSettings.AuthenticationType == AuthenticationType.NoAuthentication)
				{
					return;
				}
			}

			// If the user is empty then currently they are not logged in.  No need to impersonate.
			if (_user != null)
			{
				// The placeholder user name for an unauthenticated session is never impersonated.
				if (_user.UserName == UserProvider.UNAUTHENTICATEDUSER)
				{
					return;
				}

				var provider = new WindowsIdentityProvider();
				_identity = provider.CreateIdentity(_user);

				if (_identity != null)
				{
					Impersonate();
				}
				else
				{
					Log.Error("Found user {0} but could not create a WindowsIdentify. Unable to impersonate.", _user.UserName);
				}
			}
			else
			{
				Log.Error("User not specified. Unable to impersonate.");
			}
		}

		public void Impersonate()
		{
			if (_identity != null)
			{
				_impersonationContext = _identity.Impersonate();
			}
		}

		/// <summary>
		/// Releases in reverse order: security context first, then the impersonation is undone,
		/// then the identity is disposed.
		/// </summary>
		public void Dispose()
		{
			if (_librarianScopedSecurityContext != null)
			{
				_librarianScopedSecurityContext.Dispose();
			}

			if (_impersonationContext != null)
			{
				_impersonationContext.Undo();
				_impersonationContext.Dispose();
			}

			if (_identity != null)
			{
				_identity.Dispose();
			}
		}
	}
}
