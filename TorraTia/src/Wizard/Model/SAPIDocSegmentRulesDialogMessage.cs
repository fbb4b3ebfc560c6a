using TorraTia.Components.ViewModels;

namespace TorraTia.Wizard.Model
{
    /// <summary>
    /// A command a node of the segment rules tree sends to the rules dialog.
    /// </summary>
    internal class SAPIDocSegmentRulesDialogMessage
    {
        public SAPIDocSegmentRulesDialogMessage(TreeViewItemViewModel nodeSender, SAPIDocSegmentRulesDialogMessageType command)
        {
            NodeSender = nodeSender;
            Command = command;
        }

        public TreeViewItemViewModel NodeSender { get; private set; }

        public SAPIDocSegmentRulesDialogMessageType Command { get; private set; }
    }
}
