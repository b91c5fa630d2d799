using System;
using System.Text;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
	/// <summary>
	/// Counters for one ad, sponsorship or business listing. The index constants below are
	/// positions in the values array.
	/// </summary>
	public class ReportItem
	{
		// --------  Reported Object types  -------
		public const int REPORT_ADVERTISEMENT_TYPE = 0; //adId
		public const int REPORT_SPONSORSHIP_TYPE = 1; //sponsorshipID
		public const int REPORT_REGULAR_POI_TYPE = 2; //Yellow pages in standard accepted cases

		// --------   Advertisement fields   -------
		public const int EXTRA_DATA = 0;
		public const int ADVERTISEMENT_EXPOSURE_COUNT = 1;
		public const int ADVERTISEMENT_DURATION_TIME = 2;
		public const int CALLS_COUNT = 3;
		public const int ON_MAP = 4;
		public const int NAVIGATE_TO = 5;
		public const int ADD_TO_FAVORITE = 6;
		public const int SPONSORSHIP_EXPOSURE_COUNT = 7;
		public const int SPONSORSHIP_CALL_COUNT = 8;
		public const int SPONSORSHIP_URL_CLICKTHROUGH_COUNT = 9;
		public const int SPONSORSHIP_AUDIO_COUNT = 10;
		public const int SPONSORSHIP_VIDEO_COUNT = 11;
		public const int ADVERTISEMENT_CLICK_THROUGH_COUNT = 12;
		// --		

		private byte providerId;
		private long id; //adId or businessId
		private int type;
		private long[] values;
		/// <summary>
		/// Must equal the number of field constants, 0 through 12.
		/// </summary>
		private int dataLength = 13;

		public ReportItem(byte providerId, long id, int reportFieldIndex, long value, int type)
		{
			this.providerId = providerId;
			this.id = id;
			this.values = new long[dataLength];
			this.type = type;
			update(reportFieldIndex, value);
		}

		public int getType()
		{
			return type;
		}

		/// <summary>
		/// Update a specific field with a value,
		/// Other fields will not have their values changed.
		/// </summary>
		/// <param name="reportFieldIndex"> the field index to update the value to</param>
		/// <param name="value"> the value of the speciefic field</param>
		public void update(int reportFieldIndex, long value)
		{

			// Counters add up. ON_MAP, NAVIGATE_TO and ADD_TO_FAVORITE are flags set to 1. Any
			// other index is ignored.
			switch (reportFieldIndex)
			{ // jump depending on condition
				case ReportItem.EXTRA_DATA:
				case ReportItem.ADVERTISEMENT_EXPOSURE_COUNT:
				case ReportItem.ADVERTISEMENT_DURATION_TIME:
				case ReportItem.CALLS_COUNT:
				case ReportItem.SPONSORSHIP_EXPOSURE_COUNT:
				case ReportItem.SPONSORSHIP_CALL_COUNT:
				case ReportItem.SPONSORSHIP_URL_CLICKTHROUGH_COUNT:
				case ReportItem.SPONSORSHIP_AUDIO_COUNT:
				case ReportItem.SPONSORSHIP_VIDEO_COUNT:
				case ReportItem.ADVERTISEMENT_CLICK_THROUGH_COUNT:
					this.values[reportFieldIndex] += value;
					break;
				case ON_MAP:
				case NAVIGATE_TO:
				case ADD_TO_FAVORITE:
					this.values[reportFieldIndex] = 1;
					break;
			}
		}

		/// <summary>
		/// Constructor for ReportItem from an delimited written string
		/// </summary>
		/// <param name="reportItemDelimitedString"> the delimited string</param>
		protected ReportItem(string reportItemDelimitedString)
		{
			// Tokens 0 and 1 are providerId and id, so the fields begin at token 2. The type is
			// not in the string and is not restored.
			string[] tokens = StringUtils.tokenizeStringByDelimeter(reportItemDelimitedString, '^');
			this.providerId = byte.Parse(tokens[0]);
			this.id = long.Parse(tokens[1]);
			this.values = new long[dataLength];
			for (int i = 0; i < dataLength; i++)
			{
				values[i] = long.Parse(tokens[i + 2]);
			}
		}

		/// <summary>
		/// Returns a delimited (by '^' characer) data string
		/// </summary>
		/// <returns> the delimited string in the following format: [providerId]^[id]^[field0]^[field1]...[fieldn]</returns>
		public string toString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(providerId);
			sb.Append('^');
			sb.Append(id);
			sb.Append('^');
			for (int i = 0; i < dataLength - 1; i++)
			{
				sb.Append(values[i]);
				sb.Append('^');
			}
			sb.Append(values[dataLength - 1]);

			return sb.ToString();
		}

		/// <summary>
		/// Append to string builder the LLP values of the spesific item (in that point of time)
		/// </summary>
		/// <param name="sb">     the root string builder</param>
		/// <param name="count">  the tag for the LLP numbering</param>
		/// <returns> the amount of LLP items that shuold come from that item </returns>
		public int toLLP(StringBuilder sb, int count)
		{

			int sumFieldCount = 0;

			// skip extra_data field
			for (int i = LLPConstants.REPORT_NAMES.Length - 1, j = 1; j <= i; j++)
			{
				if (this.values[j] != 0)
				{
					sb.Append("#");
					sb.Append(LLPConstants.REPORT_NAMES[j]);
					sb.Append('_');
					sb.Append(count);
					sb.Append("#");
					sb.Append(this.values[j]);
					sumFieldCount++;
				}
			}

			if (this.values[ADVERTISEMENT_CLICK_THROUGH_COUNT] != 0 || this.values[EXTRA_DATA] != 0)
			{
				sb.Append("#");
				sb.Append(LLPConstants.REPORT_NAMES[EXTRA_DATA]);
				sb.Append('_');
				sb.Append(count);
				sb.Append("#");
				// Extra data is sent as the sum of the ad click-through count and field 0, so
				// click-throughs show up both in their own field and in this one.
				sb.Append(this.values[ADVERTISEMENT_CLICK_THROUGH_COUNT] + this.values[EXTRA_DATA]);
				sumFieldCount++;
			}

			//if any value were witten - add the ID
			if (sumFieldCount > 0)
			{
				if (type == REPORT_ADVERTISEMENT_TYPE)
				{
					sb.Insert(0, "#AdId" + '_' + count + "#" + id);
				}
				else if (type == REPORT_SPONSORSHIP_TYPE)
				{
					sb.Insert(0, "#SponsorshipId" + '_' + count + "#" + id);
				}
				else
				{
					sb.Insert(0, "#YpId" + '_' + count + "#" + id);
				}
				sumFieldCount++;
			}

			// amount of LLP written LLP items
			return sumFieldCount;
		}

		private void reset()
		{
			for (int i = 0; i < this.values.Length; i++)
			{
				this.values[i] = 0;
			}
		}
	}
}
