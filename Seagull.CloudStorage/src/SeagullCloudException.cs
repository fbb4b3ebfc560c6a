using System;

namespace Seagull.CloudStorage
{
	public class SeagullCloudException : Exception
	{
		public SeagullCloudException ( string message ) : base ( message ) { }

		public SeagullCloudException ( string message, Exception innerException ) : base ( message, innerException ) { }
	}
}
