/*
 * Parses one line of an FTP directory listing into file details. It tries a Windows-style pattern
 * first and then a Unix ls-style pattern. The two regexes are static and are rebuilt by each
 * parsing constructor, so all instances share them. A matching file line fills in the name, size
 * and write time, and for Unix lines also the permissions, file code, owner and group. A directory
 * line marks the entry unsupported and stops early. The explicit IFtp_FileInfo members expose the
 * parsed fields read-only.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Seagull.Repository.Interfaces;

namespace Seagull.Repository.Repositories.Ftp
{
    internal class Ftp_FileInfo : RepositoryFileInfo, IFtp_FileInfo
    {
        private static readonly string _microsoftStylePattern = @"^(?<Timestamp>(?<Date>\d{2}-\d{2}-\d{2})\s+(?<Time>\d{2}:\d{2}[A|P]M))\s+(?<Dir>[\s+|<DIR>]+)\s+(?<Size>[\s+|\d+]+)\s+(?<Name>.+)$";
        private static readonly string _unixStylePttern = @"^(?<Dir>[\-ld])(?<Permission>([\-r][\-w][\-xst]){3})\s+(?<FileCode>\d+)\s+(?<Owner>\w+)\s+(?<Group>\w+)\s+(?<Size>\d+)\s+(?<Timestamp>((?<Month>\w{3})\s+(?<Day>\d{1,2})\s+(?<Hour>\d{1,2}):(?<Minute>\d{2}))|((?<Month>\w{3})\s+(?<Day>\d{1,2})\s+(?<Year>\d{4})))\s+(?<Name>.+)$";
        private static Regex _microsoftStyle;
        private static Regex _unixStyle;
        /// <summary>
        /// Unix listings show either a time for recent entries or a year for older ones. Formats
        /// without a year take the current year. One- and two-digit forms are listed, so "Mar 5
        /// 9:07" matches "MMM d H:mm".
        /// </summary>
        private static string[] DateFormats = { "MMM dd HH:mm", "MMM dd HH:m", "MMM dd H:mm", "MMM dd H:m", "MMM dd yy", "MMM dd yyyy", "MMM d HH:mm", "MMM d HH:m", "MMM d H:mm", "MMM d H:m", "MMM d yy", "MMM d yyyy" };

        private bool _supported;
        private long _length;
        private DateTime _lastWriteTime;
        private Style _style;
        private string _permissions;
        private string _fileCode;
        private string _owner;
        private string _group;

        /// <summary>
        /// Parses nothing, so Supported stays false and every field keeps its default value.
        /// </summary>
        public Ftp_FileInfo()
        { }

        public Ftp_FileInfo(string fileDetails)
        {
            // Supported starts true and is cleared only when the parsed line turns out to be a
            // directory.
            _supported = true;
            _microsoftStyle = new Regex(_microsoftStylePattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            _unixStyle = new Regex(_unixStylePttern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            UpdateFileDetails(fileDetails);
            // Parsing is finished before this instance is exposed through the base class's Ftp
            // property.
            Ftp = this;
        }

        internal void UpdateFileDetails(string fileDetails)
        {
            ParseFileDetails(fileDetails);
        }

        public override string Name
        {
            get { return base.Name; }
            // Unlike the folder parser, this setter passes the value through to the base, so
            // parsing can assign Name.
            protected set
            {
                base.Name = value;
            }
        }

        public override long Length
        {
            get { return _length; }
        }

        public override DateTime LastWriteTime
        {
            get { return _lastWriteTime; }
            // The write time comes only from the listing line, so setting it is refused.
            set { throw new NotSupportedException(); }
        }

        #region IFtp_FileInfo

        bool IFtp_FileInfo.Supported
        {
            get { return _supported; }
        }

        Style IFtp_FileInfo.FtpStyle
        {
            get { return _style; }
        }

        string IFtp_FileInfo.Permissions
        {
            get { return _permissions; }
        }

        string IFtp_FileInfo.FileCode
        {
            get { return _fileCode; }
        }

        string IFtp_FileInfo.Owner
        {
            get { return _owner; }
        }

        string IFtp_FileInfo.Group
        {
            get { return _group; }
        }

        #endregion IFtp_FileInfo

        #region PRIVATE HELPERS

        private void ParseFileDetails(string fileDetails)
        {
            // The Windows form is tested first, and the Unix form is tried only if it fails. An
            // unmatched line sets Style.Unknown, but Supported stays true and the name, size and
            // time keep their defaults.
            if (_microsoftStyle.IsMatch(fileDetails))
            {
                var result = _microsoftStyle.Match(fileDetails);
                // The Dir group's character class includes whitespace, so it can capture spaces
                // next to the marker. The value is trimmed before comparing.
                if (result.Groups["Dir"].Value.Trim() == "<DIR>")
                {
                    _supported = false;
                    return;
                }
                // The Windows date form ("03-15-21 10:42AM") is read month-first with the invariant
                // culture.
                if (!DateTime.TryParseExact(result.Groups["Timestamp"].Value, "MM-dd-yy hh:mmtt", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowWhiteSpaces, out _lastWriteTime))
                {
                    // This is the fallback parse. A timestamp that still cannot be read throws a
                    // FormatException, which escapes the constructor.
                    _lastWriteTime = DateTime.Parse(result.Groups["Timestamp"].Value, CultureInfo.InvariantCulture);
                }
                // A size that fails to parse leaves _length at 0, because TryParse writes zero on
                // failure.
                if (!string.IsNullOrWhiteSpace(result.Groups["Size"].Value))
                {
                    long.TryParse(result.Groups["Size"].Value, out _length);
                }
                Name = result.Groups["Name"].Value;
                _style = Style.Micorsoft;
            }
            else if (_unixStyle.IsMatch(fileDetails))
            {
                var result = _unixStyle.Match(fileDetails);
                // Only "d" counts as a directory. Entries marked "-" and "l" are both kept as
                // files.
                if (result.Groups["Dir"].Value == "d")
                {
                    _supported = false;
                    return;
                }
                _permissions = result.Groups["Permission"].Value;
                _fileCode = result.Groups["FileCode"].Value;
                _owner = result.Groups["Owner"].Value;
                _group = result.Groups["Group"].Value;
                if (!string.IsNullOrWhiteSpace(result.Groups["Size"].Value))
                {
                    long.TryParse(result.Groups["Size"].Value, out _length);
                }
                // AssumeUniversal reads the text as UTC. Without AdjustToUniversal, the result is
                // converted to local time.
                if (!DateTime.TryParseExact(result.Groups["Timestamp"].Value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowWhiteSpaces, out _lastWriteTime))
                {
                    _lastWriteTime = DateTime.Parse(result.Groups["Timestamp"].Value, CultureInfo.InvariantCulture);
                }
                Name = result.Groups["Name"].Value;
                _style = Style.Unix;
            }
            else
                _style = Style.Unknown;
        }

        #endregion PRIVATE HELPERS
    }
}
