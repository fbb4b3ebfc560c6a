/*
 * Plain holder for a port's name, type and value, all stored as unvalidated strings.
 */
namespace Seagull.Web.Client
{
	public class PortProperties
	{
		private string _name;

		private string _portType;

		private string _portValue;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string PortType
		{
			get
			{
				return _portType;
			}
			set
			{
				_portType = value;
			}
		}

		public string PortValue
		{
			get
			{
				return _portValue;
			}
			set
			{
				_portValue = value;
			}
		}
	}
}
