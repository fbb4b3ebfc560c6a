/*
 * Read-only holder for a job's guid, its name and the name of its printer; the constructor sets
 * all three values once, and properties expose them.
 */
using Maestro.Library;
using Maestro.Library.Configuration;

namespace Maestro.Application.Jobs
{
	class JobActionInformation
	{
		private string _jobGuid;
		private string _jobName;
		private string _printerName;

		/// <summary>
		/// Stores the values exactly as passed, nulls included.
		/// </summary>
		public JobActionInformation(string jobGuid, string jobName, string printerName)
		{
			_jobGuid = jobGuid;
			_jobName = jobName;
			_printerName = printerName;
		}

		public string JobGuid
		{
			get { return _jobGuid;}
		}
		
		public string JobName
		{
			get { return _jobName;}
		}
		
		public string PrinterName
		{
			get { return _printerName;}
		}
	}
}
