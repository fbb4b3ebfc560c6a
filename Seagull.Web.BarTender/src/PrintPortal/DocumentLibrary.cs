/*
 * Describes one document library: it is either built empty through the parameterless constructor
 * or loaded from a DocumentLibrary XML node, and ExportToXml writes it back using the same element
 * names. Both constructors call Initialize first, so every property starts at a known default and
 * IsValid starts false. Value holds a JSON snapshot of the object, and it changes only when
 * UpdateValue runs. The remaining methods answer separate questions: who may see the library, how
 * its Location maps onto the application root, and whether its name and path pass the checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Seagull.Forms;
using Seagull.Repository;

namespace Seagull.Web.BarTender.PrintPortal
{
    // Describes a single document library: its name, its location on disk or in
    // the repository, and which users and groups may see it.
    public class DocumentLibrary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string CustomName { get; set; }
        public string Location { get; set; }
        public string RelativePath { get; set; }
        public string FilterString { get; set; }
        public bool UseCustomTitle { get; set; }
        public bool UseCustomImage { get; set; }
        public bool IsPublicRootFolder { get; set; }
        /// <summary>
        /// Filled from the ValidVisibleUsers element. Each entry supplies a SID string that
        /// IsVisibleToUser compares against, and an empty list lets every non-null identity see the
        /// library.
        /// </summary>
        public List<UserAccountInfo> ValidVisibleGroups { get; set; }
        /// <summary>
        /// Stays null after the parameterless constructor, because only LoadFromXElement and
        /// explicit UpdateValue calls assign it.
        /// </summary>
        public string Value { get; set; }

        [ScriptIgnore]
        public string LibraryDisplayName
        {
            get
            {
                // CustomName is used only when UseCustomTitle is true and CustomName has text. For
                // example, UseCustomTitle true with an empty CustomName still shows Name.
                if (!UseCustomTitle || string.IsNullOrEmpty(CustomName))
                {
                    return Name;
                }
                return CustomName;
            }
        }

        /// <summary>
        /// Private set, so only the constructors decide validity: the parameterless one always sets
        /// it true, and the XML one sets it true only when LoadFromXElement succeeds.
        /// </summary>
        public bool IsValid { get; private set; }

        public DocumentLibrary()
        {
            Initialize();
            // Initialize has just reset IsValid to false, so this assignment must come after that
            // call.
            IsValid = true;
        }

        public DocumentLibrary(XElement libraryElement)
        {
            // Runs before loading so that a node which fails part way leaves empty strings and an
            // empty list behind, not nulls.
            Initialize();
            if (LoadFromXElement(libraryElement))
            {
                IsValid = true;
            }
        }

        private void Initialize()
        {
            Id = Guid.Empty;
            Name = string.Empty;
            CustomName = string.Empty;
            FilterString = string.Empty;
            Location = string.Empty;
            RelativePath = string.Empty;
            UseCustomTitle = false;
            UseCustomImage = false;
            IsPublicRootFolder = false;
            ValidVisibleGroups = new List<UserAccountInfo>();
            IsValid = false;
        }

        // Reads the library settings from a DocumentLibrary xml node. Returns true
        // if the node held an id, a name and a location.
        private bool LoadFromXElement(XElement libraryElement)
        {
            // The node name is compared ignoring case, so "DOCUMENTLIBRARY" is accepted too. A
            // null node is logged with an empty name.
            if (libraryElement == null || libraryElement.Name.ToString().ToLowerInvariant() != "documentlibrary")
            {
                var nodeName = libraryElement != null ? libraryElement.Name.ToString() : string.Empty;
                Log.Error("Specified xml node was not valid. Name={0}", nodeName);
                return false;
            }

            // An Id that comes back as Guid.Empty stops the load before any child element is read.
            Id = libraryElement.AttributeAsGuid("Id", Guid.Empty);
            if (Id == Guid.Empty)
            {
                Log.Error("Could not find ID Guid for document library node.");
                return false;
            }

            foreach (var element in libraryElement.Elements())
            {
                // Child names are also matched ignoring case. A repeated scalar element overwrites
                // the earlier one, and an unknown element is logged and skipped without failing
                // the load.
                switch (element.Name.ToString().ToLowerInvariant())
                {
                    case "name":
                        Name = GetElementValue(element);
                        break;
                    case "customname":
                        CustomName = GetElementValue(element);
                        break;
                    case "location":
                        Location = GetElementValue(element);
                        RelativePath = element.AttributeAsString("RelativePath", string.Empty);
                        break;
                    case "filterstring":
                        FilterString = GetElementValue(element);
                        break;
                    case "usecustomtitle":
                        // A flag is true only when its text equals "true" ignoring case, so "1" or
                        // "yes" read as false.
                        UseCustomTitle = GetElementValue(element).ToLowerInvariant() == "true";
                        break;
                    case "usecustomimage":
                        UseCustomImage = GetElementValue(element).ToLowerInvariant() == "true";
                        break;
                    case "ispublicrootfolder":
                        IsPublicRootFolder = GetElementValue(element).ToLowerInvariant() == "true";
                        break;
                    case "validvisibleusers":
                        // Unlike the switch above, this picks only children named exactly
                        // "UserAccountInfo". Accounts that report IsValid false are dropped
                        // quietly.
                        foreach (var accountElement in element.Elements("UserAccountInfo"))
                        {
                            var account = new UserAccountInfo(accountElement);
                            if (account.IsValid)
                            {
                                ValidVisibleGroups.Add(account);
                            }
                        }
                        break;
                    default:
                        Log.Error("Unrecognized property {0}", element.Name.ToString());
                        break;
                }
            }

            // Runs before the final check, so Value is filled even when this method returns false.
            UpdateValue();

            return Id != Guid.Empty && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Location);
        }

        // Refreshes the serialized form of this library.
        public void UpdateValue()
        {
            // Every public property that is not marked ScriptIgnore goes into the JSON, including
            // IsValid, with Value cleared first, so call this again after any change.
            Value = null;
            Value = new JavaScriptSerializer().Serialize(this);
        }

        private string GetElementValue(XElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }
            // XElement.Value joins the text of all descendant nodes.
            return element.Value ?? string.Empty;
        }

        public XElement ExportToXml()
        {
            // Uses the names LoadFromXElement reads, so a library survives a round trip. Value and
            // IsValid are not written, and the booleans come out as "true"/"false", which the
            // reader accepts.
            var visibleUsers = new XElement("ValidVisibleUsers");
            foreach (var account in ValidVisibleGroups)
            {
                visibleUsers.Add(account.ExportToXml());
            }

            return new XElement("DocumentLibrary",
                new XAttribute("Id", Id),
                new XElement("Name", Name),
                new XElement("CustomName", CustomName),
                new XElement("Location",
                    new XAttribute("RelativePath", RelativePath),
                    Location),
                new XElement("FilterString", FilterString),
                new XElement("UseCustomTitle", UseCustomTitle),
                new XElement("UseCustomImage", UseCustomImage),
                new XElement("IsPublicRootFolder", IsPublicRootFolder),
                visibleUsers);
        }

        // Returns true if the given user, or one of the groups the user belongs to,
        // may see this library.
        public bool IsVisibleToUser(WindowsIdentity identity)
        {
            if (identity == null)
            {
                return false;
            }

            // Public libraries, and libraries with no listed accounts, are visible to every
            // non-null identity.
            if (IsPublicRootFolder || ValidVisibleGroups.Count == 0)
            {
                return true;
            }

            foreach (var account in ValidVisibleGroups)
            {
                SecurityIdentifier accountSid;
                try
                {
                    // A SID string that cannot be parsed is logged, and that account is skipped
                    // while the others are still checked.
                    accountSid = new SecurityIdentifier(account.SID);
                }
                catch (Exception exc)
                {
                    Log.Exception(exc, "Could not create SecurityIdentifier for SID {0}", account.SID);
                    continue;
                }

                if (object.Equals(identity.User, accountSid))
                {
                    return true;
                }

                // Only group references that are SecurityIdentifier instances are compared. Any
                // match on the user or a group returns at once.
                foreach (IdentityReference reference in identity.Groups)
                {
                    var groupSid = reference as SecurityIdentifier;
                    if (groupSid != null && object.Equals(accountSid, groupSid))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Works out the relative path of the library from its location, and turns
        // a relative location into a full path below the application root.
        public void UpdateLibraryRelativePathAndLocation()
        {
            // Needs HttpContext.Current. Forward slashes become backslashes and the trailing
            // backslash is dropped, e.g. "C:\inetpub\wwwroot\BarTender\" becomes
            // "C:\inetpub\wwwroot\BarTender".
            var applicationRoot = HttpContext.Current.Server.MapPath("~").Replace('/', '\\').TrimEnd('\\');

            if (Location == null)
            {
                Location = string.Empty;
            }

            RelativePath = string.Empty;
            Location = Location.Trim();

            if (Location.ToLowerInvariant().StartsWith("lib://".ToLowerInvariant()))
            {
                return;
            }

            if (Location.StartsWith(@"\\"))
            {
                return;
            }

            var windowsLocation = Location.Replace('/', '\\');

            // Empty, "\" or the root itself (ignoring case and trailing separators) maps to the
            // root with RelativePath "/". That early return skips the trimming below, so "/" is
            // kept.
            if (string.IsNullOrEmpty(Location) || Location == @"\" ||
                Location.ToLowerInvariant().TrimEnd('/', '\\') == applicationRoot.ToLowerInvariant())
            {
                Location = applicationRoot;
                RelativePath = "/";
                return;
            }

            // A drive letter marks an absolute path. Under the root,
            // "C:\inetpub\wwwroot\BarTender\Docs" gives "\docs", then "/docs", then "docs" after
            // trimming; the result is lowercased. A drive path outside the root gets no
            // RelativePath.
            if (windowsLocation.Length > 1 && windowsLocation[1] == ':')
            {
                if (Location.ToLowerInvariant().StartsWith(applicationRoot.ToLowerInvariant()))
                {
                    RelativePath = Location.ToLowerInvariant().Replace(applicationRoot.ToLowerInvariant(), string.Empty).Replace('\\', '/');
                }
                else
                {
                    RelativePath = string.Empty;
                }
            }
            else
            {
                // Any other text counts as relative to the root: "Docs/Labels" keeps RelativePath
                // "Docs/Labels" and gets Location "<root>\Docs\Labels".
                var relativeLocation = Location.Replace('\\', '/').TrimStart('/');
                RelativePath = relativeLocation;
                Location = System.IO.Path.Combine(applicationRoot, relativeLocation).Replace('/', '\\');
            }

            if (!string.IsNullOrEmpty(RelativePath))
            {
                RelativePath = RelativePath.Trim('/', '\\');
            }

            if (!string.IsNullOrEmpty(Location))
            {
                Location = Location.Trim('/', '\\');
            }

            // The trim above turns a drive root such as "C:\" into "C:", so the backslash is put
            // back.
            if (Location.Length == 2 && Location[1] == ':')
            {
                Location += @"\";
            }
        }

        // Returns false if the display name is empty or collides with a hidden segment.
        public bool ValidateName()
        {
            if (string.IsNullOrWhiteSpace(LibraryDisplayName))
            {
                return false;
            }

            foreach (var hiddenSegment in Utility.GetHiddenSegmentsList())
            {
                // Only the display name is lowercased and trimmed, so it matches a hidden segment
                // only as that segment is spelled in the list.
                if (LibraryDisplayName.ToLowerInvariant().Trim() == hiddenSegment)
                {
                    return false;
                }
            }

            return true;
        }

        // Checks that the library location exists and can be reached by the current user.
        public bool ValidatePath(bool hasLibrarianAccess, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (string.IsNullOrWhiteSpace(Location))
            {
                errorMessage = Properties.Resources.ValidationRootFolderInvalid;
                return false;
            }

            var isLibrarianPath = Location.ToLowerInvariant().StartsWith("lib://".ToLowerInvariant());
            if (isLibrarianPath)
            {
                if (!Utility.IsLibrarianInstalled())
                {
                    errorMessage = Properties.Resources.ValidationRootFolderInvalidLibrarian;
                    return false;
                }

                if (!hasLibrarianAccess)
                {
                    errorMessage = Properties.Resources.ValidationRootFolderInvalid;
                    return false;
                }
            }

            var repositoryPath = Utility.SanitizeRepositoryPathString(Location, true);
            using (new CurrentUserImpersonator())
            {
                var folder = RepositoryFolder.FromPath(repositoryPath, null);
                if (!folder.Exists())
                {
                    errorMessage = Properties.Resources.ValidationRootFolderInvalid;
                    return false;
                }
            }

            return true;
        }
    }
}
