/*
 * Lists the sides a drag may rearrange: none, left, right, or both.
 */
namespace TorraTia.Components.ViewModels
{
	internal enum DragRearrange
	{
		None,
		LeftOnly,
		RightOnly,
		Both
	}
}
