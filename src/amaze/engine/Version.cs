/*
 * Gathers the build's fixed settings in one static class. Its constants take their values from
 * LLPManager.Response, CommRequest, Consts and LLPConstants, so code can switch on these names.
 * Its getters do one of three things: return a literal compiled in, read a JadRepository property
 * with a fallback value, or choose between two values by whether MainFSM's ScreenDimension equals
 * 3. Nothing is cached, so each getter that reads JadRepository or MainFSM queries that singleton
 * again on every call.
 */
using System;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
    public class Version
    {
        /// <summary>
        /// Reply types as DataManager.commNotify switches on them. Each equals the
        /// LLPManager.Response value the parser gives that reply; a failed RSMR is type 1.
        /// </summary>
        public const int LLP_RESPONSE_ERROR = (int)LLPManager.Response.RESPONSE_SET_MAIN_RESPONSE;
        public const int LLP_RESPONSE_MAP = (int)LLPManager.Response.RESPONSE_SET_MAP;
        public const int LLP_RESPONSE_GET_FORMATED_ROUTE = (int)LLPManager.Response.RESPONSE_SET_FORMATTED_ROUTE;
        public const int LLP_RESPONSE_AUTHENTICATION = (int)LLPManager.Response.RESPONSE_SET_AUTHENTICATION;
        public const int LLP_RESPONSE_PROVISIONING = (int)LLPManager.Response.RESPONSE_SET_PROVISION;
        public const int LLP_RESPONSE_POI = (int)LLPManager.Response.RESPONSE_SET_INFORMATION;
        public const int LLP_RESPONSE_ADDRESS = (int)LLPManager.Response.RESPONSE_SET_GEO_CODE;
        public const int LLP_RESPONSE_RESOURCE = (int)LLPManager.Response.RESPONSE_SET_RESOURCE;
        public const int LLP_RESPONSE_LOGIN = (int)LLPManager.Response.RESPONSE_SET_SESSION;
        public const int LLP_RESPONSE_ROUTE = (int)LLPManager.Response.RESPONSE_SET_UNFORMATTED_ROUTE;
        public const int LLP_RESPONSE_SYNOP_INFORMATION_UNIT = (int)LLPManager.Response.RESPONSE_SET_WEATHER_SYNOP;
        public const int LLP_RESPONSE_SYNOP_INFORMATION = (int)LLPManager.Response.RESPONSE_SET_MORE_INFORMATION;
        public const int LLP_RESPONSE_SPONSORSHIP = (int)LLPManager.Response.RESPONSE_SET_SPONSORSHIP;
        public const int LLP_RESPONSE_ADVERTISEMENT_POI = (int)LLPManager.Response.RESPONSE_SET_ADVERTISEMENT;
        public const int LLP_RESPONSE_REPORT = (int)LLPManager.Response.RESPONSE_SET_REPORT;
        public const int LLP_RESPONSE_SPEED_TRAP_READ = (int)LLPManager.Response.RESPONSE_SET_SPEED_TRAPS;
        public const int LLP_RESPONSE_SPEED_TRAP_READ_ON_MAP_RENEW = (int)LLPManager.Response.RESPONSE_SET_SPEED_TRAPS_FOR_MAP;

        /// <summary>
        /// Request kinds (CommRequest.getType) as DataManager.handleResponse tells them apart:
        /// 0 is an LLP command; the stream path takes the sounds tar and the ad clips, the byte
        /// path the sponsor clips, and the two image kinds are ad images and sponsor logos.
        /// </summary>
        public const byte MSG_CONTROL = CommRequest.COM_REQ_TYPE_LLP;
        /// <summary>
        /// The MSG_ names and the CommRequest kinds they hold do not match by name: MSG_WEATHER
        /// holds the sponsor-image kind and MSG_SOUND_WAV the video-ad kind. Go by the right-hand
        /// side when matching a request.
        /// </summary>
        public const byte MSG_MAP_JPG = CommRequest.COM_REQ_TYPE_IMAGE;
        public const byte MSG_WEATHER = CommRequest.COM_REQ_TYPE_SPONSOR_IMAGE;
        public const byte MSG_SOUND_TAR = CommRequest.COM_REQ_TYPE_AUDIO_TAR;
        public const byte MSG_SOUND_MID = CommRequest.COM_REQ_TYPE_AUDIO_AD;
        public const byte MSG_SOUND_WAV = CommRequest.COM_REQ_TYPE_VIDEO_AD;
        public const byte MSG_VIDEO_3GP = CommRequest.COM_REQ_TYPE_AUDIO_SPONSORSHIP;
        public const byte MSG_VIDEO_MP4 = CommRequest.COM_REQ_TYPE_VIDEO_SPONSORSHIP;

        /// <summary>
        /// Services asked about through DataManager.isFunctionalitySupported; the same numbers
        /// as the Consts.CHECK_ values.
        /// </summary>
        public const int PROVIDER_TYPE_TBT = Consts.CHECK_TBT;
        public const int PROVIDER_TYPE_WEATHER = Consts.CHECK_WEATHER;
        public const int PROVIDER_TYPE_RTTI = Consts.CHECK_RTTI;
        public const int PROVIDER_TYPE_SPEED_TRAPS = Consts.CHECK_SPEED_TRAPS;
        public const int PROVIDER_TYPE_ADVERTISE = Consts.CHECK_ADS;
        public const int PROVIDER_TYPE_SMS = Consts.CHECK_SMS;

        /// <summary>
        /// The request kind DataManager.logic acts on.
        /// </summary>
        public const int REQUEST_PARSE = 1;

        /// <summary>
        /// Functionality of a user whose brand has no services in the chosen area. It lies
        /// outside what LoginItem can give (below -1, or flags % 100), so it matches no server
        /// value.
        /// </summary>
        public const int NOT_SUPPORTED_AREA = 100;

        /// <summary>
        /// Search mode of a weather request made around one point of interest (SYNOP).
        /// </summary>
        public const int POI_BY_POIITEM = LLPConstants.TYPE_WEATHER_SYNOP_AROUND;

        /// <summary>
        /// Longest provider name, in characters, that a message shows.
        /// </summary>
        public const int LONGEST_YP_PROVIDER_NAME_NUM_OF_CHAR_FOR_MESSAGE = 20;

        /// <summary>
        /// getDefaultIsLTR compares against this name, so changing it can change the default text
        /// direction.
        /// </summary>
        public static String getProjectName()
        {
            return "amAzeGPS";
        }

        public static int getGpsType()
        {
            return 2; 
        }

        public static String getUrl()
        {
            // Reads the LN-URL property and passes the built-in service address as the fallback
            // value.
            return JadRepository.getInstance().getProperty("LN-URL", "http://service50.example/sm_5");
        }
        
        public static int getNumberOfMaxCoordinates()
        {
            // Uses the integer form of getProperty, with 5000 passed as the fallback.
            return JadRepository.getInstance().getProperty("number-of-max-coordinate", 5000);
        }

        public static String getProvidersLogoSize()
        {
            // ScreenDimension 3 selects the larger set here, in getDeviceId and in the width
            // getters below. Every other value, 0 included, gets the medium set.
            if (MainFSM.getInstance().ScreenDimension == 3)
            {
                //big logos.
                return "large";
            }
            else
            {
                return "medium";            
            }
        }

        public static int getRasterSupport()
        {
            // An integer property with fallback 0, unlike getIsBigScaleSupport, whose fallback is
            // 1.
            return JadRepository.getInstance().getProperty("raster-support", 0);
        }
        
        public static String getCompatibleVersion()
        {
            return "5.0"; 
        }

        public static int getIsBigScaleSupport()
        {
            return JadRepository.getInstance().getProperty("is-big-scale", 1);
        }


        public static String getDeviceId()
        {
            // Uses the same ScreenDimension test as getProvidersLogoSize, so the id and the logo
            // size always change together.
            if (MainFSM.getInstance().ScreenDimension == 3)
            {
                return "G1002";
            }
            return "G1000";
        }

        public static String getBuildDate()
        {
            // The build values and the download address are compiled in. Unlike the JadRepository
            // getters, a property cannot override them.
            return "25/03/2010 10:43";
        }

        public static String getBuildVersion()
        {
            return "246";
        }
        
        public static String getDefaultDownloadUrl()
        {
            return "http://demo.example/download";
        }

        public static String getApplicationId()
        {
            return "611";
        }

        public static string getMsisdn()
        {
            // Returned as a string, with "-1" as the fallback text rather than a number.
            return JadRepository.getInstance().getProperty("msisdn", "-1");
        }

        public static Boolean isSupportSponsorship()
        {
            // True only when the property equals exactly 1. A value of 2 gives false, just like 0.
            return JadRepository.getInstance().getProperty("is-support-sponsorship",1)==1;
        }

        public static Boolean isSupportAdvertisement()
        {
            // Same rule as isSupportSponsorship: the fallback of 1 turns the feature on, and any
            // other number turns it off.
            return JadRepository.getInstance().getProperty("is-support-advertisement", 1)==1;
        }

        public static int getReportActionsCountToSaveToRMS()
        {
            return JadRepository.getInstance().getProperty("actions-count-to-report-rms", 3);
        }

        public static int getAdvertisementsCountToRequest()
        {
            // Each count here comes from its own property, with the literal as the fallback (5
            // advertisements, 3 report actions).
            return JadRepository.getInstance().getProperty("advertisements-count-to-request", 5);
        }

        public static int getCountNonDefaultCountrySelections()
        {
            return JadRepository.getInstance().getProperty("count-non-default-country-selections", 6);
        }

        public static int getMaxNumberOfFavorites()
        {
            return JadRepository.getInstance().getProperty("number-of-max-favorite", 30);
        }
        
        public static String getApplicationVersion()
        {
            return "5.0";
        }

        //get instance should be called on every version
        public static Boolean getDefaultIsLTR()
        {
            // getProjectName always returns amAzeGPS, so as the code stands this comparison is
            // false and the method returns true.
            if (Version.getProjectName().Equals("orangeGPS"))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        //get instance should be called on every version
        public static String getDefaultResourcesEncoding()
        {
            // The key comes from a JadRepository constant rather than a literal, with "ascii" as
            // the fallback.
            return JadRepository.getInstance().getProperty(JadRepository.DEFAULT_RESOURCES_ENCODING, "ascii");
        }

        //get instance should be called on every version
        public static String getDefaultCountry()
        {
            return JadRepository.getInstance().getProperty(JadRepository.DEFAULT_COUNTRY, "Germany");
        }
        //get instance should be called on every version
        public static int getDefaultBrandID()
        {
            return JadRepository.getInstance().getProperty("brand-id", 0);
        }

        //every version must call this
        public static Boolean isRTTISupport()
        {
            // Uses the boolean form of getProperty with fallback false. Unlike sponsorship and
            // advertisement, RTTI is off unless the property turns it on.
            return JadRepository.getInstance().getProperty("is-rtti", false);
        }

        //every version must call this
        public static Boolean isFerrySupport()
        {
            // Fixed at true, with no property lookup, as is isZipSupport.
            return true;
        }
        //every version must call this
        public static Boolean isZipSupport()
        {
            return true;
        }

        public static Boolean isAdvertismentRenewSupported()
        {
            return false;
        }

        public static int getNumberOfAddsToShowOnScreen()
        {
            // A fixed count that no property can change, unlike getAdvertisementsCountToRequest.
            return 2;
        }

        public static Boolean getIsNickNameSupported()
        {
            return true;
        }

        //amaze!Dev
        public static int getComThreadsNumber()
        {
            // Fixed at 4 and not read from JadRepository.
            return 4;
        }

        public static String getLLPVersion()
        {
            return "3.35";
        }

        public static Int32 getWeatherArrowsWindWidth()
        {
            if (MainFSM.getInstance().ScreenDimension == 3)
            {
                // 33 on ScreenDimension 3, and 25 for every other value.
                return 33;
            }
            else
            {
                return 25;
            }
        }

        public static Int32[] getWeatherFontWidth()
        {
            if (MainFSM.getInstance().ScreenDimension == 3)
            {
                // Builds a new array on every call, so a caller may change the one it gets without
                // affecting later calls. Both tables hold 16 ascending values from 0, ending at
                // 235 for ScreenDimension 3 and at 181 otherwise.
                return new int[] { 0, 15, 27, 43, 59, 76, 92, 110, 126, 143, 160, 181, 199, 211, 227, 235 };
            }
            else
            {
                return new int[] { 0, 13, 22, 35, 46, 60, 73, 86, 99, 112, 125, 141, 154, 163, 175, 181 };
            }
        }

        public static Int32[] getPinsWidth()
        {
            if (MainFSM.getInstance().ScreenDimension == 3)
            {
                // Entry i equals i times 26 here and i times 19 below, across 11 entries, indices
                // 0 to 10. For example, entry 4 is 104 on ScreenDimension 3 and 76 otherwise.
                return new int[] { 0, 26, 52, 78, 104, 130, 156, 182, 208, 234, 260 };
            }
            return new int[] { 0, 19, 38, 57, 76, 95, 114, 133, 152, 171, 190 };
        }

        public static Int32[] getONE_DIGIT_ON_PIN_OFFSET()
        {
            if (MainFSM.getInstance().ScreenDimension == 3)
            {
                // A fresh two-element array on each call, with the larger pair for ScreenDimension
                // 3.
                return new int[] { 5, 4 };
            }
            else
            {
                return new int[] { 4, 3 };
            }
        }

        
        public static Int32[] getSECOND_DIGIT_ON_PIN_OFFSET()
        {
            if (MainFSM.getInstance().ScreenDimension == 3)
            {
                // Same shape as getONE_DIGIT_ON_PIN_OFFSET: a new two-element array per call, with
                // the larger pair for ScreenDimension 3.
                return new int[] { 11, 7 };
            }
            else
            {
                return new int[] { 9, 5 };
            }
        }
    }
}
