/*
 * Parses one line of an FTP directory listing as a folder. It mirrors the file parser, but with
 * the directory test inverted: a Windows line without <DIR>, or a Unix line whose type is not "d",
 * marks the entry unsupported. A matching line sets the name and write time, and for Unix lines
 * also the permissions, file code, owner and group. No size is read. The static regexes are
 * rebuilt by each parsing constructor and shared by all instances. The public setters refuse
 * changes, so values arrive only through parsing or the internal properties.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.Ftp
{
    internal class Ftp_FolderInfo : RepositoryFolderInfo, IFtp_FolderInfo
    {
        private static readonly string _microsoftStylePattern = @"^(?<Timestamp>(?<Date>\d{2}-\d{2}-\d{2})\s+(?<Time>\d{2}:\d{2}[A|P]M))\s+(?<Dir>[\s+|<DIR>]+)\s+(?<Size>[\s+|\d+]+)\s+(?<Name>.+)$";
        private static readonly string _unixStylePttern = @"^(?<Dir>[\-ld])(?<Permission>([\-r][\-w][\-xst]){3})\s+(?<FileCode>\d+)\s+(?<Owner>\w+)\s+(?<Group>\w+)\s+(?<Size>\d+)\s+(?<Timestamp>((?<Month>\w{3})\s+(?<Day>\d{1,2})\s+(?<Hour>\d{1,2}):(?<Minute>\d{2}))|((?<Month>\w{3})\s+(?<Day>\d{1,2})\s+(?<Year>\d{4})))\s+(?<Name>.+)$";
        private static Regex _microsoftStyle;
        private static Regex _unixStyle;
        /// <summary>
        /// These formats cover a recent entry's time or an older entry's year, in one- and
        /// two-digit forms. For example, "Jan 12 2020" matches "MMM dd yyyy", while a form with
        /// only a time takes the current year.
        /// </summary>
        private static string[] DateFormats = { "MMM dd HH:mm", "MMM dd HH:m", "MMM dd H:mm", "MMM dd H:m", "MMM dd yy", "MMM dd yyyy", "MMM d HH:mm", "MMM d HH:m", "MMM d H:mm", "MMM d H:m", "MMM d yy", "MMM d yyyy" };

        private bool _supported;
        private Style _style;
        private string _permissions;
        private string _fileCode;
        private string _owner;
        private string _group;

        /// <summary>
        /// Parses nothing, so Supported stays false and every field keeps its default value.
        /// </summary>
        public Ftp_FolderInfo()
        { }

        public Ftp_FolderInfo(string folderDetails)
        {
            _supported = true;
            _microsoftStyle = new Regex(_microsoftStylePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            _unixStyle = new Regex(_unixStylePttern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            ParseFolderDetails(folderDetails);
            Ftp = this;
        }

        public override string Name
        {
            get { return base.Name; }
            protected set
            {
                // Renaming is refused. Parsing writes base.Name directly, which bypasses this
                // setter.
                throw new NotSupportedException();
            }
        }

        public override string FullName
        {
            // FullName is not parsed from the listing line. It reads FullName_Internal, which
            // stays null until code in this assembly sets it.
            get { return FullName_Internal; }
            protected set
            {
                throw new NotSupportedException();
            }
        }

        internal string FullName_Internal { get; set; }

        public override DateTime LastWriteTime
        {
            get { return LastWriteTime_Internal; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Backing value for LastWriteTime. It is set from the parsed timestamp and can be written
        /// from within the assembly.
        /// </summary>
        internal DateTime LastWriteTime_Internal { get; set; }

        #region IFtp_FolderInfo

        bool IFtp_FolderInfo.Supported
        {
            get { return _supported; }
        }

        Style IFtp_FolderInfo.FtpStyle
        {
            get { return _style; }
        }

        string IFtp_FolderInfo.Permissions
        {
            get { return _permissions; }
        }

        string IFtp_FolderInfo.FileCode
        {
            get { return _fileCode; }
        }

        string IFtp_FolderInfo.Owner
        {
            get { return _owner; }
        }

        string IFtp_FolderInfo.Group
        {
            get { return _group; }
        }

        #endregion IFtp_FolderInfo

        #region PRIVATE HELPERS

        private void ParseFolderDetails(string folderDetails)
        {
            // An unmatched line only sets Style.Unknown. Supported stays true, and the name and
            // write time keep their defaults.
            if (_microsoftStyle.IsMatch(folderDetails))
            {
                var result = _microsoftStyle.Match(folderDetails);
                // Trim drops any spaces the Dir group captures next to the marker. Any other value
                // means the line names a file.
                if (result.Groups["Dir"].Value.Trim() != "<DIR>")
                {
                    _supported = false;
                    return;
                }
                DateTime timeStamp;
                // A Windows timestamp such as "03-15-21 10:42AM" is read month-first with the
                // invariant culture.
                if (!DateTime.TryParseExact(result.Groups["Timestamp"].Value, "MM-dd-yy hh:mmtt", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowWhiteSpaces, out timeStamp))
                {
                    // This is the fallback parse. A timestamp that neither attempt can read throws
                    // a FormatException out of the constructor.
                    timeStamp = DateTime.Parse(result.Groups["Timestamp"].Value, CultureInfo.InvariantCulture);
                }
                LastWriteTime_Internal = timeStamp;

                base.Name = result.Groups["Name"].Value;
                _style = Style.Micorsoft;
            }
            else if (_unixStyle.IsMatch(folderDetails))
            {
                var result = _unixStyle.Match(folderDetails);
                // Plain files ("-") and symbolic links ("l") are both rejected here, so only "d"
                // entries count as folders.
                if (result.Groups["Dir"].Value != "d")
                {
                    _supported = false;
                    return;
                }
                _permissions = result.Groups["Permission"].Value;
                _fileCode = result.Groups["FileCode"].Value;
                _owner = result.Groups["Owner"].Value;
                _group = result.Groups["Group"].Value;
                DateTime timeStamp;
                // AssumeUniversal without AdjustToUniversal yields the UTC reading converted to
                // local time.
                if (!DateTime.TryParseExact(result.Groups["Timestamp"].Value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowWhiteSpaces, out timeStamp))
                {
                    timeStamp = DateTime.Parse(result.Groups["Timestamp"].Value, CultureInfo.InvariantCulture);
                }
                LastWriteTime_Internal = timeStamp;

                base.Name = result.Groups["Name"].Value;
                _style = Style.Unix;
            }
            else
                _style = Style.Unknown;
        }

        #endregion PRIVATE HELPERS
    }
}
