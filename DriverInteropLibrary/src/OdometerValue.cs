namespace DriverInteropLibrary
{
	/// <summary>
	/// Page count and distance reported by a printer's counters.
	/// </summary>
	public class OdometerValue
	{
		private uint _pages;
		private double _distance;

		/// <summary>
		/// Constructor
		/// </summary>
		public OdometerValue()
		{
			// Both counters start at zero until they are set.
			_pages    = 0;
			_distance = 0;
		}


		/// <summary>
		/// Property for pages member.
		/// </summary>
		public uint Pages {
			get{ return _pages; }
			set{ _pages = value; }
		}

		/// <summary>
		/// Property for distance member.
		/// </summary>
		public double Distance {
			// The distance has no unit attached, so callers must know which unit it is in.
			get{ return _distance; }
			set{ _distance = value; }
		}
	}
}
