/*
 * Actions for combining or editing rules and groups of segment nodes.
 */
namespace TorraTia.Wizard.Components.ViewModels
{
    public enum SegmentNodeGrouping { AndOption, OrOption, NewRule, NewGroup, RemoveGroup, ClearAll }
}
