/*
 * Holds a label ID, a media-handling value and a back-side flag as one mutable record; the
 * constructor sets all three and each property reads or replaces one field.
 */
namespace Seagull.BtSystem.Server
{
	class LabelInfoOptions
	{
		#region ACCESSORS 
		public int LabelID
		{
			get { return m_labelId; }
			set { m_labelId = value; }
		}
		public int MediaHandling
		{
			get { return m_mediaHandling; }
			set { m_mediaHandling = value; }
		}
		public bool Back
		{
			get { return m_IsOnBack; }
			set { m_IsOnBack = value; }
		}
		#endregion

		#region PRIVATE INSTANCE
		private int m_labelId;
		private int m_mediaHandling;
		private bool m_IsOnBack;
		#endregion

		#region LIFETIME MANAGEMENT
		public LabelInfoOptions(int labelID, int mediaHandling, bool back)
		{
			m_labelId = labelID;
			m_mediaHandling = mediaHandling;
			m_IsOnBack = back;
		}
		#endregion
	}
}
