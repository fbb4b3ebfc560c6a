namespace TorraTia.ConnectionDialog.Model
{
	/// <summary>
	/// A record-set change one part of the dialog publishes to the others: who sent it, the record set, the kind of
	/// change and, for ReplaceExisting, the record set that takes its place.
	/// </summary>
	internal class RecordSetMessage
	{
		public RecordSetMessage(object sender, TorraTia.Model.RecordSetDescriptor recordSet, RecordSetMessageType messageType)
		{
			Sender = sender;
			RecordSet = recordSet;
			MessageType = messageType;
		}

		public object Sender { get; private set; }

		public TorraTia.Model.RecordSetDescriptor RecordSet { get; private set; }

		public RecordSetMessageType MessageType { get; private set; }

		public TorraTia.Model.RecordSetDescriptor ReplacementRecordSet { get; set; }
	}
}
