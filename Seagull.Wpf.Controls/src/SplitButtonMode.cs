namespace Seagull.Wpf.Controls
{
	/// <summary>
	/// Defines the various corresponsive modes of a <see cref="SplitButton"/>.
	/// </summary>
	public enum SplitButtonMode
	{
		/// <summary>
		/// The button will behave like a split button.
		/// </summary>
		/// <remarks>
		/// A split button has the look and feel of two buttons that have been joined point to point.
		/// Each half of the button can be clicked independantly to perform different functions.  Typically
		/// one half of the button will toggle a property off and on and the other half of the button will
		/// show a hidden menu and hide it depending on its current IsSplitMenuOpen state.
		/// </remarks>
		Split,

		/// <summary>
		/// The button will behave like a combo box.
		/// </summary>
		/// <remarks>
		/// While in drop-down mode, the main portion of the button can be clicked and toggle a property off
		/// and on and the drop-down portion can be clicked which will show a hidden menu and cause it to hide
		/// depending on its current IsSplitMenuOpen state.
		/// </remarks>
		Dropdown,

		/// <summary>
		/// The button will behave like a regular button.
		/// </summary>
		/// <remarks>
		/// While in regular button modem, the button will toggle a property when clicked and that is all.  It
		/// won't adjust the IsSplitMenuOpen state at all.
		/// </remarks>
		Button
	}
}
