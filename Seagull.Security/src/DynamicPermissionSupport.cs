using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Seagull.Security.Properties;

namespace Seagull.Security
{
    /// <summary>
    /// Collects the file-state permissions from the system database and keeps user rights in the
    /// XML document in step with them.
    /// </summary>
    class DynamicPermissionSupport
    {
        // Note that for the config file to be serialized correctly and support
        // adding new permissions at enforcement time the permission names in
        // the DynamicApplications collection **MUST** be unique globally.
        //
        // So, if the Librarian and the LicExpireTask applications both contained
        // a "Full control" permission they'd serialize correctly.  This would
        // only be true if they contain only one permission. If there are more than
        // one in the database there'd be no way they'd deserialize correctly.
        private const string TableFileStates = "LibFileStates";
        private const string ColumnEnumeration = "Enumeration";
        private const string ColumnName = "Name";

        // Primarily used to get the names of the permissions that exist in the
        // database at enforcement time.
        private DataTable _fileStates;

        // All of the permissions that can be assigned by the application editing
        // the config file.
        List<SecurityPermission> _dynamicPermissions = new List<SecurityPermission>();

        // The list of all applications that have dynamic permissions. For example
        // Librarian, PrintData.
        private readonly SecurityApplication[] DynamicApplications =
            new SecurityApplication[] { SecurityApplication.Librarian_FileStates };

        public List<SecurityPermission> DynamicPermissions
        {
            get { return _dynamicPermissions; }
        }

        DataTable FileStates
        {
            get { return _fileStates; }
        }

        /// <summary>
        /// Update the list of permissions available for assignment to users
        /// </summary>
        /// <param name="permissionMap"></param>
        public void RefreshDynamicPermissions(Dictionary<SecurityPermission, String> permissionMap)
        {
            // If the database is not configured or the read throws, an empty table is used. In
            // that case the dynamic permission list becomes empty rather than failing.
            DataTable fileStates = null;
            try
            {
                if (SystemDatabase.Configured == false)
                {
                    fileStates = new DataTable(TableFileStates);
                }
                else
                {
                    DataSet ds = new DataSet();
                    ds.Tables.Add(TableFileStates);
                    SystemDatabase.FillTables(ref ds);
                    fileStates = ds.Tables[TableFileStates];
                }
            }
            catch
            {
                fileStates = new DataTable(TableFileStates);
            }

            List<SecurityPermission> dynamicPermissions = new List<SecurityPermission>();
            foreach (DataRow row in fileStates.Rows)
            {
                int enumeration = (int)row[ColumnEnumeration];
                // Rows with Enumeration -1 are skipped and never become permissions. Each other
                // row must hold an int value, otherwise the cast throws.
                if (enumeration != -1)
                {
                    // To form the permission up there's a host of information required.
                    //  1. Security MODULE Name (the Application This is hard coded in DynamicApplications
                    //  2. Granularity (user vs group) for the permissions
                    //  3. Whether they will be different for different robots.
                    SecurityPermission perm = PermissionCache.FormSecurityPermission(SecurityApplication.Librarian_FileStates, (UInt32)enumeration);
                    dynamicPermissions.Add(perm);
                }
            }

            foreach (SecurityPermission perm in dynamicPermissions)
            {
                // Uses the indexer so repeated refreshes overwrite earlier text instead of
                // throwing on duplicate keys.
                permissionMap[perm] = GetPermissionText(perm, fileStates);
            }

            // Setting the self variables needs to occur last as it is used by the above algorithm to
            // Get the keys. With the next line this could fall in a state where only some permissions
            // were being found due to the multithreaded nature.
            Thread.MemoryBarrier();
            // Both fields are built completely in locals and published together only at the end.
            // Readers see either the old set or the new one, never a half-filled list.
            _fileStates = fileStates;
            _dynamicPermissions = dynamicPermissions;
        }

        #region Xml file methods

        /// <summary>
        /// Rewrites the dynamic application bits in the document so they match the current
        /// DynamicPermissions. Other user rights are adjusted around the previous set of bits.
        /// </summary>
        public void UpdateUserPermissions(SecurityXmlDoc doc)
        {
            Dictionary<SecurityApplication, uint> appPermissions = new Dictionary<SecurityApplication, uint>();
            foreach (SecurityApplication app in DynamicApplications)
            {
                // Every dynamic application starts at 0. An application with no permissions still
                // gets an entry, and its stored bits are cleared.
                appPermissions[app] = 0;
            }

            // Convert DynamicPermissions into the dynamic permission bits for assignment into the Doc (argument)
            foreach (SecurityPermission perm in DynamicPermissions)
            {
                SecurityApplication application = SecurityManager.GetSecurityApplication(perm);
                if(appPermissions.ContainsKey(application))
                {
                    appPermissions[application] |= SecurityManager.GetPermissionBit(perm);
                } 
            }

            // Assign these to the doc
            Dictionary<SecurityApplication, uint> restorePermissions = new Dictionary<SecurityApplication, uint>();
            foreach (SecurityApplication app in DynamicApplications)
            {
                ApplicationElement appElement;
                doc.Applications.TryGetValue(app, out appElement);
                if (appElement == null)
                {
                    appElement = new ApplicationElement(app);
                    doc.Applications.Add(app, appElement);
                }
                // The old UserDefinedPermissions value must be captured before it is overwritten.
                // The remapping below relies on that old value.
                restorePermissions[app] = appElement.UserDefinedPermissions;
                appElement.UserDefinedPermissions = appPermissions[app];
            }

            // Remove the dynamic permissions from the UserRights then add them back in using algebra.
            foreach (UserRightElement userRight in doc.UserRights.Values)
            {
                foreach (SecurityApplication app in DynamicApplications)
                {
                    ApplicationRightElement appRight = userRight.Application[app];

                    // Allow keeps its bits among the previous user defined permissions and
                    // gets every bit outside of them; deny keeps only the current permission bits.
                    uint restorePermission = restorePermissions[app];
                    uint appPermissionBits = appPermissions[app];
                    uint allowBits = appRight.Allow;
                    // Example: with restore 0x3 and allow 0x1, the result is 0x1 | ~0x3 =
                    // 0xFFFFFFFD. Bits outside the previous set are all allowed.
                    appRight.Allow = (restorePermission & allowBits) | (~restorePermission);
                    // Deny is narrowed to bits that still exist, so deny bits for removed states
                    // are dropped.
                    appRight.Deny = appRight.Deny & appPermissionBits;
                }
            }
        }

        #endregion

        #region Application.config file methods

        /// <summary>
        /// Returns the OR of the packed bits for this application's dynamic permissions. It returns
        /// 0 when there are none.
        /// </summary>
        public UInt32 GetAllPermissionBits(SecurityApplication application)
        {
            UInt32 permissions = 0;
            foreach (SecurityPermission permission in DynamicPermissions)
            {
                if (PermissionCache.GetSecurityApplication(permission) == application)
                {
                    permissions |= PermissionCache.GetPackedPermissionBit(permission);
                }
            }
            return permissions;
        }

        /// <summary>
        /// Returns all dynamic permissions associated with the application
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public IEnumerable<SecurityPermission> GetAllPermissions(SecurityApplication application)
        {
            // The query is deferred. It runs against whatever list DynamicPermissions holds at the
            // time it is enumerated.
            return DynamicPermissions.Where(p => PermissionCache.GetSecurityApplication(p) == application);
        }

        #endregion

        #region Permission Lookups

        private string GetPermissionText(SecurityPermission permission, DataTable fileStates)
        {
            SecurityApplication application = PermissionCache.GetSecurityApplication(permission);
            UInt32 permissionId = PermissionCache.GetPermissionIndex(permission);
            string permissionName = GetPermissionName(application, permissionId, fileStates);
            switch (application)
            {
                case SecurityApplication.Librarian_FileStates:
                    permissionName = String.Format(Seagull.Security.Properties.Resources.ChangeFileState, permissionName);
                    break;
            }

            return permissionName;
        }

        private string GetPermissionName(SecurityApplication application, UInt32 permissionId, DataTable fileStates)
        {
            switch (application)
            {
                case SecurityApplication.Librarian_FileStates:
                    // Finds the first row whose Enumeration matches. If no row matches, an empty
                    // name is returned.
                    foreach (DataRow row in fileStates.Rows)
                    {
                        if (permissionId == (int)row[ColumnEnumeration])
                        {
                            return row[ColumnName] as string;
                        }
                    }
                    break;
            }
            return String.Empty;
        }

        #endregion
    }
}
