using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
	/// <summary>
	/// Points to a file on the file system.
	/// </summary>
	[Serializable]
	public class VariableFileSystem : FileSystem
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public VariableFileSystem()
		{
			Name = string.Empty;
		}


		/// <summary>
		/// The variable name that is the file system. VariableFileSystem works with command line integrations.
        /// For example if we place the filepath in a variable, and pass it to a VBScript script on the command line,
		/// we could then open a file from within the VBScript.
		/// </summary>
		[XmlAttribute]
		[DefaultValue("")]
		public string Name { get; set; }

		/// <summary>
		/// Convert object to string
		/// </summary>
		/// <returns>string of the text path and file name</returns>
		public override string ToString()
		{
			return string.Format("variable://{0}", Name);
		}
	}
}
