namespace DriverInteropLibrary
{
	/// <summary>
	/// Information about a printer port and its monitor.
	/// </summary>
	public partial class PortInformation
	{
		/// <summary>
		/// constructor
		/// </summary>
		public PortInformation()
		{
		}

		/// <summary>
		/// The fields start empty rather than null, so a fresh object returns empty strings until
		/// something is set.
		/// </summary>
		private string _portName="";
		private string _monitorName="";
		private string _description="";

		/// <summary>
		/// Gets/sets the name of the port
		/// </summary>
		public string Name {
			get{ return _portName; }
			set{ _portName = value; }
		}
		/// <summary>
		/// Gets/sets the name of the monitor for the port
		/// </summary>
		public string MonitorName {
			get{ return _monitorName; }
			set{ _monitorName = value; }
									 }
		/// <summary>
		/// Gets/sets the description of the port and its monitor, as specified by the DLL.
		/// </summary>
		public string Description {
			get{ return _description; }
			set{ _description = value; }
		}
		/// <summary>
		/// Enumerates the ports as a managed array.
		/// </summary>
		/// <returns>An array of PortInformation objects.</returns>
		public static PortInformation[] Enumerate()
		{
			// An empty server name is passed, so the overload decides what that means.
			return PortInformation.Enumerate("");
		}
	}
}
