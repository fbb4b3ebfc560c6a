namespace DriverInteropLibrary
{
	/// <summary>
	/// Describes a printer resolution in DPI.
	/// </summary>
	public class PrinterResolution
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="x">Resolution in DPI of the x-axis.</param>
		/// <param name="y">Resolution in DPI of the y-axis.</param>
		public PrinterResolution(uint x, uint y)
		{
			_x = x;
			_y = y;
		}

		/// <summary>
		/// These 96 DPI defaults only hold for the parameterless constructor; the two-argument
		/// constructor overwrites both with the values passed in.
		/// </summary>
		uint _x = 96;
		uint _y = 96;

		/// <summary>
		/// Constructor
		/// Uses the default resolution of 96 DPI on both axes.
		/// </summary>
		public PrinterResolution()
		{
		}

		/// <summary>
		/// Gets or sets the resolution in DPI of the x-axis.
		/// </summary>
		public uint X {
			get{ return _x; }
			set{ _x = value; }
		}
		/// <summary>
		/// Gets or sets the resolution in DPI of the y-axis.
		/// </summary>
		public uint Y {
			// No range check is made, so a zero DPI can be stored and later counts as unknown in
			// Printer.MaximumResolution.
			get{ return _y; }
			set{ _y = value; }
		}
	}
}
