/*
 * Keeps the advertisements from a server response and decides which of them go on screen, how
 * often each may be shown and when one stops being shown. A response is loaded in this order:
 * createAdvertisements makes the array and the caller fills it, updateTotalExposureCounters sums
 * the allowed exposures per type, and setAdvertisementResponseParsed copies those sums into the
 * non-exposed counters, restarts the live-time clock and redraws the map pins. Only after that
 * does hasAdvertisements report true. showAdvertiseMessage then picks ads round-robin through the
 * shared currentAdvIndex, reports each exposure and hands the batch to the current screen. Static
 * handlers serve each ad's menu entries and report the action taken, and getEnabled says which
 * entries the ad's fields allow.
 */
using System;
using System.Collections;

using com.renvavo.amaze.storage;
using com.renvavo.amaze.multimedia.audio;

using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
    public class AdvertisementManager
    {
        /// <summary>
        /// Names used below for the ad's field indexes, the slots of getEnabled and the report
        /// fields an action updates.
        /// </summary>
        private static class Response
        {
            /// <summary>
            /// Report action codes passed to addUpdateReportItem; of these, only the exposure
            /// action also raises the ad's own exposure count (see
            /// updateAdReportItemAndExposureCount).
            /// </summary>
            public const int REPORT_ITEM_ACTION_EXPOSED = ReportItem.ADVERTISEMENT_EXPOSURE_COUNT;
            public const int REPORT_ITEM_ACTION_WEB = ReportItem.ADVERTISEMENT_CLICK_THROUGH_COUNT;
            public const int REPORT_ITEM_ACTION_MAP = ReportItem.ON_MAP;

            public static class OBJECT_FIELDS
            {
                /// <summary>
                /// Field indexes read through getField. Field 24 serves as the ad's identity here:
                /// it is compared for duplicates, sent as the report item id and used as the local
                /// media file name.
                /// </summary>
                public const int OBJECT_FIELD_2 = Advertisement.ADV_DESCRIPTION;
                public const int OBJECT_FIELD_4 = Advertisement.ADV_MAX_EXPOSE_TIMES;
                public const int OBJECT_FIELD_6 = Advertisement.ADV_LIVE_TIME;
                public const int OBJECT_FIELD_7 = Advertisement.ADV_PHONE;
                public const int OBJECT_FIELD_8 = Advertisement.ADV_AUDIO_URL;
                public const int OBJECT_FIELD_10 = Advertisement.ADV_VIDEO_URL;
                public const int OBJECT_FIELD_12 = Advertisement.ADV_BROWSE_URL;
                public const int OBJECT_FIELD_24 = Advertisement.ADV_GEO_OBJECT_ID;

                // Slots of getEnabled, in the order its callers read them.
                public const int ADV_MENU_CALL = 0;
                public const int ADV_MENU_MAP = 1;
                public const int ADV_MENU_VIDEO = 2;
                public const int ADV_MENU_SOUND = 3;
                public const int ADV_MENU_BROWSER = 4;
                public const int ADV_MENU_DESCRIPTION = 5;
                /// <summary>
                /// Size of the array getEnabled returns; it must stay one past the last slot above.
                /// </summary>
                public const int ADV_MENU_LENGTH = 6;
            }
        }

        private bool hasOnlineAds;
        private bool isRenewAdsRequestSent;
        /// <summary>
        /// Only read and written through its accessors here; showAdvertiseMessage clears it after
        /// each batch.
        /// </summary>
        private bool isNotifyToCheckAdvertisementHideCondition;

        /// <summary>
        /// Upper bound on how many ads showAdvertiseMessage keeps on screen at once, taken from
        /// Version at construction and not touched by reset.
        /// </summary>
        private int maxAddsToShowInOneScreen;

        /// <summary>
        /// Remaining exposures per type. They start from the totals below when a response is parsed
        /// and are lowered through decrementNonExposedAdvertiseCounter; getNonExposedCounter
        /// reading zero stops all picking.
        /// </summary>
        private int nonExposedAdvertiseCounter;
        private int nonExposedCouponCounter;
        private int nonExposedTipCounter;
        /// <summary>
        /// Sum of field 4 over the ads of each type, built by updateTotalExposureCounters and
        /// zeroed only by reset.
        /// </summary>
        private int advTotalAvailableExposures;
        private int couponTotalAvailableExposures;
        private int tipTotalAvailableExposures;
        
        private bool isAdvertisementResponseParsed;
        private Advertisement [] advertisements;
        /// <summary>
        /// Round-robin position shared by getNextAdvertiseIndex, getAdvertisementIndexToExpose and
        /// chooseAdvertisementToExpose. Starting at -1 makes the first search begin at index 0;
        /// reset does not touch it, so after a new list the search goes on from the old position
        /// modulo the new count.
        /// </summary>
        private int currentAdvIndex = (-1);
        /// <summary>
        /// Set by createAdvertisements and used as the loop bound by most methods, while
        /// showAdvertiseMessage and addAddsToMap use the array length.
        /// </summary>
        private int advertisementsCount;
        private Coord lastRequestCoordinate;
        /// <summary>
        /// Environment.TickCount in milliseconds at reset or at the last parsed response; each ad's
        /// live time is measured from here.
        /// </summary>
        private long responseArrivedTimeInMsecs;
        private bool isAdsRequestedOnLoadFromServer;
        
        /// <summary>
        /// reset clears the list, counters and flags; the two request flags and the per-screen
        /// limit are set here because reset does not touch them.
        /// </summary>
        public AdvertisementManager()
        {
            reset();
            isRenewAdsRequestSent = false;
            isAdsRequestedOnLoadFromServer = false;
            maxAddsToShowInOneScreen = Version.getNumberOfAddsToShowOnScreen();
        }
        
        /// <summary>
        /// Clears only the parsed flag, so hasAdvertisements turns false while the list and
        /// counters stay as they are.
        /// </summary>
        public void resetArrival()
        {
            isAdvertisementResponseParsed = false;
        }
        /// <summary>
        /// Drops the list and zeroes every counter and total. The request coordinate,
        /// currentAdvIndex, the renew and load-request flags and the per-screen limit are kept.
        /// </summary>
        public void reset()
        {
            advertisements = null;
            advertisementsCount = 0;

            advTotalAvailableExposures = 0;
            couponTotalAvailableExposures = 0;
            tipTotalAvailableExposures = 0;

            nonExposedAdvertiseCounter = 0;
            nonExposedCouponCounter = 0;
            nonExposedTipCounter = 0;

            isAdvertisementResponseParsed = false;
            responseArrivedTimeInMsecs = Environment.TickCount;
            isNotifyToCheckAdvertisementHideCondition = false;
            hasOnlineAds = false;
        }
        public int MaxAddsToShowInOneScreen
        {
            get
            {
                return maxAddsToShowInOneScreen;
            }
            set
            {
                maxAddsToShowInOneScreen = value;
            }
        }
        

        public bool HasOnlineAds
        {
            get
            {
                return hasOnlineAds;
            }
            set
            {
                hasOnlineAds = value;
            }
        }
        
        public void setRequestCoordinate(Coord coord)
        {
            lastRequestCoordinate = coord;
        }
        public Coord getRequestCoordinate()
        {
            return lastRequestCoordinate;
        }

        /// <summary>
        /// Returns -1 when no array exists, so callers can tell "no list" from "none exposed";
        /// otherwise counts the entries among the first advertisementsCount whose isExposed is
        /// true. Every counted slot must be filled.
        /// </summary>
        public int getExposedAdvertisementsCounter()
        {
            int res = 0;
            if (advertisements == null)
            {
                return (-1);
            }
            for (int i = 0; i < advertisementsCount; i++)
            {
                if (advertisements[i].isExposed())
                {
                    res++;
                }
            }
            return res;
        }
        /// <summary>
        /// Linear search that matches on field 24 with Equals, so two distinct objects with the
        /// same key count as the same ad.
        /// </summary>
        private bool isAdvExistsInList(ArrayList advertisementAList, Advertisement advertisement)
        {
            bool result = false;
            for (int i = 0; i < advertisementAList.Count; i++)
            {
                if (((Advertisement)advertisementAList[i]).getField(Response.OBJECT_FIELDS.OBJECT_FIELD_24).Equals(advertisement.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_24)))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Fills the free places on screen up to the per-screen limit. The number of ads already
        /// exposed is subtracted from the cap, and a pick that repeats an ad already chosen in this
        /// call is dropped and not retried, so the batch can be smaller than the free count. Each
        /// ad taken is reported as exposed before the whole batch goes to the current screen.
        /// </summary>
        public void showAdvertiseMessage(Consts.MESSAGE_VERTICAL_ALIGN align, bool isToCheckAdvertisementTimeOutConditionFromStart, MainFSM.SCREENS screenId)
        {
            if (!hasAdvertisements())
            {
                // no messages from server. do nothing.
                return;
            }
            int numOfAddsAlreadyOnScreen = getExposedAdvertisementsCounter();
            if (numOfAddsAlreadyOnScreen == (-1))
            {
                return;
            }

            int totalNumOfAdvertisementsToShow = Math.Min(maxAddsToShowInOneScreen, advertisements.Length);
            // For example, with a limit of 3, 5 ads and 1 already exposed, 2 picks are made; when
            // the ads on screen already reach the limit the result is zero or less and the loop
            // does not run.
            int numOfAddsToShow = totalNumOfAdvertisementsToShow - numOfAddsAlreadyOnScreen;
            ArrayList currentAdvertisementsList = new ArrayList();
            for (int i = 0; i < numOfAddsToShow; i++)// show adds as maxAddsToShowInOneScreen
            {
                Advertisement advItem = chooseAdvertisementToExpose();
                // A null pick means no ad is eligible now; it uses up one pass of the loop like a
                // duplicate does.
                if (advItem != null && !isAdvExistsInList(currentAdvertisementsList, advItem))
                {
                    currentAdvertisementsList.Add(advItem);
                    updateAdReportItemAndExposureCount(Response.REPORT_ITEM_ACTION_EXPOSED, advItem);
                }
            }
            setIsNotifyToCheckAdvertisementHideCondition(false);

            if (currentAdvertisementsList.Count > 0)
            {
                MainFSM.getInstance().getCurrentScreenManager().screen.setExposedMessage(
                    currentAdvertisementsList,
                    3, 
                    screenId, 
                    true, 
                    true); 
            }
        }
        /// <summary>
        /// Returns the ad at the field currentAdvIndex, which getAdvertisementIndexToExpose has
        /// just set to the same index it returns whenever that index is not -1.
        /// </summary>
        private Advertisement chooseAdvertisementToExpose()
        {
            int currentAdvIndex = getAdvertisementIndexToExpose();
            
            if (currentAdvIndex != (-1))
            {
                Advertisement advItem = (Advertisement)advertisements[this.currentAdvIndex];
                return advItem;
            }
            return null;
        }

        /// <summary>
        /// Moves one step past currentAdvIndex, wrapping with modulo, and checks at most
        /// advertisementsCount entries. Any entry is accepted when IsShowTips is 1; otherwise the
        /// first whose type is not "Tip" is taken. For example, with 4 ads, current index 3, entry
        /// 0 a tip and tips hidden, it checks 0 and then returns 1. It returns -1 only when tips
        /// are hidden and every ad is a tip. advertisementsCount must be above zero for the modulo.
        /// </summary>
        private int getNextAdvertiseIndex()
        {
            int i = (currentAdvIndex + 1) % advertisementsCount;
            bool found = false;
            int counter = 0;
            while (!found && counter < advertisementsCount)
            {
                counter++;
                if (((MainFSM.getInstance().m_dataManager.userSettings.IsShowTips == 1) ||
                    (!advertisements[i].getAdvType().Equals("Tip"))))
                {
                    found = true;
                }
                else
                {
                    i = (i + 1) % advertisementsCount;
                }
            }
            if (found)
            {
                return i;
            }
            return (-1);
        }

        /// <summary>
        /// Must follow updateTotalExposureCounters, or the counters copied here are zero and
        /// nothing is ever picked. Restarting the tick starts every live time over. The parsed flag
        /// is set last, so hasAdvertisements turns true only after the map pins are redrawn.
        /// </summary>
        public void setAdvertisementResponseParsed()
        {
            nonExposedAdvertiseCounter = advTotalAvailableExposures;
            nonExposedCouponCounter = couponTotalAvailableExposures;
            nonExposedTipCounter = tipTotalAvailableExposures;

            responseArrivedTimeInMsecs = Environment.TickCount;
            addAddsToMap();
            isAdvertisementResponseParsed = true;
            isAdsRequestedOnLoadFromServer = true;
        }

        public bool wasAdsRequestedOnLoadFromServer() 
        {
            return isAdsRequestedOnLoadFromServer;
        }

        /// <summary>
        /// Erases all ad pins and re-adds icons only for ads that have both a coordinate and an
        /// image. isAdsOnMapPinsOnChange is set to true for the whole rebuild. With no array the
        /// map is simply cleared, and the pins-updated notice is sent in either case.
        /// </summary>
        public void addAddsToMap()
        {
            MainFSM.getInstance().m_dataManager.isAdsOnMapPinsOnChange = true;

            MainFSM.getInstance().m_dataManager.eraseAllAdsOnMapPins();

            if (advertisements != null)
            {
                for (int i = 0; i < advertisements.Length; i++)
                {
                    if (advertisements[i].getCoordinate() != null && advertisements[i].getImage(true, false) != null) 
                    {
                        advertisements[i].addIconsToMap();
                    }
                }
            }
            MainFSM.getInstance().m_dataManager.isAdsOnMapPinsOnChange = false;
            MainFSM.getInstance().CommNotify(new ParsedResponse(LLPManager.Response.NOTIFY_MAP_PINS_UPDATED));
        }

        /// <summary>
        /// True only after a response was parsed and it held at least one ad.
        /// </summary>
        public bool hasAdvertisements()
        {
            return isAdvertisementResponseParsed && advertisementsCount > 0;
        }

        /// <summary>
        /// return file name (with file type extension) for specified url, from advertisements list
        /// or return null if there is no such url in the list
        /// </summary>
        /// <param name="url"></param>
        /// <param name="isAudio"></param>
        /// <returns></returns>
        public string getVideoAudioFileNameByURL(string url, bool isAudio)
        {
            if(url == null)
            {
                return null;
            }
            string audioUr;
            for(int i = 0; i < advertisementsCount; i++)
            {
                if(advertisements[i] != null)
                {
                    // isAudio is true if we check for audio url, false for video url
                    audioUr = (isAudio ? 
                        advertisements[i].getField(Response.OBJECT_FIELDS.OBJECT_FIELD_8)
                        : advertisements[i].getField(Response.OBJECT_FIELDS.OBJECT_FIELD_10));
 
                    if(!StringUtils.isEmpty(audioUr))
                    {
                        if(url.Equals(audioUr, StringComparison.OrdinalIgnoreCase))
                        {
                            // optimization - return the fileName key, sent from server and used as file name on phone
                            if(isAudio)
                            {
                                // Audio files are named by field 24 plus ".amr" and video files by
                                // field 24 plus ".3gp", the same names menuItemAudio_Click and
                                // menuItemVideo_Click look up in storage. The first ad whose URL
                                // matches, ignoring case, wins.
                                return advertisements[i].getField(Response.OBJECT_FIELDS.OBJECT_FIELD_24) + ".amr";
                            }
                            return advertisements[i].getField(Response.OBJECT_FIELDS.OBJECT_FIELD_24) + ".3gp";
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the first ad whose image URL equals the given one, ignoring case, and clears its
        /// pending-image flag so the ad no longer counts as waiting for that download. An unknown
        /// URL changes nothing.
        /// </summary>
        public void notifyAddOnlineRequestFailed(string url)
        {
            if(url == null)
            {
                return;
            }
            string imageUrl;
            for(int i = 0; i < advertisementsCount; i++)
            {
                if(advertisements[i] != null)
                {
                    // get imageUrl
                    imageUrl = advertisements[i].getImageUrl();
 
                    if(imageUrl != null)
                    {
                        if(url.Equals(imageUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            advertisements[i].IsOnTheWayRequestForOnlineImage = false;
                            return;
                        }
                    }
                }
            }
        }

        public bool wasAdvertisementsResponseParsed()
        {
            return isAdvertisementResponseParsed;
        }
        /// <summary>
        /// Replaces the list with size empty slots and sets the count at once. Loops that skip null
        /// entries tolerate unfilled slots, but getExposedAdvertisementsCounter,
        /// resetIsExposureCounted and updateTotalExposureCounters expect every slot filled.
        /// </summary>
        public Advertisement [] createAdvertisements(int size)
        {
            advertisementsCount = size;
            advertisements = new Advertisement[size];
            return advertisements;
        }

        public Advertisement [] getAdvertisements()
        {
            return advertisements;
        }

        /// <summary>
        /// Linear search with Equals that returns the first matching position or -1; for example
        /// "b" in ["a","b","b"] gives 1.
        /// </summary>
        public int getIndexsInListOfRegularExtensions(string extensionKey, string[] extensionsKeys)
        {

            int len = extensionsKeys.Length;
            bool extensionsFound = false;
            int index = 0;
            while (!extensionsFound && (index < len))
            {

                if (extensionKey.Equals(extensionsKeys[index]))
                {
                    extensionsFound = true;
                }
                else
                {
                    index++;
                }
            }
            if (extensionsFound)
            {
                return index;
            }
            else
            {
                return (-1);
            }
        }

        /// <summary>
        /// Adds remaining ad and coupon exposures, plus tip exposures only when IsShowTips is 1.
        /// For example, 3 ads, 2 coupons and 4 tips give 5 with tips hidden and 9 with tips shown.
        /// </summary>
        public int getNonExposedCounter()
        {
            int counter = nonExposedAdvertiseCounter + nonExposedCouponCounter;
            if (MainFSM.getInstance().m_dataManager.userSettings.IsShowTips == 1)
            {
                counter += nonExposedTipCounter;
            }
            return counter;
        }
        /// <summary>
        /// Returns the next ad that may still be shown, or -1. With nothing left to expose it
        /// returns at once; otherwise it advances round-robin and tests up to advertisementsCount
        /// candidates. A candidate below its field-4 maximum whose live time (field 6, in seconds)
        /// has passed since the response arrived is marked fully exposed first. A maximum of 0
        /// means no limit.
        /// </summary>
        private int getAdvertisementIndexToExpose()
        {
            if (getNonExposedCounter() == 0)
            {
                return (-1);
            }

            currentAdvIndex = getNextAdvertiseIndex();
            if (currentAdvIndex == (-1))
            {
                return (-1);
            }

            bool toDisplay = false; //whether to display the advItem we have now
            if ((advertisements != null) && (advertisementsCount > 0))
            {
                int minExposures;
                int index = 0;
                long diff, currTick = Environment.TickCount;
                while (!toDisplay && index < advertisementsCount)
                {
                    // int.Parse sits outside the try, so a non-numeric field 4 throws out of this
                    // method, while updateTotalExposureCounters treats the same value as 0.
                    minExposures = int.Parse(advertisements[currentAdvIndex].getField(Response.OBJECT_FIELDS.OBJECT_FIELD_4));
                    if(advertisements[currentAdvIndex].getExposuresCount() < minExposures) 
                    {
                        string sSecondsToLive = advertisements[currentAdvIndex].getField(Response.OBJECT_FIELDS.OBJECT_FIELD_6);
                        if(!StringUtils.isEmpty(sSecondsToLive))
                        {
                            try
                            {
                                // Seconds become milliseconds: a live time of 60 gives 60000, so
                                // once more than 60000 ms have passed since the response, the ad
                                // is marked as exposed to its maximum. A field that does not parse
                                // leaves the live time unchecked.
                                diff = (long.Parse(sSecondsToLive)) * 1000;//calc time in milisec
                                if ((currTick - responseArrivedTimeInMsecs) > diff)//time to live passed- expose no more
                                {
                                    advertisements[currentAdvIndex].setExposedCounterToMaximum();
                                }
                            }
                            catch (Exception)
                            {}
                            
                        }
                    }
                    if (minExposures != 0 && 
                        advertisements[currentAdvIndex].getExposuresCount() >= minExposures)// we have exposed this one enough times
                    {
                        // Cannot return -1 here: the current candidate already passed the tip
                        // filter, and the wrapping search reaches it again at the latest.
                        currentAdvIndex = getNextAdvertiseIndex();
                        index++;
                    }
                    else
                    {
                        toDisplay = true;//we want to display this one
                    }
                } 
            }
            if (toDisplay)
            {
                return currentAdvIndex;
            }
            return (-1);
        }

        /// <summary>
        /// "Tip" and "Coupon" lower their own counters; every other type, including unknown ones,
        /// lowers the ad counter. No floor at zero is applied.
        /// </summary>
        public void decrementNonExposedAdvertiseCounter(int decrement, string type)
        {
            if (type.Equals("Tip"))
            {
                nonExposedTipCounter -= decrement;
            }
            else if (type.Equals("Coupon"))
            {
                nonExposedCouponCounter -= decrement;
            }
            else
            {
                nonExposedAdvertiseCounter -= decrement;
            }
        }

        //user wants to exit application but there is no place to hide the ad.
        //Results in OnLineSponsorAds request.
        public void checkToRenewAdvertisements()
        {
            try
            {
                MainFSM.SCREENS id = MainFSM.getInstance().getCurrentScreenManager().getScreenManagerId();
                // Returns when the current screen is the sales-and-benefits screen or when any ad
                // is exposed.
                if (id == MainFSM.SCREENS.SCREEN_SALES_AND_BENEFITS || getExposedAdvertisementsCounter() > 0)
                {
                    //user exited from advertise target screen or there are Ads on screen. user has place to hide the ad.
                    return;
                }

                //request new ads if the coord is far from last coord we asked ads for.
                double dist = getRequestCoordinate().distance(MainFSM.getInstance().m_dataManager.getLastCoordForCalc());

                // The distance is compared in whatever unit Coord.distance returns. Any exception,
                // including the one raised when no request coordinate was set, ends the check
                // silently.
                if (dist > 50000d)
                {
                    // The flag is set before the request is queued and is cleared only by
                    // construction, so wasRenewAdsRequestSent stays true afterwards.
                    isRenewAdsRequestSent = true;

                    MainFSM.getInstance().m_dataManager.addNewSponsorshipAdvertisementRequest(";Mode=Ads", 9, 34);
                }
            }
            catch (Exception)
            {}
        }

        public bool wasRenewAdsRequestSent()
        {
            return isRenewAdsRequestSent;
        }

        public bool getIsNotifyToCheckAdvertisementHideCondition()
        {
            return isNotifyToCheckAdvertisementHideCondition;
        }

        public void setIsNotifyToCheckAdvertisementHideCondition(bool check)
        {
            isNotifyToCheckAdvertisementHideCondition = check;
        }
        
        /// <summary>
        /// Calls finishExposing on every ad without stopping at the first true result, so all of
        /// them finish. The screen message is removed once if any returned true and a screen
        /// manager exists.
        /// </summary>
        public void hideAdvertisementWithoutCondition()
        {
            if (advertisements == null)
            {
                return;
            }
            bool needToRemoveScreenMessage = false;
            bool curRes = false;
            for (int i = 0; i < advertisementsCount; i++)
            {
                curRes = (advertisements[i] != null) ? 
                                advertisements[i].finishExposing() : false;
                needToRemoveScreenMessage = needToRemoveScreenMessage ? true : curRes;
                
            }
            if (needToRemoveScreenMessage && (MainFSM.getInstance().getCurrentScreenManager() != null))
            {
                MainFSM.getInstance().getCurrentScreenManager().screen.removeAdvertisementMessage();
            }
        }

        /// <summary>
        /// Stores the downloaded bytes on the first ad whose image URL matches, ignoring case,
        /// clears its pending flag and returns that ad; returns null when the URL is null or
        /// matches none.
        /// </summary>
        public Advertisement setImage(string url, byte[] byteArray)
        {
            if (url == null)
            {
                return null;
            }
            string imageUrl;
            for (int i = 0; i < advertisementsCount; i++)
            {
                if (advertisements[i] != null)
                {
                    imageUrl = advertisements[i].getImageUrl();
                    if (imageUrl != null)
                    {
                        if (url.Equals(imageUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            advertisements[i].setImage(false, byteArray);
                            advertisements[i].IsOnTheWayRequestForOnlineImage = false;
                            return advertisements[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Requires every slot up to advertisementsCount to be filled.
        /// </summary>
        public void resetIsExposureCounted()
        {
            for (int i = 0; i < advertisementsCount; i++)
            {
                advertisements[i].resetIsExposureCountedStatus();
            }
        }

        /// <summary>
        /// Adds each ad's field-4 maximum to the total for its type, using 0 when the field does
        /// not parse. Types other than "Coupon", "Tip" and "Ad" are ignored. For example, two "Ad"
        /// items with 3 and 2 plus one "Coupon" with 5 add 5 to each of those two totals. Totals
        /// are not zeroed first, so a second run over the same list doubles them until reset.
        /// </summary>
        public void updateTotalExposureCounters()
        {
            string strCounter;
            int exposureCounter;
            string adType;

            for (int i = 0; i < advertisementsCount; i++)
            {
                strCounter = advertisements[i].getField(Response.OBJECT_FIELDS.OBJECT_FIELD_4);
                try
                {
                    exposureCounter = int.Parse(strCounter);
                }
                catch(Exception)
                {
                    exposureCounter = 0;
                }
                
                adType = advertisements[i].getAdvType();
                
                switch(adType)
                {
                    case "Coupon":
                        {
                            couponTotalAvailableExposures += exposureCounter;
                            break;
                        }
                    case "Tip":
                        {
                            tipTotalAvailableExposures += exposureCounter;
                            break;
                        }
                    case "Ad":
                        {
                            advTotalAvailableExposures += exposureCounter;
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Sends one report for the action under the advertise provider id, keyed by field 24. Only
        /// the exposure action also increments the ad's exposure count, so clicks and map actions
        /// never use up exposures. Returns the key.
        /// </summary>
        public static string updateAdReportItemAndExposureCount(int action, Advertisement advertisement)
        {
            string itemId = advertisement.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_24);
            DataManager dm = MainFSM.getInstance().m_dataManager;
            dm.reportManager.addUpdateReportItem(dm.userSettings.AdvertiseProviderId, itemId, action, 1, 0);
            if (action == Response.REPORT_ITEM_ACTION_EXPOSED)
            {
                advertisement.incrementExposuresCount(1);
            }
            return itemId;
        }

        /// <summary>
        /// function to show the ad video menu from the advertise message
        /// </summary>
        /// <param name="advItem"></param>
        public static void menuItemVideo_Click(Advertisement advItem)
        {
            if (advItem == null)
            {
                return;
            }
            string itemId = advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_24);
            string fileName = (itemId + ".3gp");

            advItem.onFocused();

            MainFSM fsm = MainFSM.getInstance();
            DataManager dataManager = fsm.m_dataManager;

            fileName = StorageManager.getInstance().getFullAdFileName(fileName);
            if(fileName != null)
            {
                AdvertisementManager.updateAdReportItemAndExposureCount(Response.REPORT_ITEM_ACTION_WEB, advItem);
                AudioManager.getInstance(dataManager).add(fileName);
                return;
            }

            string adUrl = advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_10);
            dataManager.msgIdLoadingMedia = fsm.CurrentScreenManager.screen.
                setMessage(AmazeDictionary.get("PlsWait"), 1, 
                600, fsm.CurrentScreenManager.getScreenManagerId(), false);
            AudioManager.getInstance(dataManager).loadFileFromServer(adUrl, 5);
        }
        /// <summary>
        /// function to show the ad audio menu from the advertise message
        /// </summary>
        /// <param name="advItem"></param>
        public static void menuItemAudio_Click(Advertisement advItem)
        {
            if (advItem == null)
            {
                return;
            }
            string itemId = advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_24);
            string fileName = (itemId + ".amr");

            advItem.onFocused();

            MainFSM fsm = MainFSM.getInstance();
            DataManager dataManager = fsm.m_dataManager;

            

            fileName = StorageManager.getInstance().getFullAdFileName(fileName);
            if (fileName != null)
            {
                AdvertisementManager.updateAdReportItemAndExposureCount(Response.REPORT_ITEM_ACTION_WEB, advItem);
                AudioManager.getInstance(dataManager).add(fileName);
                return;
            }

            string adUrl = advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_8);
            dataManager.msgIdLoadingMedia = fsm.CurrentScreenManager.screen.
                setMessage(AmazeDictionary.get("PlsWait"), 1, 
                600, fsm.CurrentScreenManager.getScreenManagerId(), false);
            AudioManager.getInstance(dataManager).loadFileFromServer(adUrl, 4);
        }
        /// <summary>
        /// function to show the ad url menu from the advertise message
        /// </summary>
        /// <param name="advItem"></param>
        public static void menuItemBrowseUrl_Click(Advertisement advItem)
        {
            advItem.onFocused();
            AdvertisementManager.updateAdReportItemAndExposureCount(Response.REPORT_ITEM_ACTION_WEB, advItem);
            string url = advItem.getField((Response.OBJECT_FIELDS.OBJECT_FIELD_12));
            PlatformRequest.browseToURL(url);
        }
        /// <summary>
        /// function to show the ad description menu from the advertise message
        /// </summary>
        /// <param name="advItem"></param>
        public static void menuItemDescription_Click(Advertisement advItem)
        {
            advItem.onFocused();
            AdvertisementManager.updateAdReportItemAndExposureCount(Response.REPORT_ITEM_ACTION_WEB, advItem);
            
            MainFSM fsm = MainFSM.getInstance();
            DataManager dataManager = fsm.m_dataManager;
            // set description full message (not concat)
            fsm.CurrentScreenManager.screen.setMessage(advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_2), 1,
                null, new AmazeDataObject(AmazeDictionary.get("BOk"), 0), 
                fsm.CurrentScreenManager.getScreenManagerId());


            ArrayList out2Advs = new ArrayList();
            Advertisement advE = new Advertisement(advItem);
            advE.setMinDuration(3);
            out2Advs.Add(advE);

            fsm.CurrentScreenManager.screen.setExposedMessage(out2Advs,
                3, fsm.CurrentScreenManager.getScreenManagerId(), true, false);
        }
        
        /// <summary>
        /// Sends two reports, a click-through and an on-map action; neither raises the exposure
        /// count.
        /// </summary>
        public static void mapReportAction(Advertisement advItem)
        {
            AdvertisementManager.updateAdReportItemAndExposureCount(Response.REPORT_ITEM_ACTION_WEB, advItem);
            AdvertisementManager.updateAdReportItemAndExposureCount(Response.REPORT_ITEM_ACTION_MAP, advItem);
        }

        /// <summary>
        /// Each menu slot is enabled when its backing field is not empty as judged by
        /// StringUtils.isEmpty with its second argument true; the map slot depends on a coordinate
        /// being present instead. advItem must not be null.
        /// </summary>
        public static bool[] getEnabled(Advertisement advItem)
        {
            bool[] enabled = new bool[Response.OBJECT_FIELDS.ADV_MENU_LENGTH] {
                false,//call
                false,//map
                false,//video
                false,//sound
                false,//browser
                false //description
            };
            enabled[Response.OBJECT_FIELDS.ADV_MENU_CALL] = !StringUtils.isEmpty(advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_7), true);
            enabled[Response.OBJECT_FIELDS.ADV_MENU_MAP] = advItem.getCoordinate() != null;
            enabled[Response.OBJECT_FIELDS.ADV_MENU_VIDEO] = !StringUtils.isEmpty(advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_10), true);
            enabled[Response.OBJECT_FIELDS.ADV_MENU_SOUND] = !StringUtils.isEmpty(advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_8), true);
            enabled[Response.OBJECT_FIELDS.ADV_MENU_BROWSER] = !StringUtils.isEmpty(advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_12), true);
            enabled[Response.OBJECT_FIELDS.ADV_MENU_DESCRIPTION] = !StringUtils.isEmpty(advItem.getField(Response.OBJECT_FIELDS.OBJECT_FIELD_2), true); 
            
            return enabled;
        }
    }
}
