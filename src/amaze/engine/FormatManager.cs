/*
 * Turns a GeoItem into one display line by choosing a pattern string, putting the item's fields
 * into it and dropping the pieces that come out empty. A pattern holds {n} placeholders, each
 * filled from getField(n). A '#' marks off the pieces, which are judged one at a time. A '$'
 * becomes a space once its piece is kept. A '*' marks off a second set of pieces, which are
 * filtered after the first pass has been joined.
 */
using System;
using System.Text;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
	public class FormatManager
	{
		private const String format1 = "#{6}{5}{7} {8},$#{9} {4},$#{3},$#{111}";
		private const String format2 = "#{6}{5}{7} {8},$#{9} {4},#${3}#({2})#,${111}#";
		private const String format3 = "#{6}{5}{7} {8},$#{4},$#{3},$#{9},$#{111}#";
		private const String format4 = "#{8} {6}{5}{7},$#{2},$#{4},$#*{3} #{9}#,*${111}#";
		private const String format5 = "#{8} {6}{5}{7},$#{4},$#{3},$#{2},$#{111}#${9}#,${0}#";
		private const String format6 = "#{6}{5}{7} {8},$#{4},$#{3},$#{2} {9},$#{111}#";
		private const String format7 = "#{8},$#{6}{5}{7},$#{9} {4},$#{3},$#{111}#";
		private const String format8 = "#{8} {6}{5}{7},$#{9} {4},$#{3},$#{111}#";
		private const String format9 = "#{8} {6}{5}{7},$#{4},$#{3},$#{111}#";
		private const String format10 = "#{6}{5}{7} {8},$#{4},$#{3},$#{111}#,${9}#";
		private const String format11 = "#{8} {6}{5}{7},$#{2},$#{4},$#{3},$#{9},$#{111}#";
		private const String format12 = "#{6}{5}{7} {8},$#{4},$#{3},$#{111}#";
		private const String format13 = "#{6}{5}{7} {8},$#{9},$#{4},$#{3},$#{2},$#{111}#";
		private const String format14 = "#{8} {6}{5}{7},$#{4},$#{3} {9},$#{111}#";
		private const String format15 = "#{8} {6}{5}{7},$#{4},$#{3},$#{9},$#{111}#";
		private const String format16 = "#{6}{5}{7} {8},$#{3}#";
		private const String format17 = "#{8} {6}{5}{7},$#{3},$#{4},$#{111} {9},$#{0}#";
		private static String defaultFormatPatternAllStates = "#{111}#,${2}#,${3}#,${4}#,${6} {5} {7}#,${8}#";
		private static String defaultFormatPatternOneState = "#{2},#${3},#${4},#${6} {5} {7},#${8}#";
		public static int[] weatherItemFormatMultiStates = new int[] { 111, 101, 100 };
		public static int[] weatherItemFormatOneState = new int[] { 101, 100 };
		/// <summary>
		/// The array is indexed directly by pattern id, so entry 0 only fills the slot and ids 1 to
		/// 17 select format1 to format17.
		/// </summary>
		private static String[] formatArray = new String[] {"",
                                                format1,
                                                format2,
                                                format3,
                                                format4,
                                                format5,
                                                format6,
                                                format7,
                                                format8,
                                                format9,
                                                format10,
                                                format11,
                                                format12,
                                                format13,
                                                format14,
                                                format15,
                                                format16,
                                                format17};
		/// <summary>
		/// Id 0 fails the patternId &gt; 0 test in formatGeoItem, so it selects one of the two
		/// default patterns.
		/// </summary>
		public const byte defaultFormatByte = 0;

		/// <summary>
		/// Formats with the pattern id stored on the item itself.
		/// </summary>
		public static String formatGeoItem(GeoItem geoItem)
		{
			byte patternId = geoItem.PatternId;
			return formatGeoItem(geoItem, patternId);
		}

		public static String formatGeoItem(GeoItem geoItem, byte patternId)
		{
			String thisFormat = "";
			// A byte id of 0, or of 18 or more, falls through to a default pattern. Which default
			// is used depends on whether the data manager reports multiple states.
			if (patternId > 0 && patternId < formatArray.Length)
			{
				thisFormat = formatArray[patternId];
			}
			else
			{
                thisFormat = MainFSM.getInstance().m_dataManager.IsMultiState ? defaultFormatPatternAllStates : defaultFormatPatternOneState;
			}

			String[] parts = StringUtils.tokenizeStringByDelimeter(thisFormat, '#');
			StringBuilder sb = new StringBuilder();
			int numOfParts = parts.Length;
			String part = null;
			for (int i = 0; i < numOfParts; i++)
			{
				for (int fieldNumber = 0; fieldNumber < GeoItem.NUMBER_OF_FIELDS; fieldNumber++)
				{
					// Every placeholder numbered below NUMBER_OF_FIELDS is replaced by its field's
					// text. An empty field leaves only the punctuation around it.
					parts[i] = StringUtils.replace(parts[i], "{" + fieldNumber + "}", geoItem.getField(fieldNumber));
				}

				// Placeholder 111 is replaced on its own, after the loop over field numbers below
				// NUMBER_OF_FIELDS.
				parts[i] = StringUtils.replace(parts[i], "{" + 111 + "}", geoItem.getField(111));

				part = parts[i].Trim();
				// A piece that is blank or only leftover punctuation is dropped. This test runs
				// before '$' is replaced, so a piece such as ',$' still passes it.
				if (!StringUtils.isEmpty(part) && !part.Equals("()") && !part.Equals(",") && !part.Equals("."))
				{
					parts[i] = StringUtils.replace(parts[i], "$", " "); // replace $ with space in final string
					// Catches what the earlier test could not. A piece '{8},$' with an empty field
					// becomes ',$', then ', ', which trims to ',' and is cleared here.
					if (parts[i].Trim().Equals(","))
					{
						parts[i] = "";
					}
					sb.Append(parts[i]);
				}
			}

			String item = sb.ToString();
			// Only the final character is cut, and only when it is the comma or period itself. A
			// comma followed by a trailing space stays in place.
			if (item.EndsWith(",") || item.EndsWith("."))
			{
				item = item.Substring(0, item.Length - 1);
			}

			// The second pass splits the joined text on '*'. Any stretch between asterisks that
			// trims to empty, '()', ',' or '.' is dropped, and the asterisks do not reach the
			// output.
			parts = StringUtils.tokenizeStringByDelimeter(item, '*');
			sb.Length = 0;
			for (int i = 0; i < parts.Length; i++)
			{
				part = parts[i].Trim();
				if (!StringUtils.isEmpty(part) && !StringUtils.isEmpty(part))
				{
					if (!part.Equals("()") && !part.Equals(",") && !part.Equals("."))
					{
						sb.Append(parts[i]);
					}
				}
			}
			return sb.ToString();
		}
	}
}
