/*
 * Gathers ad, sponsorship and yellow-pages usage counts in memory, grouped by provider id and then
 * by a key made of a type prefix plus the object id, each held in a ReportItem. Every
 * addUpdateReportItem call merges into that table and may persist a snapshot through
 * StorageManager once enough actions have built up. toLLP turns the advertising provider's entries
 * into one '#'-delimited line with header counts. Reports loaded by readReportsFromRms are
 * combined with the current one into the array that gets saved. A separate list memorizes browse
 * rows by action and drops a row when that action is reported.
 */
using System;
using System.Collections;
using System.Text;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.storage;
using com.renvavo.util;

namespace com.renvavo.amaze.engine
{
	public class ReportManager : Serializable
	{
		public const byte REPORT_NONE = 0;
		public const byte REPORT_WAIT = 1;
		public const byte REPORT_SUCCESS = 2;
		public const byte REPORT_FAIL = 3;

		// Memorized report elements
		public const int REPORT_OBJECT_ID = 0;
		/// <summary>
		/// Slots of a memorized browse row. Lookup, replacement and removal all match only the
		/// action slot, compared as a string.
		/// </summary>
		public const int REPORT_OBJECT_ACTION = 1;
		public const int REPORT_OBJECT_TYPE = 2;

		/// <summary>
		/// Rows are String[] values. memorizeBrowseReportItem replaces any row with the same
		/// action, so it keeps one row per action.
		/// </summary>
		private ArrayList memorizedObjects;
		/// <summary>
		/// Maps a provider id string to a Hashtable, which maps a key of prefix plus object id to a
		/// ReportItem.
		/// </summary>
		private Hashtable providersH;

		/// <summary>
		/// Counts added actions; reaching m_minActionsToReportRMS triggers a save.
		/// </summary>
		private int m_reportActionsToRMSCounter;
		private String m_reportLLP;
		private int m_minActionsToReportRMS;
		/// <summary>
		/// Indexed by the ReportItem type constants 0, 1 and 2. A sponsorship and an ad with the
		/// same id therefore get separate keys, such as "s42" and "a42".
		/// </summary>
		public static string[] REPORT_ITEM_PREFFIX = { "a", "s", "i" }; // advertisement/sponsorship/regular

		private Report[] oldReportThatFailedSend;
		private Report[] arrayOfAllReportsOldAndCurrentThatSentToRms;

		public ReportManager()
		{
			this.providersH = new Hashtable();
			this.m_reportActionsToRMSCounter = 0;
			this.memorizedObjects = new ArrayList();
            // Passing true replaces the list with an empty one, so nothing is left to search.
            this.resetMemorizedBrowseReportItem(-1, true);
			this.m_minActionsToReportRMS = Version.getReportActionsCountToSaveToRMS();
		}

		public void resetReportData()
		{
			this.providersH.Clear();
		}

		/// <summary>
		/// Gets the memorized report for a gaven id and action
		/// </summary>
		/// <param name="reportAction">the action name for report</param>
		/// <returns>the memorized DataItem or null if nothing were memorized </returns>
		public String[] getMemorizedReportItem(int reportAction)
		{
			// Returns the first row whose action slot equals the action's decimal text; for
			// example, action 5 matches "5".
			for (int index = 0; index < memorizedObjects.Count; index++)
			{
				String[] currObj = (String[])memorizedObjects[index];

				if (currObj[REPORT_OBJECT_ACTION].Equals(Convert.ToString(reportAction)))
				{
					return currObj;
				}
			}

			return null;
		}

		public void memorizeBrowseReportItem(String[] browseReportObjectData)
		{
			int removeIndex = -1;
			for (int i = 0; i < memorizedObjects.Count; i++)
			{
				String[] currObj = (String[])memorizedObjects[i];

				if (currObj[REPORT_OBJECT_ACTION].Equals(browseReportObjectData[REPORT_OBJECT_ACTION]))
				{
					removeIndex = i;
					break;
				}
			}

			// Removing the old row before appending keeps the newest row last and each action
			// present only once.
			if (removeIndex > -1)
			{
				memorizedObjects.RemoveAt(removeIndex);
			}

			memorizedObjects.Add(browseReportObjectData);
		}

		/// <summary>
		/// resets an object - it will no longer remember the created object.
		/// this function should be called right before a report was performed
		/// </summary>
		/// <param name="reportAction"> 		the action to reset, if -1 - all report memorized items will be removed </param>
		/// <param name="automaticReset"> 		describes if this reset operation is automatic or async
		/// 									(Async - memorized data stays as long the memory holds) </param>
		public void resetMemorizedBrowseReportItem(int reportAction, bool automaticReset)
		{
			// With true, every row is dropped, so the loop below finds nothing. With false, only
			// the first row whose action text equals reportAction is removed.
			if (automaticReset)
			{
				this.memorizedObjects = new ArrayList();
			}

			for (int i = 0; i < memorizedObjects.Count; i++)
			{
				String[] currObj;
				currObj = (String[])memorizedObjects[i];

				if (currObj[REPORT_OBJECT_ACTION].Equals(Convert.ToString(reportAction)))
				{
					memorizedObjects.RemoveAt(i);
					break;
				}
			}
		}


		/// <returns> The full LLP string for the Report </returns>
		public String toLLP()
		{
			// Counted before the loop because the header written after the items needs the
			// provider's sponsorship total.
			int sponsorEntitiesCount = getSponsorshipItemCount();

			// build the LLP request line for each provider
			StringBuilder globalSb = new StringBuilder();
			Hashtable perProviderObjects;
			String providerKey;
			int tmp, llpSum;
			StringBuilder tempSb = new StringBuilder(); // re-used StringBuilder
			int tempTotalEntities = 0;

			ReportItem currObj = null;
			bool extraLLPApended = false;

			int sponsorIndex = 0;
			int totalSponsorEntities = 0;	// for count of total sponsors that were part of the Ad/Sponsorship report

			// Only the provider whose id equals the user's advertising provider id is written.
			// Other providers' entries stay in providersH but add nothing to the line.
			String adProviderId = MainFSM.getInstance().m_dataManager.userSettings.AdvertiseProviderId;

			foreach (DictionaryEntry providerEntry in providersH)
			{
				providerKey = (String)providerEntry.Key;
				llpSum = 0;
				tempTotalEntities = 0;
				// The builder is reused, so it is emptied for each provider.
				tempSb.Length = 0;

				// the ad entities we want to report on....
				if (providerKey.Equals(adProviderId) && providerEntry.Value != null)
				{
					perProviderObjects = (Hashtable)providerEntry.Value;

					foreach (DictionaryEntry entityEntry in perProviderObjects)
					{
						if (entityEntry.Value != null)
						{
							currObj = (ReportItem)entityEntry.Value;
							// Sponsorships are numbered by their own counter: 0, 1, 2 and so on.
							// Other items get tempTotalEntities - sponsorIndex, so when every
							// earlier item wrote fields, ads are also numbered from 0.
							if (currObj.getType() == ReportItem.REPORT_SPONSORSHIP_TYPE)
							{
								tmp = currObj.toLLP(tempSb, sponsorIndex++);
								// Sums the LLP items that sponsorships wrote, not the number of
								// sponsorships; the sum is compared with llpSum below.
								totalSponsorEntities += tmp;
							}
							else
							{
								tmp = currObj.toLLP(tempSb, tempTotalEntities - sponsorIndex);
							}

							if (tmp > 0)
							{
								llpSum += tmp;
								tempTotalEntities++;
							}
						}
					}

					// A provider whose items all wrote nothing adds no text to the line.
					if (tempTotalEntities > 0)
					{
                        StringBuilder startSb = new StringBuilder();
                        startSb.Append(providerKey);
                        startSb.Append("#");

                        if (providerKey.Equals(adProviderId))
                        {
                            startSb.Append(MainFSM.getInstance().m_dataManager.getAdvertisementCriteriaName(true, ";Mode=Ads"));
							startSb.Append("#");
                            // just add the metadata fields if needed
                            if (sponsorEntitiesCount > 0)
							{
                                // The header count is llpSum plus one per metadata pair. Example:
                                // a single sponsorship writing 3 items makes llpSum equal
                                // totalSponsorEntities, so the count is 4 with only
                                // NumSponsorshipsReported. If ads also wrote items, the count is
                                // llpSum+2 and NumAdsReported follows. Without sponsorships the
                                // count is llpSum+1 with only NumAdsReported.
                                if (llpSum == totalSponsorEntities)
                                {
                                    startSb.Append((llpSum + 1));
                                    extraLLPApended = false;
                                }
                                else
                                {
                                    startSb.Append((llpSum + 2));
                                    extraLLPApended = true;
                                }
                            }
                            else
                            {
                                startSb.Append((llpSum + 1));
                                extraLLPApended = true;
                            }

                            startSb.Append("#");
                            //the amount of llp represnted objects in the report
                            if (sponsorEntitiesCount > 0)
							{
                                startSb.Append("NumSponsorshipsReported");
                                startSb.Append("#");
                                startSb.Append(sponsorEntitiesCount);
                                
                                // A '#' separates the two metadata pairs only when the ads pair
                                // follows.
                                if (extraLLPApended)
                                {
                                    startSb.Append("#");
                                }
                            }

                            if (extraLLPApended)
                            {
                                startSb.Append("NumAdsReported");
                                startSb.Append("#");
                                // Example: two ads and one sponsorship that all wrote fields give
                                // 3 - 1 = 2.
                                startSb.Append((tempTotalEntities - sponsorEntitiesCount));
                            }
						}
						else
						{
                            startSb.Append("#");
                            startSb.Append((llpSum + 1));
                            startSb.Append("#");
                            startSb.Append("NumYPsReported");
                            startSb.Append("#");
                            startSb.Append(tempTotalEntities);
						}

						// final
						tempSb.Insert(0, startSb.ToString());

						// Provider blocks are joined by '#'. The result is an empty string when
						// nothing was written.
						if (globalSb.Length > 0)
						{
							globalSb.Append("#");
						}
						globalSb.Append((Object)tempSb);
					}
				}
			}
			return globalSb.ToString();
		}

		/// <summary>
		/// Includes sponsorship items whose fields are all zero, so the count can differ from what
		/// toLLP writes.
		/// </summary>
		private int getSponsorshipItemCount()
		{
			Hashtable perEntityEntriesInProvider;
			String providerKey = null;
			ReportItem currObj = null;

			int count = 0;

			foreach (DictionaryEntry providerEntry in providersH)
			{
				providerKey = (String)providerEntry.Key;

				if (providerKey.Equals(MainFSM.getInstance().m_dataManager.userSettings.AdvertiseProviderId) && providerEntry.Value != null)
				{
					perEntityEntriesInProvider = (Hashtable)providerEntry.Value;
					foreach (DictionaryEntry entityEntry in perEntityEntriesInProvider)
					{
						if (entityEntry.Value != null)
						{
							currObj = (ReportItem)entityEntry.Value;
							if (currObj.getType() == ReportItem.REPORT_SPONSORSHIP_TYPE)
							{
								count++;
							}
						}
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Adding report for an YellowPages business, can be file for YP/Ad (remotely), or extra_data
		///	file (locally, not through LLP) for yellow pages only.
		/// </summary>
		/// <param name="providerId">          the provider id </param>
		/// <param name="objectId">            the id of the specific knowen object (adId or businessId) </param>
		/// <param name="reportItemField">     the report data field to update </param>
		/// <param name="fieldValue">          the value of the speciefic report data field </param>
		/// <param name="objectType"> 		   the reportItem object type ( REPORT_ADVERTISEMENT_TYPE/REPORT_SPONSORSHIP_TYPE/REPORT_REGULAR_POI_TYPE )</param>
		public void addUpdateReportItem(String providerId, String objectId, int reportItemField, long fieldValue, int objectType)
		{
			// the memorized object, if existed
			resetMemorizedBrowseReportItem(reportItemField, false);

			// The memorized browse row for this field has already been dropped. An existing item
			// with the same provider, type and id accumulates the value through ReportItem.update;
			// otherwise a new item is created. Both ids must parse as integers, and the provider
			// id is narrowed to a byte, so "300" is stored as 44.
			if (providersH.ContainsKey(providerId))
			{
				Hashtable providerHM = (Hashtable)providersH[providerId];
				string key = REPORT_ITEM_PREFFIX[objectType] + objectId;
				if (providerHM.ContainsKey(key))
				{
					ReportItem item = (ReportItem)providerHM[key];
					item.update(reportItemField, fieldValue);
					providerHM[key] = item;
				}
				else
				{
					providerHM.Add(key, new ReportItem((byte)int.Parse(providerId), long.Parse(objectId), reportItemField, fieldValue, objectType));
				}
				providersH[providerId] = providerHM;
			}
			else
			{
				Hashtable providerHM = new Hashtable();
				string key = REPORT_ITEM_PREFFIX[objectType] + objectId;
				ReportItem item = new ReportItem((byte)int.Parse(providerId), long.Parse(objectId), reportItemField, fieldValue, objectType);
				providerHM.Add(key, item);
				providersH.Add(providerId, providerHM);
			}

			// The counter advances only while m_reportLLP is null. addToRms then saves once the
			// counter reaches the threshold.
			if (m_reportLLP == null)
			{//add it to processing group
				m_reportActionsToRMSCounter++;
			}
			addToRms(true);
		}

		public void saveToRms(bool checkSaveCondition)
		{
			// With false, the save happens at once; with true, it waits for the threshold. The
			// saved array stays in a field for later reads, and the counter restarts at 0.
			if ((!checkSaveCondition) || m_reportActionsToRMSCounter >= this.m_minActionsToReportRMS)
			{
				arrayOfAllReportsOldAndCurrentThatSentToRms = getAllReportsOldAndCurrent();
				StorageManager.getInstance().saveReportManager(arrayOfAllReportsOldAndCurrentThatSentToRms);
				m_reportActionsToRMSCounter = 0;
			}
		}

		public void addToRms(bool checkSaveCondition)
		{
			if ((!checkSaveCondition) || m_reportActionsToRMSCounter >= this.m_minActionsToReportRMS)
			{
				// The same flag is passed on, so saveToRms repeats the test before saving.
				saveToRms(checkSaveCondition);
				// only save not to send
				m_reportActionsToRMSCounter = 0;
			}
		}

		public Report fromReportManagerToReport()
		{
			// Returns null when no provider has entries.
			if (providersH.Count != 0)
			{
				Report currentReport = new Report(toLLP());
				return currentReport;
			}
			else
			{
				return null;
			}
		}

		public Report[] buildOneReportAraay(Report[] oldReport, Report currentReport)
		{
			Report[] totalReport;
			// The current report is appended last only when providers exist and its text is
			// non-empty; the old reports keep their order in front. With no providers,
			// currentReport is never read, so a null value is harmless.
			if (providersH.Count != 0 && currentReport.getReportLlp().Length > 0)
			{
				totalReport = new Report[oldReport.Length + 1];
				totalReport[oldReport.Length] = currentReport;
			}
			else
			{
				totalReport = new Report[oldReport.Length];
			}

			for (int i = 0; i < oldReport.Length; i++)
			{
				totalReport[i] = oldReport[i];
			}
			return totalReport;
		}

		public void readReportsFromRms()
		{
			// Loads the stored reports into the list that getAllReportsOldAndCurrent merges with
			// the current one.
			oldReportThatFailedSend = (Report[])StorageManager.getInstance().getReports();
		}

		/// <summary>
		/// overridden method, for compiler
		/// </summary>
		public override void readObject(byte[] o)
		{
		}

		/// <summary>
		/// Serializes only the current toLLP line; the stored old reports are not included.
		/// </summary>
		public override byte[] writeObject()
		{
			byte[] buffer;
			buffer = StringUtils.convertStrToUTF8Buff(toLLP());
			return buffer;
		}

		public Report[] getOldReportThatFailedSend()
		{
			return oldReportThatFailedSend;
		}

		public void setOldReportThatFailedSend(Report[] oldReportThatFailedSend)
		{
			this.oldReportThatFailedSend = oldReportThatFailedSend;
		}

		public Report[] getAllReportsOldAndCurrent()
		{
			// Returns null when there are no old reports and no non-empty current report. When old
			// reports exist, an array is always returned.
			Report currentReport = fromReportManagerToReport();
			Report[] returned = null;
			if (oldReportThatFailedSend != null)
			{
				returned = buildOneReportAraay(oldReportThatFailedSend, currentReport);
			}
			else if (currentReport != null && currentReport.getReportLlp().Length > 0)
			{
				returned = new Report[1];
				returned[0] = currentReport;
			}
			return returned;
		}

		public Report[] getArrayOfAllReportsOldAndCurrentThatSentToRms()
		{
			return arrayOfAllReportsOldAndCurrentThatSentToRms;
		}

		public void setArrayOfAllReportsOldAndCurrentThatSentToRms(Report[] report)
		{
			arrayOfAllReportsOldAndCurrentThatSentToRms = report;
		}

		public Hashtable getProvidersH()
		{
			return providersH;
		}

		public void addUpdateSponsorshipReportAction(int action)
		{
            String sponsorshipId = MainFSM.getInstance().m_dataManager.userSettings.SponsorshipId;
			
            // An empty sponsorship id skips reporting. An audio or video action also adds 1 to
            // SPONSORSHIP_URL_CLICKTHROUGH_COUNT, and each addUpdateReportItem call may trigger a
            // save.
            if (!StringUtils.isEmpty(sponsorshipId))
            {
                addUpdateReportItem(
                    MainFSM.getInstance().m_dataManager.userSettings.AdvertiseProviderId,
                    sponsorshipId,
                    action, 
                    1,
                    ReportItem.REPORT_SPONSORSHIP_TYPE);

                // Special use case: Audio and video always come together with Sponsorship_URL_cliktrough (clicking the ad) 
                if (ReportItem.SPONSORSHIP_AUDIO_COUNT == action || ReportItem.SPONSORSHIP_VIDEO_COUNT == action)
                {
                    addUpdateReportItem(
                        MainFSM.getInstance().m_dataManager.userSettings.AdvertiseProviderId,
                        sponsorshipId,
                        ReportItem.SPONSORSHIP_URL_CLICKTHROUGH_COUNT,
                        1,
                        ReportItem.REPORT_SPONSORSHIP_TYPE);
                }
            }
		}
	}
}
