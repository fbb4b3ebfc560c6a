/*
 * Carries the state of a document browsing page: root folder and relative path, search text, admin
 * and user settings, breadcrumbs, listed items and view options. Three computed properties derive
 * display values from this state: whether to show a home button, the signed-in user's name, and
 * the folder browser node to select.
 */
using System.Collections.Generic;
using System.Web;
using Seagull.Web.BarTender.Database;

namespace Seagull.Web.BarTender.PrintPortal
{
   public class DocumentBrowseViewModel
   {
      public string RootFolderName { get; set; }

      public string RelativePath { get; set; }

      public string SearchText { get; set; }

      public AdminSettings AdminSettings { get; set; }

      public UserSetting UserSettings { get; set; }

      public List<BreadcrumbItem> BreadCrumbList { get; set; }

      public List<RepositoryBrowserItem> BrowserItems { get; set; }

      public ViewMode ViewMode { get; set; }

      public int ZoomSliderPosition { get; set; }

      public bool ShowDocumentExtensions { get; set; }

      public int RootFolderCount { get; set; }

      public bool ShowHomeButton
      {
         get
         {
            if (this.AdminSettings == null)
               return false;

            // The home button shows only when the folder navigator is hidden, there is more than
            // one root folder and a root folder is set. Null admin settings hide it.
            return !this.AdminSettings.ShowFolderNavigator && this.RootFolderCount > 1 && !string.IsNullOrEmpty(this.RootFolderName);
         }
      }

      public string CurrentUserName
      {
         get
         {
            // With authentication off, or no user or identity on the current request, no name is
            // shown.
            if (!AdminSettingsFactory.IsAuthenticationCurrentlyEnabled || HttpContext.Current.User == null || HttpContext.Current.User.Identity == null)
               return string.Empty;

            var userName = HttpContext.Current.User.Identity.Name;
            // The placeholder name for unauthenticated users is shown as empty.
            if (HttpContext.Current.User.Identity.Name == UserProvider.UNAUTHENTICATEDUSER)
            {
               return string.Empty;
            }

            return userName;
         }
      }

      public string SelectedFolderBrowserNodeName
      {
         get
         {
            if (string.IsNullOrEmpty(this.RootFolderName))
            {
               return string.Empty;
            }
            if (string.IsNullOrEmpty(RelativePath))
            {
               return RootFolderName;
            }
            // For example, root "Labels" with path "Shipping/Boxes" gives "Labels/Shipping/Boxes".
            // An empty path selects the root itself, and no root selects nothing.
            return RootFolderName + "/" + this.RelativePath;
         }
      }
   }
}
