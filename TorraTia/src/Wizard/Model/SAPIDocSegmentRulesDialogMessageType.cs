/*
 * Messages for adding, removing or clearing segment rules and groups.
 */
namespace TorraTia.Wizard.Model
{
    enum SAPIDocSegmentRulesDialogMessageType { NewGroup, NewRule, RemoveGroup, ClearAll }
}
