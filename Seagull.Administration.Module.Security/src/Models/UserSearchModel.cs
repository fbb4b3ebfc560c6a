/*
 * Searches user accounts in Active Directory and on the local machine, and returns one list sorted
 * by Name. The constructor checks once whether the domain can be reached and exposes the answer
 * through a bindable, change-notifying property. Search queries each source selected by the scope
 * flags. When both sources return results, it drops local accounts whose names match a domain
 * account, ignoring case, before sorting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Caliburn.Micro;

using Seagull.Framework.Utility;

using Seagull.Security;

namespace Seagull.Administration.Module.Security.Models
{
    /// <summary>
    /// Handles searches of local and Domain (if available) for user accounts.
    /// </summary>
    public class UserSearchModel : PropertyChangedBase
    {
        #region Fields

        private bool _isDomainSearchAvailable;

        #endregion Fields

        #region Constructor

        public UserSearchModel()
        {
            // Connectivity is checked only here and the setter is private, so the flag reflects
            // the domain state when the model was created.
            IsDomainSearchAvailable = ActiveDirectoryManager.CanConnect();
        }
        
        #endregion Constructor

        #region Properties

        public bool IsDomainSearchAvailable
        {
            get { return _isDomainSearchAvailable; }
            private set
            {
                // Notifying only on a real change keeps bound views from refreshing when the value
                // is unchanged.
                if (value != _isDomainSearchAvailable)
                {
                    _isDomainSearchAvailable = value;
                    NotifyOfPropertyChange(() => IsDomainSearchAvailable);
                }
            }
        }

        #endregion Properties

        #region Methods

        public List<UserAccount> Search(string searchText, UserSearchScope scope)
        {
            // Need something to match against
            if (string.IsNullOrWhiteSpace(searchText))
            {
                // Null or whitespace-only text is replaced with an empty string, so both Find
                // calls always receive a non-null argument.
                searchText = string.Empty;
            }

            IEnumerable<UserAccount> domainResults = null, localResults = null;

            // If the user want domain search results
            if (scope.HasFlag(UserSearchScope.SearchDomain))
            {
                domainResults = ActiveDirectoryManager.Find(searchText);
            }

            // If the user wants local search results
            if (scope.HasFlag(UserSearchScope.SearchLocal))
            {
                localResults = LocalAccountManager.Find(searchText);
            }

            // Manully combining the result lists is necessary to
            // to allow for unique queries.
            if (domainResults != null && localResults == null)
            {
                return domainResults.OrderBy(user => user.Name).ToList();
            }

            if (domainResults == null && localResults != null)
            {
                return localResults.OrderBy(user => user.Name).ToList();
            }

            // Both names are lowercased before comparing. A local "Admin" and a domain "admin"
            // therefore count as one account, and only the domain entry is kept.
            var uniqueLocalResults = localResults.Where(
                lr => !domainResults.Any(
                    dr => dr.Name.ToLower() == lr.Name.ToLower()));
            var combinedResults = domainResults.ToList();
            combinedResults.AddRange(uniqueLocalResults);

            // The merged list is ordered by Name only after combining, so domain and local
            // accounts end up interleaved rather than grouped by source.
            return combinedResults.OrderBy(user => user.Name).ToList();
        }

        #endregion Methods
    }
}
