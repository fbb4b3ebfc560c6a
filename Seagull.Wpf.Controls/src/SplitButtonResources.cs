namespace Seagull.Wpf.Controls
{
	using System.ComponentModel;
	using System.Windows;

	/// <summary>
	/// Contains a set of split button resources as a single entity.
	/// </summary>
	/// <remarks>
	/// In WPF, single-entity resource objects cannot be defined in XAML and as such must be defined
	/// in the .cs file, hence the reason for this class.
	/// </remarks>
	[Localizable(false)]
	public class SplitButtonResources
	{
		#region Properties

		/// <summary>
		/// Gets the component resource key for the <see cref="Style"/> resource for a <see cref="SplitButton"/>
		/// that mimics the style of the Windows Vista Explorer address bar go button.
		/// </summary>
		public static ComponentResourceKey VistaSplitButtonStyleKey
		{
			// A new key is built on each get; WPF matches ComponentResourceKey by type and id, so
			// every instance still finds the same style.
			get { return new ComponentResourceKey(typeof(SplitButtonResources), "vistaSplitButtonStyle"); }
		}

		#endregion
	}
}
