/*
 * Holds the paging state of one provider's search: a window from..to of STEP_SIZE items over a
 * total count, a page number and a running index of the first item shown. Setting Status moves the
 * window. setData then stores the returned page, error and total, and shifts the running index
 * according to the status still in force, so Status must be set before setData. hasNext, hasPrev
 * and GetResultItem read the stored page and total. The more-information result and the
 * other-information query replace each other when set.
 */
using System;
using com.renvavo.amaze.dataitems;

namespace com.renvavo.amaze.engine
{
    public class ProviderData
    {

        /// <summary>
        /// Width of the window, from through to inclusive, so the first window spans 0..9.
        /// </summary>
        public const int STEP_SIZE = 10;

        /// <summary>
        /// THIS_SCREEN_SEARCH starts a new search (the STATUS_NEW status); the other two pick the
        /// POI or yellow pages search structure.
        /// </summary>
        public const int THIS_SCREEN_SEARCH = (int)StatusType.STATUS_NEW;
        public const int THIS_SCREEN_POI_SEARCH = Consts.TYPE_SEARCH_VECTOR_POI;
        public const int THIS_SCREEN_YP_SEARCH = Consts.TYPE_SEARCH_VECTOR_YP;

        private StatusType status;
        private string providerId;
        private int from;
        private int to;
        private int total;
        private int page;
        /// <summary>
        /// Starts at 1 here, but STATUS_NEW resets it to 0, and setData moves it by page lengths.
        /// </summary>
        private int fromRunningIndex = 1;
        private GeoItem searchQuery;
        private DataItem[] result;
        private LLPError error;
        private int poiMode;
        private int routeId;
        private GeoItem moreInformationResult;
        private GeoItem otherInformationQuery;


        public enum StatusType { STATUS_NOT_INITIALIZED = 0, STATUS_NEW = 1, STATUS_NEXT = 2, STATUS_PREV = 3, STATUS_OK = 4 };

        /// <summary>
        /// Starts not initialized, with the window 0..9 and a total of 0. With no page and a total
        /// of 0, hasNext stays false until setData supplies a total.
        /// </summary>
        public ProviderData(string providerId)
        {
            this.providerId = providerId;
            status = StatusType.STATUS_NOT_INITIALIZED;
            result = null;
            error = null;
            from = 0;
            to = STEP_SIZE - 1;
            total = 0;
        }

        public StatusType Status
        {
            set
            {
                status = value;

                // Only STATUS_NEW, STATUS_NEXT and STATUS_PREV move the window; the other values
                // are only recorded.
                switch (status)
                {
                    case com.renvavo.amaze.engine.ProviderData.StatusType.STATUS_NEW:
                        // A total of -1 means the count is unknown until setData stores one. Both
                        // from and a page length are at least 0, so hasNext returns false until
                        // then.
                        this.total = -1;
                        page = 1;
                        fromRunningIndex = 0;
                        from = 0;
                        to = STEP_SIZE - 1;
                        break;

                    case com.renvavo.amaze.engine.ProviderData.StatusType.STATUS_NEXT:
                        // The window moves only when hasNext holds; otherwise it stays put.
                        // Example with total 25 and window 0..9: from becomes 10, 9+10=19 is not
                        // above 25, so to becomes 19. On the next step from becomes 20 and
                        // 19+10=29 is above 25, so to is set to 25, the total itself.
                        if (hasNext())
                        {
                            page++;
                            from += STEP_SIZE;

                            if (isNewToBiggerThenTotal())
                            {
                                this.to = this.total;
                            }
                            else
                            {
                                this.to += STEP_SIZE;
                            }
                        }
                        break;

                    case com.renvavo.amaze.engine.ProviderData.StatusType.STATUS_PREV:
                        // Goes back only when a full step lies before from. Example: window 20..25
                        // becomes 10..19 and the page drops from 3 to 2. to is recomputed from
                        // from, so a clipped last window comes back at full width.
                        if (from >= STEP_SIZE)
                        {
                            page--;
                            to = from - 1;
                            from -= STEP_SIZE;
                        }
                        break;
                }
            }

            get
            {
                return status;
            }
        }

        public void setProviderId(string providerId)
        {
            this.providerId = providerId;
        }

        public int getFrom()
        {
            return from;
        }

        public DataItem[] getResultList()
        {
            return result;

        }

        public void setData(DataItem[] resultList, LLPError error, int total)
        {
            // routeId defaults to 0 for searches that are not tied to a route.
            setData(resultList, error, total, 0);
        }

        public void setData(DataItem[] resultList, LLPError error, int total, int routeId)
        {
            // A null list resets the running index to 0. On STATUS_PREV the index falls by the
            // length of the new page. On STATUS_NEXT it rises by the length of the page held
            // before this call, which is still in result at this point, because result is replaced
            // only below. Other statuses leave it unchanged.
            if (resultList == null)
            {
                fromRunningIndex = 0;
            }
            else
            {
                switch (status)
                {
                    case StatusType.STATUS_PREV:
                        fromRunningIndex -= resultList.Length;
                        break;
                    case StatusType.STATUS_NEXT:
                        fromRunningIndex += result.Length;
                        break;
                }
            }
            result = null;
            result = resultList;
            this.error = null;
            this.error = error;
            // Each call overwrites the total, and hasNext and the STATUS_NEXT clipping read this
            // value.
            this.total = total;
            this.routeId = routeId;
        }

        public int getTotal()
        {
            return total;
        }

        public int Page
        {
            get { return page; }
            set { page = value; }
        }

        public int getPage()
        {
            return page;
        }

        public void updateRunningIndex(int update)
        {
            fromRunningIndex += update;
        }

        public int getFromRunningIndex()
        {
            return fromRunningIndex;
        }

        /// <summary>
        /// With no page stored, a full step is assumed; otherwise the actual page length is used.
        /// Example: from 10, a 10-item page and a total of 20 gives 20 &lt; 20, which is false.
        /// </summary>
        public bool hasNext()
        {
            if (result == null)
            {
                return (from + STEP_SIZE < total);
            }
            else
            {
                return (from + result.Length < total);
            }
        }

        public bool hasPrev()
        {
            // Becomes true after any forward step, since from only grows in multiples of
            // STEP_SIZE.
            return (from > 0);
        }

        public GeoItem getSearchQuery()
        {
            return (this.searchQuery);
        }

        public void setSearchQuery(GeoItem searchQuery)
        {
            this.searchQuery = searchQuery;
        }

        public int getTo()
        {
            return to;
        }

        public void setTo(int to)
        {
            this.to = to;
        }

        /// <summary>
        /// Tests whether one more step would pass the total. Example: to 19 and total 25 gives 29
        /// &gt; 25, which is true, so STATUS_NEXT clips to at 25.
        /// </summary>
        public bool isNewToBiggerThenTotal()
        {
            if (to + STEP_SIZE > total)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// Return the result item for a speciefic index,
        /// </summary>
        /// <param name="index">	the index to retrieve</param>
        /// <returns>the DataItem in the specifiec index, or null if index is invalid. </returns>
        public DataItem GetResultItem(int index)
        {
            // The index is relative to the current page, not to from.
            if ((index < 0) || (index >= result.Length))
                return null;
            return result[index];
        }

        public void setPoiMode(int poiMode)
        {
            this.poiMode = poiMode;
        }

        public int getPoiMode()
        {
            return this.poiMode;
        }

        public String getProviderId()
        {
            return providerId;
        }

        public LLPError getError()
        {
            return error;
        }

        public int getRouteId()
        {
            return routeId;
        }

        public GeoItem getMoreInformationResult()
        {
            return this.moreInformationResult;
        }

        /// <summary>
        /// The error is overwritten even when the list is null. A non-null list keeps only its
        /// first item, cast to GeoItem, and clears the other-information query.
        /// </summary>
        public void setMoreInformationResult(DataItem[] moreInformationResult, LLPError error)
        {
            this.error = error;
            if (moreInformationResult != null)
            {
                otherInformationQuery = null;
                this.moreInformationResult = (GeoItem)moreInformationResult[0]; ;
            }
        }

        public void setOtherInformationQuery(GeoItem informationQuery)
        {
            // Clears any earlier more-information result, so after a call that sets one field the
            // other is empty.
            this.moreInformationResult = null;
            this.otherInformationQuery = informationQuery;
        }

        public GeoItem getOtherInformationQuery()
        {
            return this.otherInformationQuery;
        }
    }
}
