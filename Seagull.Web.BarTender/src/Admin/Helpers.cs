using System;
using System.Collections.Generic;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using Seagull.Security;

namespace Seagull.Web.BarTender.Admin
{
/// <summary>
/// Holds the search inputs and the sorted account list used when granting access to local or domain
/// accounts.
/// </summary>
public class UserAccountBrowser
{
    public string Location { get; set; }
    public string SearchText { get; set; }

    public List<UserAccountData> UserAccounts { get; private set; }

    public bool CanGetDomainAccounts { get; private set; }

    // Default constructor
    public UserAccountBrowser()
    {
        UserAccounts = new List<UserAccountData>();
        CanGetDomainAccounts = false;
        Location = String.Empty;
        SearchText = String.Empty;
    }

    public void InitializeUserAccountsList()
    {
        // In demo mode no accounts are looked up, so UserAccounts stays empty and
        // CanGetDomainAccounts stays false.
        if (ServerSettings.DemoMode)
        {
            return;
        }

        // The cast assumes the current request is served by an MVC handler, since the UrlHelper is
        // built from its request context.
        MvcHandler handler = (MvcHandler)System.Web.HttpContext.Current.Handler;
        UrlHelper urlHelper = new UrlHelper(handler.RequestContext);

        if (null == SearchText)
        {
            SearchText = String.Empty;
        }

        // Impersonate the user and use their credentials to execute the following code that gathers up local and domain users
        // The impersonator "context" will be disposed upon leaving this code block and revert back to app pool user or 
        // demand credentials.
        List<UserAccount> users = null;
        using (CurrentUserImpersonator impersonator = new CurrentUserImpersonator())
        {
            // OK to query to see whether search for the domain account works
            CanGetDomainAccounts = ActiveDirectoryManager.CanConnect();

            // If nothing specified, default choice is the domain (but only if the search for user domain worked above)
            if (String.IsNullOrEmpty(Location))
            {
                // An empty Location is replaced here, so after this call it always names either
                // the domain or the local store.
                Location = ((CanGetDomainAccounts) ? "domain" : "local");
            }

            // Any unknown Location value falls back to a local search. "domain" returns nothing
            // when the domain cannot be reached, so users stays null.
            switch (Location.ToLowerInvariant())
            {
                case "local":
                    users = LocalAccountManager.Find(SearchText);
                    break;
                case "domain":
                    if (CanGetDomainAccounts)
                    {
                        users = ActiveDirectoryManager.Find(SearchText);
                    }
                    break;
                default:
                    users = LocalAccountManager.Find(SearchText);
                    break;
            }
        }

        // A null result from either search, or a domain search that was skipped, ends up as an
        // empty list rather than an error.
        if (null == users)
        {
            users = new List<UserAccount>();
        }

        foreach (UserAccount user in users)
        {
            // Results are appended, so calling this twice on the same instance lists each account
            // twice.
            UserAccounts.Add(new UserAccountData(user, urlHelper));
        }

        // CompareTo is culture-sensitive and throws if an account has a null DisplayName.
        UserAccounts.Sort((x, y) => x.DisplayName.CompareTo(y.DisplayName));
    }
}

/// <summary>
/// One row of the account list box. Value carries the JSON the page sends back when an account is
/// chosen.
/// </summary>
public class UserAccountData
{
    //User's Name.
    public string DisplayName { get; set; }

    // Domain\Name of the account.
    public string VisibleUsersListboxDisplayName { get; set; }
    
    //Contains DisplayName, SecurityID, and Domain.
    public string Value { get; set; }
    
    //Icon to represent a group or a user.
    public string ImageURL { get; set; }

    // Default constructor
    public UserAccountData()
    {
        Initialize();
    }

    public UserAccountData(UserAccount userAccount, UrlHelper urlHelper)
    {
        // A null account gives a row of empty strings instead of throwing.
        if (null == userAccount)
        {
            Initialize();
            return;
        }

        this.DisplayName = userAccount.Name;
        // Only AccountType.User gets the user icon. Domain, Local and any other type get the group
        // icon.
        switch (userAccount.AccountType)
        {
            case AccountType.User:
                this.ImageURL = urlHelper.Content("~/Content/Images/user.png");
                break;
            case AccountType.Domain:
            case AccountType.Local:
            default:
                this.ImageURL = urlHelper.Content("~/Content/Images/group.png");
                break;
        }

        this.VisibleUsersListboxDisplayName = userAccount.Domain + "\\" + userAccount.Name;

        JavaScriptSerializer js = new JavaScriptSerializer();
        // The JSON keys DisplayName, SecurityID, Domain and VisibleUsersListboxDisplayName are
        // what the client reads, so renaming them changes what the page receives.
        this.Value = js.Serialize(new { DisplayName = this.DisplayName, SecurityID = userAccount.SID, Domain = userAccount.Domain, VisibleUsersListboxDisplayName = this.VisibleUsersListboxDisplayName });
    }

    private void Initialize()
    {
        this.DisplayName = String.Empty;
        this.VisibleUsersListboxDisplayName = String.Empty;
        this.Value = String.Empty;
        this.ImageURL = String.Empty;
    }
}

public class ValidationMessage
{
    public Guid Id { get; set; }
    public string Message { get; set; }
    public int Position { get; set; }

    public ValidationMessage(Guid guid, string message, int position)
    {
        this.Id = guid;
        this.Message = message;
        this.Position = position;
    }
}
}
