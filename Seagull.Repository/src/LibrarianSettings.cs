/*
 * Holds librarian options as plain settable flags plus a comment string. The constructor sets the
 * starting values: unpublished files and revision reads and increments are off, while filtering by
 * open, list and print permissions is on.
 */
namespace Seagull.Repository
{
    public class LibrarianSettings
    {
        public LibrarianSettings()
        {
            this.AllowUnpublishedFiles = false;
            this.FilterOpenAndListPermissions = true;
            this.FilterByPrintPermission = true;
            this.AllowRevisionNumberIncrement = false;
            // Starts empty rather than null, so readers can use it without a null check.
            this.Comment = string.Empty;
            this.AllowRevisionRead = false;
        }

        public bool AllowUnpublishedFiles
        {
            get;
            set;
        }

        public bool FilterOpenAndListPermissions
        {
            get;
            set;
        }

        public bool FilterByPrintPermission
        {
            get;
            set;
        }

        public bool AllowRevisionNumberIncrement
        {
            get;
            set;
        }

        public string Comment
        {
            get;
            set;
        }

        public bool AllowRevisionRead
        {
            get;
            set;
        }
    }
}
