/*
 * A blank record-set page that, when an event publisher is attached, asks listeners to create a
 * new record set with no existing set attached.
 */
namespace TorraTia.ConnectionDialog.ViewModels
{
    using Interfaces;
    using Model;

    class BlankPageViewModel : RecordSetPageViewModelBase<BlankPageViewModel>
    {
        public BlankPageViewModel()
        {
            PageType = RecordSetPageType.Blank;
        }

        public void AddRecordSet()
        {
            if(EventPublisher == null)
                return;

            EventPublisher.Publish(
                (new RecordSetMessage(this, null, RecordSetMessageType.CreateNew)));
        }
    }
}
