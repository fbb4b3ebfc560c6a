namespace DriverInteropLibrary
{
	/// <summary>
	/// Describes a paper size supported by a printer.
	/// </summary>
	public class PrinterPaperSize
	{
		private string _name;
		private uint _id;
		private double _width;
		private double _height;

		/// <summary>
		/// initialize this object's data vars
		/// </summary>
		public PrinterPaperSize()
		{
			// Name is left null, so a size built with this constructor has no name until one is
			// set; the numeric fields start at zero.
			_id    = 0;
			_width = 0;
			_height= 0;
		}

		/// <summary>
		/// Property for name member.
		/// </summary>
		public string Name {
			get{ return _name; }
			set{ _name = value; }
		}
		/// <summary>
		/// Property for id member.
		/// </summary>
		public uint ID {
			get{ return _id; }
			set{ _id = value; }
		}
		/// <summary>
		/// Property for width member.
		/// </summary>
		public double Width {
			// Width and Height carry no unit and are never checked, so zero or negative values
			// pass through unchanged.
			get{ return _width; }
			set{ _width = value; }
		}
		/// <summary>
		/// Property for height member.
		/// </summary>
		public double Height {
			get{ return _height; }
			set{ _height = value; }
		}
	}
}
