// Stand-in for SecureBlackbox's SFTP file attributes (SBSftpCommon): the attribute set an SFTP item carries and
// which of its fields are given.
using System;

namespace SBSftpCommon
{
	public class TElSftpFileAttributes
	{
		public DateTime ATime { get; set; }
		public DateTime CTime { get; set; }
		public DateTime MTime { get; set; }
		public long Size { get; set; }
		public int IncludedAttributes { get; set; }

		public bool IsAttributeIncluded ( int attribute ) { return ( IncludedAttributes & attribute ) != 0; }
	}
}
