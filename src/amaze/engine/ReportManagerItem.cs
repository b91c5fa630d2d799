using com.renvavo.amaze.dataitems;

namespace com.renvavo.amaze.engine
{
	/// <summary>
	/// A reply item marking whether the server accepted the report with a given request id. It is
	/// never stored, so the serialization methods do nothing.
	/// </summary>
	public class ReportManagerItem : DataItem
	{
		/// <summary>
		/// Report fields (ReportItem indexes) counted for an ad the user routed to, and for a
		/// played sponsorship sound.
		/// </summary>
		public const int ADVERTISEMENT_SHOWN_TYPE = ReportItem.ADVERTISEMENT_EXPOSURE_COUNT;
		public const int ADVERTISEMENT_ROUTING_CALC_DONE_TYPE = ReportItem.NAVIGATE_TO;
		public const int SPONSORSHIP_SOUNDS = ReportItem.SPONSORSHIP_AUDIO_COUNT;

		private int requestId;
		private bool isAccepted;

		public bool IsAccepted
		{
			get { return isAccepted; }
			set { isAccepted = value; }
		}

		public int RequestId
		{
			get { return requestId; }
			set { requestId = value; }
		}

		public ReportManagerItem(int requestId, bool isAccepted)
		{
			this.requestId = requestId;
			this.isAccepted = isAccepted;
		}

		/// <summary>
		/// The type code that tells this item apart from other DataItem kinds.
		/// </summary>
		public override byte getType()
		{
			return 23;
		}

		public override void readObject(byte[] o)
		{
			//not used
		}

		public override byte[] writeObject()
		{
			return null;
		}

		public override string formattedString()
		{
			return null;
		}

		public override void onFocused()
		{
			// Do nothing
		}

	}
}
