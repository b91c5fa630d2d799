/*
 * Represents an ad or sponsorship item whose text data sits in a fixed string array indexed by the
 * ADV_ and SPONSOR_ constants, with the FIELD_ names reusing the same slots. Fields are filled by
 * setExtensions or setField, and toString joins them with '^'. Exposure is tracked two ways: a
 * start time set by startExposing and reported as elapsed ticks by finishExposing, and a counter
 * raised on focus and mirrored into the advertisement manager's non-exposed counter. An item whose
 * type equals ADV_TYPE uses a list of branch coordinates and picks the one nearest the last
 * computed location; other items use one coordinate.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.multimedia.audio;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.amaze.uiitems;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
	public class Advertisement : DataItem, Exposed, IComparable
	{
		// advertisement
		public const int ADV_FILE_TYPE = 0;
		public const int ADV_TEXT = 1;
		public const int ADV_DESCRIPTION = 2;
		public const int ADV_MIN_EXPOSE_DURATION = 3;
		public const int ADV_MAX_EXPOSE_TIMES = 4;
		public const int ADV_PRIOR_TIMEOUT_IN_SECS_IN_TBT = 5;
		public const int ADV_LIVE_TIME = 6;
		public const int ADV_PHONE = 7;
		public const int ADV_AUDIO_URL = 8;
		public const int ADV_AUDIO_TYPE = 9;
		public const int ADV_VIDEO_URL = 10;
		public const int ADV_VIDEO_TYPE = 11;

		public const int ADV_BROWSE_URL = 12;
		public const int ADV_NUM_BRANCHES = 13;
		// portrait
		public const int SPONSOR_IMAGE_URL_PORTRAIT = 14;
		// landscape
		public const int SPONSOR_IMAGE_URL_LANDSCAPE = 15;
		public const int SPONSOR_MESSAGE = 16;
		public const int SPONSOR_PHONE = 17;
		public const int SPONSOR_CLICKTHROUGH_URL = 18;
		public const int SPONSOR_NAME = 19;
		public const int SPONSOR_VIDEO_URL = 20;
		public const int SPONSOR_AUDIO_URL = 21;
		public const int ADV_TYPE = 22;

		protected const int ADV_MAJOR = 23;

		public const int ADV_GEO_OBJECT_ID = 24;
		public const int ADV_PROVIDER_ID = 25;

		// sponsorship fields, by the names the data manager uses
		public const int FIELD_SPONSORSHIP_ID = ADV_GEO_OBJECT_ID;
		public const int FIELD_PROVIDER_ID = ADV_PROVIDER_ID;
		public const int FIELD_NAME = SPONSOR_NAME;
		public const int FIELD_PHONE = SPONSOR_PHONE;
		public const int FIELD_BROWSE_URL = SPONSOR_CLICKTHROUGH_URL;
		public const int FIELD_BUBBLE_ADD = SPONSOR_MESSAGE;
		public const int FIELD_VIDEO_URL = SPONSOR_VIDEO_URL;
		public const int FIELD_AUDIO_URL = SPONSOR_AUDIO_URL;
		public const int FIELD__PORTRAIT_SPONSORSHIP_URL = SPONSOR_IMAGE_URL_PORTRAIT;
		public const int FIELD__LANDSCAPE_SPONSORSHIP_URL = SPONSOR_IMAGE_URL_LANDSCAPE;


		/// <summary>
		/// One slot for each index from 0 through 25.
		/// </summary>
		protected const int dataSize = 26;

		/// <summary>
		/// Zero means not currently exposed, and isExposed relies on that.
		/// </summary>
		private long startTime;
		private bool isExposureCounted;
		private byte[] imageBuffer;
		private Image pinImage;
		protected String[] fields;
		private int exposuresCount;
		private Coord coordinate;
		private ArrayList branchesCoord; // other branches coordinate

		private byte type;
		private String imageUrl;
		private bool isOnTheWayRequestForOnlineImage;

		public Advertisement(byte type)
		{
			fields = new String[dataSize];
			this.type = type;
			pinImage = null;
			imageBuffer = null;
			// reset fills every slot with "", so getField returns no null for an in-range index
			// until setField stores one.
			reset();
		}

		/// <summary>
		/// With a null item, all fields are "" and type stays 0. Otherwise the slots, images and
		/// coordinate are shared with the source, and a non-empty branch list gets a shallow clone.
		/// isExposureCounted starts false so the copy is counted again on focus, and startTime is
		/// not copied.
		/// </summary>
		public Advertisement(Advertisement item)
		{
			fields = new String[dataSize];
			if (item == null)
			{
				for (int i = 0; i < dataSize; i++)
				{
					fields[i] = "";
				}
				return;
			}
			for (int i = 0; i < dataSize; i++)
			{
				fields[i] = item.fields[i];
			}
			type = item.type;
			pinImage = item.pinImage;
			imageBuffer = item.imageBuffer;
			if ((item.branchesCoord != null) && (item.branchesCoord.Count > 0))
			{
				branchesCoord = (ArrayList)item.branchesCoord.Clone();
			}
			isExposureCounted = false;
			exposuresCount = item.exposuresCount;
			coordinate = item.coordinate;
		}

		public void setMinDuration(int sec)
		{
			// Stored as text and read back with int.Parse by getMinDurationTimeInSec.
			fields[ADV_MIN_EXPOSE_DURATION] = "" + sec;
		}

		public bool isExposed()
		{
			return startTime != 0;
		}

		public void startExposing(long now)
		{
			startTime = now;
		}

		public bool finishExposing()
		{
			if (isExposed())
			{
				// Elapsed time is taken against Environment.TickCount, so the value is meaningful
				// only if startExposing received a TickCount reading. Clearing startTime makes a
				// second call return false without reporting.
				int activePompTime = (int)(Environment.TickCount - startTime);
				startTime = 0;
				// update report
				MainFSM.getInstance().m_dataManager.reportManager.addUpdateReportItem(MainFSM.getInstance().m_dataManager.userSettings
						.AdvertiseProviderId, getField(ADV_GEO_OBJECT_ID),
						2,
						activePompTime, 0);
				return true;
			}
			return false;
		}

		/// Expose by show the ad on screen.
		private Image getImageToExpose()
		{
			Image image = getImage(false, false);
			return image;
		}

		protected String getTextToExpose()
		{
			String text = getField(ADV_TEXT);
			return text;
		}

		public Object getExposedImageOrText()
		{
			Image image = getImageToExpose();
			if (image == null)
			{
				return getTextToExpose();
			}
			return image;
		}

		public int getMinDurationTimeInSec()
		{
			// Throws FormatException when the field is empty, as it is after reset. CompareTo and
			// ToString call this method too.
			return int.Parse(getField(ADV_MIN_EXPOSE_DURATION));
		}

		public override byte getType()
		{
			return type;
		}

		/// <summary>
		/// A single branch is returned directly. With several branches, the nearest to the last
		/// computed location wins, and on a tie the earlier branch is kept. An empty list yields
		/// null, and other types return the single coordinate.
		/// </summary>
		public Coord getCoordinate()
		{
			if (type == ADV_TYPE)
			{
				if (branchesCoord != null)
				{
					if (branchesCoord.Count == 1)
					{
						return (Coord)branchesCoord[0];
					}

					// select the closest one
					Coord closestBranch = null;
					Coord lastLocation = MainFSM.getInstance().m_dataManager
							.getLastCoordForCalc();
					double minDist = Double.MaxValue;
					for (int i = 0; i < branchesCoord.Count; i++)
					{
						double dist = ((Coord)branchesCoord[i])
								.distance(lastLocation);
						if (dist < minDist)
						{
							minDist = dist;
							closestBranch = (Coord)branchesCoord[i];
						}
					}
					return closestBranch;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return coordinate;
			}
		}

		/// <summary>
		/// Clears the fields, URL, counters and coordinates, but leaves type, startTime and both
		/// images untouched.
		/// </summary>
		public void reset()
		{
			for (int i = 0; i < dataSize; i++)
			{
				fields[i] = "";
			}
			isOnTheWayRequestForOnlineImage = false;
			imageUrl = null;
			isExposureCounted = false;
			exposuresCount = 0;
			coordinate = null;
			branchesCoord = null;
		}

		public bool IsOnTheWayRequestForOnlineImage
		{
			get
			{
				return isOnTheWayRequestForOnlineImage;
			}
			set
			{
				isOnTheWayRequestForOnlineImage = value;
			}
		}
		
		public void resetIsExposureCountedStatus()
		{
			isExposureCounted = false;
		}

		public void setExposedCounterToMaximum()
		{
			try
			{
				// Tops the counter up to the maximum, e.g. a maximum of 5 with 2 exposures adds 3.
				// An empty or non-numeric maximum throws FormatException, which is swallowed,
				// leaving the count unchanged.
				incrementExposuresCount(int.Parse(fields[ADV_MAX_EXPOSE_TIMES])
						- this.exposuresCount);
			}
			catch (Exception)
			{
			}
		}

		public void incrementExposuresCount(int increment)
		{
			// The same amount is subtracted from the manager's non-exposed counter for this ad's
			// ADV_TYPE field, so the two counters move together.
			exposuresCount = exposuresCount + increment;
			MainFSM.getInstance().m_dataManager.getAdvertisementManager().decrementNonExposedAdvertiseCounter(
					increment, getAdvType());
		}

		public int getExposuresCount()
		{
			return exposuresCount;
		}

		public void setImage(bool saveAsImage, byte[] data)
		{
			if (data == null) return;
			// A pin image is decoded only when a coordinate is already set, and otherwise the data
			// is dropped. Non-pin bytes are kept raw and decoded later by getImage.
			if (saveAsImage)
			{
				if (coordinate != null)
				{
					pinImage = ImageManager.createImage(data, 0, data.Length);
				}
			}
			else
			{
				imageBuffer = data;
			}
		}

		public void setImage(System.IO.Stream stream)
		{
			if (stream == null) return;

			pinImage = new Bitmap(stream);
		}

		public void setImageUrl(String imageUrl)
		{
			// Setting a URL marks an online image request as pending, and isOnLineAdd reports true
			// until reset clears the URL.
			isOnTheWayRequestForOnlineImage = true;
			this.imageUrl = imageUrl;
		}

		public String getImageUrl()
		{
			return imageUrl;
		}

		public bool isOnLineAdd()
		{
			return (imageUrl != null);
		}

		public bool hasImage()
		{
			return (imageBuffer != null);
		}

		/// <summary>
		/// The sponsorship path always returns null. The default path decodes imageBuffer again on
		/// every call.
		/// </summary>
		public Image getImage(bool isPinImage, bool isSponsorshipImage)
		{
			if (isPinImage)
			{
				return pinImage;
			}
			else if (isSponsorshipImage)
			{
				return null;
			}
			else
			{
				if ((imageBuffer != null) && (imageBuffer.Length > 0))
				{
					return ImageManager.createImage(imageBuffer, 0,
							imageBuffer.Length);
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Joins all slots with '^' and no trailing delimiter. This differs from the ToString
		/// override, which returns only the minimum duration.
		/// </summary>
		public String toString()
		{
			StringBuilder strb = new StringBuilder();
			int max = fields.Length - 1;
			for (int t = 0; t < max; t++)
			{
				strb.Append(fields[t] + "^");
			}
			strb.Append(fields[max]);
			return strb.ToString();
		}

		public override String formattedString()
		{
			return null;
		}

		public void setField(int field, String value)
		{
			fields[field] = value;
		}

		/// <summary>
		/// ext[0] is a name and ext[1] its value. The first position j whose entry in
		/// ALL_ADV_SPONSOR_EXTENSIONS_NAMES matches through isPartOf chooses slot j, so that
		/// table's order must follow the field indices. An unknown name changes nothing.
		/// </summary>
		public void setExtensions(String[] ext)
		{
			// compare
			int len = LLPConstants.ALL_ADV_SPONSOR_EXTENSIONS_NAMES.Length;
			bool isStopped = false;
			int j = 0;
			while (!isStopped && (j < len))
			{
				if (StringUtils.isPartOf(ext[0], LLPConstants.ALL_ADV_SPONSOR_EXTENSIONS_NAMES[j]))
				{
					fields[j] = ext[1];
					isStopped = true;

					switch (j)
					{
						case ADV_MAX_EXPOSE_TIMES:
							// A positive maxDisplayTimes property replaces the value just stored
							// for the maximum exposure count.
							int tempMaxExposeTimes = JadRepository.getInstance()
									.getProperty("maxDisplayTimes", 0);
							if (tempMaxExposeTimes > 0)
							{
								fields[j] = "" + tempMaxExposeTimes;
							}
							break;
					}
				}
				else
				{
					j++;
				}
			}
		}

		public String getField(int fieldIndex)
		{
			// An index past the last slot returns null, while a negative index throws.
			if (fieldIndex < fields.Length)
			{
				return fields[fieldIndex];
			}
			else
			{
				return null;
			}
		}

		public override void readObject(byte[] o)
		{
		}

		public override byte[] writeObject()
		{
			return null;
		}

		
		public override void onFocused()
		{
			// Counts one exposure per focus until resetIsExposureCountedStatus clears the flag.
			if (!isExposureCounted)
			{
				isExposureCounted = true;
				AdvertisementManager.updateAdReportItemAndExposureCount(1, this);
			}
		}
		
		
		
		/// <summary>
		/// When there is no image and StringUtils.isEmpty reports ADV_TEXT as empty, the
		/// dictionary's AdMissingDescription text is returned instead.
		/// </summary>
		public Object getItemForResultScreen()
		{
			Image image = getImage(false, false);
			if (image == null)
			{
				String text = getField(ADV_TEXT);
				if (StringUtils.isEmpty(getField(ADV_TEXT), true))
				{
					return AmazeDictionary.get("AdMissingDescription");
				}
				else
				{
					return getField(ADV_TEXT);
				}
			}
			else
			{
				return image;
			}
		}

		private bool isValidCoordinate(Coord serverCoord)
		{
			return serverCoord.isValid();
		}
		
		/// <summary>
		/// Orders ads by minimum duration, ascending. A non-Advertisement argument fails the cast,
		/// and an unparseable duration throws.
		/// </summary>
		public int CompareTo(Object obj)
		{
			Advertisement adv2=(Advertisement) obj;
			long duration1 = this.getMinDurationTimeInSec();
			long duration2 = adv2.getMinDurationTimeInSec();
			if(duration1==duration2){
				return 0;
			}else if(duration1<duration2){
				return -1;
			}else{
				return 1;
			}
		}


		public override String ToString()
		{
			return "" + getMinDurationTimeInSec();
		}
		
		public String getAdvType()
		{
			return getField(ADV_TYPE);
		}

		public void setCoordinate(Coord coord)
		{
			// An invalid coordinate is ignored, and a null one throws because isValid is called on
			// it.
			if (isValidCoordinate(coord))
			{
				coordinate = coord;
			}
		}

		public void addBranchCoord(Coord coord)
		{
			if ((coord != null) && isValidCoordinate(coord))
			{
				if (branchesCoord == null)
				{
					branchesCoord = new ArrayList();
				}
				branchesCoord.Add(coord);
			}
		}

		/// <summary>
		/// A valid coordinate becomes both the single coordinate and the first branch, and the
		/// branch count is set to "1". An invalid one sets the count to "0" and stores nothing.
		/// </summary>
		public void addFirstBranch(Coord coord)
		{
			if (isValidCoordinate(coord))
			{
				fields[ADV_NUM_BRANCHES] = "1";
				coordinate = coord;
				addBranchCoord(coord);
			}
			else
			{
				fields[ADV_NUM_BRANCHES] = "0";
			}
		}

		public void addIconsToMap()
		{
			Image pinImage = getImage(true, false);
			if (pinImage == null) return;
			
			// Only ADV_TYPE items with branches add icons, one bottom-center OnMapImage per
			// branch, all sharing one pin image.
			if (type == ADV_TYPE)
			{
				if (branchesCoord != null)
				{
					for (int i = 0, size = branchesCoord.Count; i < size; i++)
					{
						MainFSM
								.getInstance()
								.m_dataManager
								.addAdvertisementOnMapItem(
										new OnMapImage(
												(Coord)branchesCoord[i],
												pinImage,
												Consts.MAP_ITEM_ALIGN.BOTTOM_CENTER,
												true));
					}
				}
			}
		}
	}
}
