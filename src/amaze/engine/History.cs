/*
 * Keeps a location history as a list of GeoItem entries, newest at index 0. Beside it sits a
 * Hashtable of StateItem records keyed by state key, holding each state's display name, country,
 * postcode flag and pattern id. addGeoItem stores a clone of the item, replaces any matching entry
 * while keeping its pin flag, and evicts the oldest unpinned entry only when asked to check the
 * history. setPinnedItems rebuilds the state table and the pinned entries from '^'-separated
 * strings. writeObject and readObject keep both collections as '#'-separated tokens in a matching
 * order.
 */
using System;
using System.Collections;
using System.Text;

using System.Collections.Generic;
using com.renvavo.amaze;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.dataitems;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
	public class History : Serializable
	{
		/// <summary>
		/// Headroom that setPinnedItems adds on top of the current size when it resets maxCapacity.
		/// </summary>
		private const int ADDITIONAL_CAPACITY = 50;
		/// <summary>
		/// The constructor overwrites this with the stored setting. Only addGeoItem with
		/// checkInHistory set enforces it.
		/// </summary>
		public int maxCapacity = 256;
		/// <summary>
		/// Maps state key to StateItem. Its enumeration order is unspecified, which matters
		/// wherever the first entry is taken.
		/// </summary>
		private Hashtable stateHash;
		private ArrayList geoItems;
		private DataManager dataManager;
		/// <summary>
		/// These index both GeoItem fields and the '^' tokens of a pinned-item string. In tokens
		/// the order is country, display state, state key, then cities. On a GeoItem, the STATE
		/// field holds the key that stateHash is looked up by.
		/// </summary>
		public const int COUNTRY = 0;
		public const int STATE = 1;
		public const int STATE_KEY = 2;
		public const int CITY = 3;

		public History(DataManager dataManager)
		{
			geoItems = new ArrayList();
			maxCapacity = dataManager.userSettings.HistoryMaxCapacity;
			this.dataManager = dataManager;
			stateHash = new Hashtable();
		}

		public int MaxCapacity
		{
			set { this.maxCapacity = value; }
			get { return maxCapacity; }
		}

		public int size()
		{
			if (geoItems != null)
			{
				return geoItems.Count;
			}
			return 0;
		}

		/// <summary>
		/// Finds the stored entry that the new item should replace. An equals match wins first.
		/// Otherwise it takes an entry with the same country, STATE field and city, provided either
		/// the stored entry lacks a coordinate the new one has, or checkInHistory is false. With
		/// checkInHistory set and no entry sharing country and state, the new item's country and
		/// state key are blanked, which changes the clone that addGeoItem is about to store.
		/// </summary>
		private GeoItem existsInHistory(GeoItem geoItem, bool checkInHistory)
		{
			GeoItem item = null;
			IEnumerator iterator = geoItems.GetEnumerator();
			bool isDisplayStateExists = false;
			while (iterator.MoveNext())
			{
				item = (GeoItem)iterator.Current;
				if (item.equals(geoItem))
				{
					return item;
				}

				if (item.getField(COUNTRY).Equals(geoItem.getField(COUNTRY)) && item.getField(STATE).Equals(geoItem.getField(STATE)))
				{
					if (checkInHistory && item.getField(STATE).Equals(geoItem.getField(STATE), StringComparison.OrdinalIgnoreCase))
					{
						isDisplayStateExists = true;
					}

					if (item.getField(CITY).Equals(geoItem.getField(CITY)) && item.getCoordinate() == null && geoItem.getCoordinate() != null)
					{
						if (!item.getField(STATE).Equals(geoItem.getField(STATE)))
						{
							geoItem.setCountry("");
							geoItem.setStateKey("");
							return null;
						}
						else
						{
							return item;
						}
					}

					if (item.getField(CITY).Equals(geoItem.getField(CITY)) && checkInHistory == false)
					{
						return item;
					}
				}
			}

			if (!isDisplayStateExists)
			{
				if (checkInHistory)
				{
					geoItem.setCountry("");
					geoItem.setStateKey("");
				}
			}

			return null;
		}

		public Boolean addGeoItem(GeoItem geoItem)
		{
			return addGeoItem(geoItem, false);
		}

		/// <summary>
		/// Returns false only for null input, or when the list is full, checkInHistory is set and
		/// every entry is pinned. Without checkInHistory nothing is evicted, so the list can grow
		/// past maxCapacity.
		/// </summary>
		public Boolean addGeoItem(GeoItem originalGeoItem, Boolean checkInHistory)
		{
			if (originalGeoItem == null)
			{
				return false;
			}

			// The setters below and existsInHistory act on this clone, and the clone is what gets
			// stored.
			GeoItem geoItem = (GeoItem)originalGeoItem.clone();
			geoItem.setCity("");

			if (String.IsNullOrEmpty(geoItem.getField(COUNTRY)))
			{
				// An empty country takes the STATE field's value before the duplicate search runs.
				geoItem.setField(COUNTRY, geoItem.getField(STATE));
			}
			GeoItem old_item = existsInHistory(geoItem, checkInHistory);
			if (old_item != null)
			{
				// The replacement inherits the pin flag, so re-adding a pinned place keeps it
				// pinned while it moves to the front.
				geoItem.isPinned = old_item.isPinned;
				geoItems.Remove(old_item);
			}
			if (size() >= maxCapacity)
			{
				if (checkInHistory)
				{
					// find the last unpinned and remove it
					int i = geoItems.Count - 1;
					GeoItem temp = null;
					Boolean isFound = false;
					// The scan starts at the last index, which is the oldest entry, and removes
					// the first unpinned one found.
					while (!isFound && i >= 0)
					{
						temp = (GeoItem)geoItems[i];
						if (!temp.isPinned)
						{
							geoItems.Remove(temp);
							isFound = true;
						}
						else
						{
							--i;
						}
					}
					if (!isFound)
					{
						// can't add it, all pinned
						return false;
					}
				}
			}
			// Index 0 is the newest entry, the one getLast returns.
			geoItems.Insert(0, geoItem);
			return true;
		}

		/// <summary>
		/// Returns the qualifying entries newest first, or null when none qualify. An entry
		/// qualifies when no reference is given, when it equals the reference, or when its
		/// CompareTo distance exceeds differentiationFields[0]. It must also have at least one of
		/// those fields non-empty. The walk starts at the oldest entry and inserts at index 0,
		/// which restores newest-first order. When existsInStack reports a clash, the older entry,
		/// inserted first, is the one kept.
		/// </summary>
		public GeoItem[] getGeoItems(GeoItem geoItem, int[] differentiationFields)
		{
			if (geoItems == null || geoItems.Count == 0)
			{
				// the history is empty
				return null;
			}

			GeoItem[] items = null;
			ArrayList stackGeoItems = null;
			GeoItem temp;
			for (int i = geoItems.Count - 1; i >= 0; --i)
			{
				temp = (GeoItem)geoItems[i];
				if (geoItem == null || Math.Abs(temp.CompareTo(geoItem)) > differentiationFields[0] || temp.equals(geoItem))
				{
					Boolean allFieldsAreEmpty = true;
					for (int j = 0; j < differentiationFields.Length; j++)
					{
						if (!String.IsNullOrEmpty(temp.getField(differentiationFields[j])))
						{
							allFieldsAreEmpty = false;
							break;
						}
					}
					if (!allFieldsAreEmpty)
					{
						if (stackGeoItems == null)
						{
							stackGeoItems = new ArrayList();
						}
						if (!existsInStack(stackGeoItems, temp, differentiationFields))
						{
							stackGeoItems.Insert(0, temp);
						}
					}
				}
			}
			if (stackGeoItems == null)
			{
				// there isn't any history items above difference in geoItem
				return null;
			}
			items = new GeoItem[stackGeoItems.Count];
			stackGeoItems.CopyTo(items);
			return items;
		}

		public GeoItem[] getGeoItems()
		{
			if (geoItems == null)
			{
				// the history is empty
				return null;
			}

			if (geoItems.Count == 0)
			{
				// the history is empty
				return null;
			}

			GeoItem[] items = null;
			items = new GeoItem[geoItems.Count];
			geoItems.CopyTo(items);
			return items;
		}

		/// <summary>
		/// Counts the candidate as present when CompareTo gives 0, or a distance above the last
		/// field index plus one; with fields {2, 3}, any distance over 4 counts. Otherwise, if the
		/// list holds indices at or above NUMBER_OF_FIELDS, it is present when all of those fields
		/// match an entry.
		/// </summary>
		private Boolean existsInStack(ArrayList geoItems, GeoItem geoItem, int[] fields)
		{
			if (geoItems == null)
			{
				return false;
			}

			GeoItem item = null;
			IEnumerator iterator = geoItems.GetEnumerator();
			while (iterator.MoveNext())
			{
				item = (GeoItem)iterator.Current;
				int difference = item.CompareTo(geoItem);
				if (difference == 0 || Math.Abs(difference) > fields[fields.Length - 1] + 1)
				{
					return true;
				}

				Boolean isTheSame = true;
				Boolean noMoreThenTownNamesExists = false;
				for (int i = 0; i < fields.Length; i++)
				{
					if (fields[i] >= GeoItem.NUMBER_OF_FIELDS && geoItem != null)
					{
						noMoreThenTownNamesExists = true;
						if (!geoItem.getField(fields[i]).Equals(item.getField(fields[i])))
						{
							isTheSame = false;
						}
					}
				}
				if (noMoreThenTownNamesExists)
				{
					if (isTheSame)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Searches the pinned-item strings, ignoring case, for a state-key token equal to the
		/// given key. Each string must split into at least three tokens.
		/// </summary>
		private Boolean isStateKeyExistsInNewGeoItem(String stateKey, String[] strPinnedItems)
		{
			String[] oneItemsFields;
			for (int i = 0, numItems = strPinnedItems.Length; i < numItems; ++i)
			{
				oneItemsFields = StringUtils.tokenizeStringByDelimeter(strPinnedItems[i], '^');
				if (oneItemsFields[STATE_KEY].Equals(stateKey, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Makes stateHash and the pinned entries follow the given list. oldHash starts as a copy,
		/// and each listed key already known is struck from it. The keys left over are states no
		/// longer listed. They are removed from stateHash, along with every entry whose STATE field
		/// names one of them.
		/// </summary>
		public void setPinnedItems(String[] strPinnedItems)
		{
			byte pattern_id_from_pref = 0;
			String tempCity = null;
			Boolean isStateZip = false;
			int numItems = strPinnedItems.Length;
			String[] tokens = null;
			Hashtable oldHash = (Hashtable)stateHash.Clone();
			StateItem stateItem;
			GeoItem item;
			int format_index = -1, has_zip_index = -1, cities_count;
            for (int i = 0; i < numItems; i++)
            {
                tokens = StringUtils.tokenizeStringByDelimeter(strPinnedItems[i], '^');
                isStateZip = false;
                pattern_id_from_pref = 0;
                format_index = -1;
                has_zip_index = -1;
                try
                {
                    // These marker tokens are optional. The text after '%' is the pattern id, and
                    // the text after '&z' is the postcode flag, where 1 means true. A bad pattern
                    // value leaves 0, which formatGeoItem treats as the default pattern. A bad
                    // flag leaves false.
                    if ((format_index = StringUtils.findInStringArray(tokens, "%", 0)) > -1)
                    {
                        try
                        {
                            pattern_id_from_pref = Byte.Parse(tokens[format_index].Substring(tokens[format_index].IndexOf("%") + 1));
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if ((has_zip_index = StringUtils.findInStringArray(tokens, "&z", 0)) > -1)
                    {
                        isStateZip = Byte.Parse(tokens[has_zip_index].Substring(tokens[has_zip_index].IndexOf("&z") + 2)) == 1 ? true : false;
                    }
                }
                catch (Exception)
                {
                }
                // Each string needs at least three tokens, because the state key is read outside
                // the try block.
                if (oldHash.ContainsKey(tokens[STATE_KEY]))
                {
                    setPatternByStateKey(tokens[STATE_KEY], pattern_id_from_pref);
                    setZipByStateKey(tokens[STATE_KEY], isStateZip);
                    oldHash.Remove(tokens[STATE_KEY]);

                }
                else
                {
                    // A new key that appears twice in the same list reaches Hashtable.Add twice,
                    // and the second call throws.
                    stateItem = new StateItem(tokens[COUNTRY], tokens[STATE], tokens[STATE_KEY], isStateZip, pattern_id_from_pref);
                    stateHash.Add(tokens[STATE_KEY], stateItem);
                    item = new GeoItem();
                    item.isPinned = true;
                    item.setCountry(tokens[COUNTRY]);
                    item.setStateKey(tokens[STATE_KEY]);
                    // For example, 'C^S^K^a^b^%4' has six tokens including one '%' marker, so it
                    // holds 6 - 3 - 1 = 2 cities. Cities are read from index CITY onward, so
                    // markers must come after them.
                    cities_count = tokens.Length - CITY - ((format_index == -1) ? 0 : 1) - ((has_zip_index == -1) ? 0 : 1);
                    // Cities are added from last to first, and each addGeoItem call inserts at
                    // index 0, so the first listed city ends up in front.
                    for (int j = cities_count - 1; j >= 0; --j)
                    {
                        item.setMainCity(tokens[CITY + j]);
                        addGeoItem(item);
                    }
                }
            }
            String lastOneState = null;
            foreach (DictionaryEntry entry in oldHash)
            {
                lastOneState = (String)entry.Key;
                stateHash.Remove(lastOneState);
            }
            // The index only advances when nothing was removed, so consecutive matches are not
            // skipped.
            int i1 = 0;
            while (i1 < geoItems.Count)
            {
                tempCity = ((GeoItem)geoItems[i1]).getField(STATE);
                if (oldHash.Contains(tempCity))
                {
                    geoItems.RemoveAt(i1);
                }
                else
                {
                    i1++;
                }
            }
            // When the default state was removed, a remaining key (an arbitrary one, as
            // Hashtable order is unspecified) is written as the new default.
            if (stateHash.Count > 0 && !stateHash.ContainsKey(dataManager.userSettings.DefaultStateKey) && lastOneState != null)
            {
                dataManager.userSettings.DefaultStateKey = getStateKey();
                dataManager.userSettings.DefaultDisplayState = getDisplayStateByStateKey(dataManager.userSettings.DefaultStateKey);
            }
            // Leaves room for 50 more entries beyond the current size, and saves that limit as the
            // setting.
            maxCapacity = size() + ADDITIONAL_CAPACITY;
            dataManager.userSettings.HistoryMaxCapacity = maxCapacity;
		}

		public void setZipByStateKey(String stateKey, Boolean hasZip)
		{
			StateItem stateItem = getStateItemByStateKey(stateKey);
			if (stateItem != null)
			{
				stateItem.HasZip = hasZip;
			}
		}

		public void setPatternByStateKey(String stateKey, byte pattern)
		{
			StateItem stateItem = getStateItemByStateKey(stateKey);
			if (stateItem != null)
			{
                stateItem.Pattern = pattern;
			}
		}
		/// <summary>
		/// Writes one entry per line, with the final newline removed.
		/// </summary>
		public override String ToString()
		{
			StringBuilder sb = new StringBuilder();
			GeoItem geoItem = null;
			IEnumerator iterator = geoItems.GetEnumerator();
			while (iterator.MoveNext())
			{
				geoItem = (GeoItem)iterator.Current;
				if (geoItem != null)
				{
					sb.Append(geoItem);
					sb.Append('\n');
				}
			}
			if (sb.Length > 0)
			{
				sb.Remove(sb.Length - 1, 1);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns the entry at index 0, the most recently added, or null when the list is empty.
		/// </summary>
		public GeoItem getLast()
		{
			if (size() != 0)
			{
				return (GeoItem)geoItems[0];
			}
			return null;
		}

		#region Serializable Members

		/// <summary>
		/// Reads the layout that writeObject produces. It starts with a state count and that many
		/// StateItems. Each entry follows as a type (12 means a PoiItem with extra fields), its
		/// fields, a coordinate flag with the coordinate when the flag is 1, and a pin flag. An
		/// exception in the entry loop stops reading and keeps the entries read so far.
		/// </summary>
		public override void readObject(byte[] o)
		{
			LLPTokenizer tokenizer = new LLPTokenizer(o);
			GeoItem item;
			int type;
			int numOfCoord;
			StateItem stateItem;
			int stateHashSize = tokenizer.nextInt();
			for (int i = 0; i < stateHashSize; i++)
			{
				stateItem = new StateItem(tokenizer);
				stateHash.Add(stateItem.StateKey, stateItem);
			}
			try
			{
				while (tokenizer.hasMoreTokens())
				{
					type = tokenizer.nextInt();
					if (type == 12)
					{
						item = new PoiItem(tokenizer);
						((PoiItem)item).fromLLPPoiFields(tokenizer);
					}
					else
					{
						item = new GeoItem(tokenizer);
					}
					Boolean isStateZip;
					byte pattern_id_from_pref = 0;
					String stateKey;
					numOfCoord = tokenizer.nextInt();
					if (numOfCoord == 1) // with coordinate
					{
						item.coord = new Coord(tokenizer);
					}
                    // The pattern and postcode pair only exists in data flagged by this setting;
                    // a state key with no StateItem keeps the pair unapplied.
                    if (MainFSM.getInstance().m_dataManager.userSettings.isApplicationUpgradedAndFormatChanged())
					{
						pattern_id_from_pref = System.Byte.Parse(tokenizer.nextString());
						isStateZip = (tokenizer.nextInt() == 1);
						stateKey = item.getField(STATE);
						stateItem = getStateItemByStateKey(stateKey);
						if (stateItem != null)
						{
							stateItem.Pattern = pattern_id_from_pref;
							stateItem.HasZip = isStateZip;
						}
					}
					item.isPinned = (tokenizer.nextInt() == 1);
					geoItems.Add(item);
				}
			}
			catch (Exception)
			{
			}
			// Refreshes the default state's display name from the table just loaded. An unknown
			// key yields an empty string.
			dataManager.userSettings.DefaultDisplayState = getDisplayStateByStateKey(dataManager.userSettings.DefaultStateKey);
			// After an upgrade the history is saved straight back, so the stored copy takes
			// writeObject's layout.
			if (MainFSM.getInstance().m_dataManager.userSettings.isApplicationUpgraded())
			{
				StorageManager.getInstance().saveHistory(this);
			}
		}

		/// <summary>
		/// The state count comes first because readObject reads exactly that many StateItems before
		/// it moves on to entries. Entries are written newest first, and readObject adds them in
		/// the same order.
		/// </summary>
		public override byte[] writeObject()
		{
			StringBuilder builder = new StringBuilder();
			StateItem stateItem;
			int listSize = stateHash.Count;
			builder.Append(listSize).Append("#");
			String key;
			foreach (DictionaryEntry entry in stateHash)
			{
				key = (String)entry.Key;
				stateItem = (StateItem)stateHash[key];
				builder.Append(stateItem.toLLP()).Append("#");
			}
			listSize = geoItems.Count;
			GeoItem geoItem;
			for (int i = 0; i < listSize; i++)
			{
				geoItem = (GeoItem)geoItems[i];

				builder.Append(geoItem.getType()).Append("#");
				builder.Append(geoItem.toLLPString(GeoItem.WITHOUT_COORD));
				if (geoItem.getType() == 12)
				{
					builder.Append(((PoiItem)geoItem).toLLPStringPoiFields());
				}
				if (geoItem.coord != null)
				{
					builder.Append("1#").Append(geoItem.coord.toLLP((byte)Map.DEFAULT_GRID_ID, 0));
				}
				else
				{
					builder.Append("0#");
				}

				builder.Append(geoItem.isPinned ? 1 : 0);
				builder.Append("#");
			}
			return StringUtils.convertStrToUTF8Buff(builder.ToString());
		}

		#endregion
		public Boolean isStateKeyOfGeoitemIsInStatesHash(GeoItem geoItem)
		{
			return stateHash.ContainsKey(geoItem.getField(STATE));
		}

		/// <summary>
		/// The input is lines of 'stateKey^name' separated by '\n'. Each known key gets its display
		/// name replaced, and unknown keys are ignored. The text 'No resource' counts as no input.
		/// A line without '^' makes Substring throw, which leaves IsParseExonymsFinished unset.
		/// </summary>
		public void parseExonyms(String exonyms, Boolean isNew)
		{
			Hashtable exonymHashTable = new Hashtable();
			if (!StringUtils.isEmpty(exonyms) && !exonyms.Equals("No resource", StringComparison.OrdinalIgnoreCase))
			{
				String[] parts = StringUtils.tokenizeStringByDelimeter(exonyms, '\n');
				int pos;
				int partLength = parts.Length;
				String state_key, exonym_state;
				StateItem val;
				for (int i = 0; i < partLength; ++i)
				{
					pos = parts[i].IndexOf('^');
					state_key = parts[i].Substring(0, pos);
					exonym_state = parts[i].Substring(pos + 1);

					exonymHashTable[state_key] = exonym_state;
					if (stateHash.ContainsKey(state_key))
					{
						val = ((StateItem)stateHash[state_key]);
						val.State = exonym_state;
						stateHash[state_key] = val;
					}
				} // end of for

			}
			if (isNew && size() > 0)
			{
				StorageManager.getInstance().saveHistory(this);
			}
			dataManager.IsParseExonymsFinished = true;
		}

		/// <summary>
		/// Returns the country at index COUNTRY and the display name at index STATE, or null for an
		/// unknown key.
		/// </summary>
		public String[] getCountryStateByStateKey(String stateKey)
		{
			StateItem stateItem = getStateItemByStateKey(stateKey);
			if (stateItem != null)
			{
				String[] countryStateKey = new String[2];
				countryStateKey[COUNTRY] = stateItem.Country;
				countryStateKey[STATE] = stateItem.State;
				return countryStateKey;
			}
			return null;
		}

		public Boolean getHasZipByStateKey(String stateKey)
		{
			StateItem stateItem = getStateItemByStateKey(stateKey);
			return stateItem != null && stateItem.HasZip;
		}

		/// <summary>
		/// An unknown key gives 0, which formatGeoItem treats as the default pattern.
		/// </summary>
		public byte getPatternByStateKey(String stateKey)
		{
			StateItem stateItem = getStateItemByStateKey(stateKey);
			if (stateItem != null)
			{
				return stateItem.Pattern;
			}
			return 0;
		}

		public String getStateKeyByCountry(String country)
		{
			StateItem stateItem = getStateItemByCountryKey(country);
			if (stateItem != null)
			{
				return stateItem.StateKey;
			}
			return "";
		}

		/// <summary>
		/// Looks the argument up as a state key, like the other lookups. An unknown key gives an
		/// empty string.
		/// </summary>
		public String getStateKeyByStateWithExonym(String state)
		{
			StateItem stateItem = getStateItemByStateKey(state);
			if (stateItem != null)
			{
				return stateItem.StateKey;
			}
			return "";
		}

        public String getCountryByStateKey(String stateKey)
        {
            StateItem stateItem = getStateItemByStateKey(stateKey);
            if (stateItem != null)
            {
                return stateItem.Country;
            }
            return "";
        }

		public String getDisplayStateByStateKey(String stateKey)
		{
			StateItem stateItem = getStateItemByStateKey(stateKey);
			if (stateItem != null)
			{
				return stateItem.State;
			}
			return "";
		}

		/// <summary>
		/// Adds one entry per state, labelled from the STATE and COUNTRY fields. The order follows
		/// the Hashtable and is unspecified.
		/// </summary>
		public AmazeDataObject getStatesList()
		{
			int size = stateHash.Count;
			AmazeDataObject objects = new AmazeDataObject(size);
			GeoItem geoItem;
			StateItem stateItem;
			int[] format;
			format = new int[] { STATE, COUNTRY };
			foreach (DictionaryEntry entry in stateHash)
			{
				stateItem = ((StateItem)stateHash[entry.Key]);
				geoItem = new GeoItem();
				geoItem.setCountry(stateItem.Country);
				geoItem.setStateKey(stateItem.StateKey);
				objects.add(new AmazeDataObject(geoItem.formattedString(format), geoItem));
			}
			return objects;
		}

		/// <summary>
		/// Returns whichever key the Hashtable enumerates first, or null when the table is empty.
		/// setPinnedItems uses it to pick a new default state.
		/// </summary>
		public String getStateKey()
		{
			String key = null;
			foreach (DictionaryEntry entry in stateHash)
			{
				key = (String)entry.Key;
				break;
			}
			return key;
		}

		#region private
		private StateItem getStateItemByStateKey(String stateKey)
		{
			Object val = stateHash[stateKey];
			if (val != null)
			{
				return (StateItem)val;
			}
			return null;
		}

		/// <summary>
		/// Matches the country exactly. When several states share a country, which one is returned
		/// depends on Hashtable order.
		/// </summary>
		private StateItem getStateItemByCountryKey(String country)
		{
			String stateKey;
			StateItem stateItem;
			foreach (DictionaryEntry entry in stateHash)
			{
				stateKey = (String)entry.Key;
				stateItem = ((StateItem)stateHash[stateKey]);
				if (stateItem.Country.Equals(country))
				{
					return stateItem;
				}
			}
			return null;
		}
		#endregion
	}
}
