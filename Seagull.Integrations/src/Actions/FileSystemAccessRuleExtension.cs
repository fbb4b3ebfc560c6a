/*
 * Extension methods that report whether a file system access rule denies a given set of rights.
 * Each public test passes Deny and one rights mask to a shared helper.
 */
using System;
using System.Security.AccessControl;

namespace Seagull.Integrations.Actions {
    public static class FileSystemAccessRuleExtension {

        /// <summary>
        /// Returns true only when the rule's type matches and every bit of checkRights is set in
        /// the rule's rights. Extra bits still match: a Deny FullControl rule also passes the
        /// Modify and Write tests, because FullControl contains their bits. A Deny Write rule fails
        /// the Modify test.
        /// </summary>
        private static Boolean CheckAccessTypeAndRight(FileSystemAccessRule rule, AccessControlType checkType, FileSystemRights checkRights) {
            AccessControlType type = rule.AccessControlType;
            if (type == checkType && (rule.FileSystemRights & checkRights) == checkRights) {
                return true;
            }
            return false;
        }

        public static Boolean IsDenyFullControl(this FileSystemAccessRule rule) {
            return CheckAccessTypeAndRight(rule, AccessControlType.Deny, FileSystemRights.FullControl);
        }

        public static Boolean IsDenyModify(this FileSystemAccessRule rule) {
            return CheckAccessTypeAndRight(rule, AccessControlType.Deny, FileSystemRights.Modify);
        }

        public static Boolean IsDenyWrite(this FileSystemAccessRule rule) {
            return CheckAccessTypeAndRight(rule, AccessControlType.Deny, FileSystemRights.Write);
        }

    }
}
