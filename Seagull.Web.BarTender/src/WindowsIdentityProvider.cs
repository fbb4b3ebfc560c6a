namespace Seagull.Web.BarTender
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Runtime.InteropServices;
  using System.Security.Principal;
  using Seagull.Web.BarTender.Database;

  public class WindowsIdentityProvider
  {
    public WindowsIdentityProvider()
    {
    }

    /// <summary>
    /// Verifies if the username and password combination are valid, and the user is allowed to logon.
    /// </summary>
    /// <param name="modelUserName">According to the local proivder's model, <seealso comref="LocalUserProvider.LoadUser"/></param>
    /// <param name="modelPassword">The password for the model, if it exists.</param>
    /// <returns>Returns true if the authentication was successful; otherwise false if the username/password was incorrect</returns>
    public bool AuthenticateUser(string modelUserName, string modelPassword)
    {
      string username = string.Empty;
      string domain = string.Empty;

      IntPtr winLogonToken = IntPtr.Zero;

      User.SplitUserAndDomainName(modelUserName, out username, out domain);

      try
      {
        if (Win32NativeMethods.LogonUser(username, domain, modelPassword, (int)LogonType.LOGON32_LOGON_NETWORK, (int)LogonProvider.LOGON32_PROVIDER_DEFAULT, ref winLogonToken) != 0)
        {
          Log.Trace("User {0}\\{1} authenticated", domain, username);
          return true;
        }
        else
        {
          Log.Warning("Authentication failed for {0}\\{1}", domain, username);
          return false;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex, "Exception while authenticating user");
      }
      finally
      {
        if (winLogonToken != IntPtr.Zero)
        {
          Win32NativeMethods.CloseHandle(winLogonToken);
        }
      }

      return false;
    }

    public WindowsIdentity CreateIdentity(User user)
    {
      if (user == null)
        return null;

      return this.CreateIdentity(user.UserName, StringEncryptor.Decrypt(user.Password, UserProvider.PASSKEY));
    }

    /// <summary>
    /// Generates a primary token with the user context for the native windows user; useful to impersonate the user
    /// to be able to use the closet equivalent windows identity and roles to enforny rules.
    /// </summary>
    /// <param name="modelUserName">According to the local proivder's model, <seealso comref="LocalUserProvider.LoadUser"/></param>
    /// <param name="password">The password for the model, if it exists.</param>
    /// <returns></returns>
    public WindowsIdentity CreateIdentity(string modelUserName, string password)
    {
      // short cirtcut the unauthenticated users
      if (modelUserName == UserProvider.UNAUTHENTICATEDUSER && password == UserProvider.UNAUTHENTICATEDPASSWORD)
      {
        return null;
      }

      return this.CreateIdentity(modelUserName, password, LogonType.LOGON32_LOGON_INTERACTIVE, LogonProvider.LOGON32_PROVIDER_DEFAULT);
    }

    /// <summary>
    /// Generates a primary token with the user context for the native windows user; useful to impersonate the user
    /// to be able to use the closet equivalent windows identity and roles to enforny rules.
    /// </summary>
    /// <param name="modelUserName">According to the local proivder's model, <seealso comref="LocalUserProvider.LoadUser"/></param>
    /// <param name="password">The password for the model, if it exists.</param>
    /// <param name="logonType">LOGON32_LOGON_INTERACTIVE or LOGON32_LOGON_NETWORK</param>
    /// <param name="logonProvider">The logon provider, e.g. LOGON32_PROVIDER_DEFAULT</param>
    /// <returns></returns>
    private WindowsIdentity CreateIdentity(string modelUserName, string password, LogonType logonType, LogonProvider logonProvider)
    {
      string username = string.Empty;
      string domain = string.Empty;

      User.SplitUserAndDomainName(modelUserName, out username, out domain);
      WindowsIdentity identity = null;

      IntPtr winLogonToken = IntPtr.Zero;
      IntPtr primaryToken = IntPtr.Zero;

      try
      {
        if (Win32NativeMethods.LogonUser(username, domain, password, (int)logonType, (int)logonProvider, ref winLogonToken) != 0)
        {
          if (Win32NativeMethods.DuplicateToken(winLogonToken, (int)Win32NativeMethods.SecurityImpersonationLevel.SecurityImpersonation, ref primaryToken) != 0)
          {
            identity = new WindowsIdentity(primaryToken);
          }
        }
        else
        {
          Log.Exception(new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error()), "Could not create logon token");
        }
      }
      finally
      {
        if (winLogonToken != IntPtr.Zero)
        {
          Win32NativeMethods.CloseHandle(winLogonToken);
        }

        if (primaryToken != IntPtr.Zero)
        {
          Win32NativeMethods.CloseHandle(primaryToken);
        }
      }

      return identity;
    }
  }
}
