/*
 * Keeps a shared queue of CommRequest objects and a pool of CommRequestThread workers that drain
 * it, and passes their progress and failures on to the DataManager and its form. start must run
 * first. It creates the workers, and each one polls newRequestInQueue, takes the oldest request
 * with getRequest(0) and reports through anounceWaitingForResponse, anounceAllDataArrived and
 * anounceCommunicationProblem. requestQueue.SyncRoot guards both the queue and the busy-thread
 * counter, so queue edits and the form's busy state stay consistent across threads. runWatchDog,
 * each time it is called, replaces workers whose request has been outstanding longer than
 * CONNECTION_TIME_OUT.
 */
using System;
using System.Collections;
using System.Net;
using System.IO;

namespace com.renvavo.amaze.engine
{
	public class Comm
	{
		/// <summary> 
		/// time between communication check time (ms)
		/// </summary>
		public static long TIME_BETWEEN_CHECKS = 5000;
		
		/// <summary>
		/// One worker per slot, sized by Version.getComThreadsNumber(). Slot 0 is created with the
		/// keep-alive flag, which lets it skip the wait for a session id.
		/// </summary>
		private CommRequestThread[] handleThread;
		/// <summary>
		/// Pending requests in arrival order. Add appends and workers take index 0, so requests
		/// leave first in, first out. Its SyncRoot is the lock for every queue access and for
		/// numOfThreadsAtWork.
		/// </summary>
		private System.Collections.ArrayList requestQueue;

		////////////////////////////////////////////////////////////////////
		// communication errors
		////////////////////////////////////////////////////////////////////

		public const int COMM_OK = 200;
		public const int COMM_ERROR_SEND_DATA_FAILED = 1;
		public const int COMM_ERROR_READ_DATA_FAILED = 2;
		public const int COMM_ERROR_WRITE_FAILED = 3;
		public const int COMM_ERROR_WRITE_DATA_LENGTH = 4;
		public const int COMM_ERROR_READ_DATA_LENGTH = 5;
		public const int COMM_ERROR_OPEN_CONNECTION_FALIED = 6;
		public const int COMM_ERROR_CLOSE_CONNECTION_FALIED = 7;
		public const int COMM_ERROR_GET_RESPONSE_CODE_FAILED = 8;
		public const int COMM_ERROR_RESPONSE_CODE_NOT_OK = 9;
		public const int COMM_ERROR_READ_NO_MEMORY = 10;
		public const int COMM_ERROR_INVALID_MAP = 11;
		public const int COMM_ERROR_REQUEST_FALIED=12;
		private const int COMM_SLEEP_TIME = 300;
		private static int NUM_OF_HANDLING_THREADS = Version.getComThreadsNumber();

		/// <summary>
		/// Indexed by the error constants above, so entry n describes code n. Entry 0 is empty and
		/// COMM_OK has no entry.
		/// </summary>
		protected static System.String[] m_sErrorsStringWithId = {"",
		                                                          " COMM ERROR SEND DATA FAILED ",
		                                                          " COMM ERROR READ DATA FAILED ",
		                                                          " COMM ERROR WRITE FAILED ",
		                                                          " COMM ERROR WRITE DATA LENGTH ",
		                                                          " COMM ERROR READ DATA LENGTH ",
		                                                          " COMM ERROR OPEN CONNECTION FALIED ",
		                                                          " COMM ERROR CLOSE CONNECTION FALIED ",
		                                                          " COMM ERROR GET RESPONSE CODE FAILED ",
		                                                          " COMM ERROR RESPONSE CODE NOT OK ",
		                                                          " COMM ERROR READ NO MEMORY ",
		                                                          " COMM ERROR INVALID MAP ",
		                                                          " COMM_ERROR_REQUEST_FALIED "
		};

		protected int lastExternalComError;
		protected System.String lastInnerComError;


		////////////////////////////////////////////////////////////////////////
		// streams
		////////////////////////////////////////////////////////////////////////
    
		private System.IO.Stream m_inStream;
		private System.IO.Stream m_outStream;
		System.Net.HttpWebRequest m_HttpWebRequest;
		System.Net.HttpWebResponse m_HttpWebResponse;
		System.Uri m_SystemURL;


		////////////////////////////////////////////////////////////////////////
		// network communication
		////////////////////////////////////////////////////////////////////////
		private System.Int32 numOfThreadsAtWork;
		private System.Boolean isDataInTheAir; 
		/// <summary>
		/// Every worker polls this without locking. addRequest sets it, and getRequest clears it
		/// once the queue is empty.
		/// </summary>
		public System.Boolean newRequestInQueue;
		private System.Boolean connectionManagerIsUsed;
		/// <summary>
		/// runWatchDog compares this with differences of Environment.TickCount, so it is in
		/// milliseconds: 100000 is 100 seconds.
		/// </summary>
		public System.Int64 CONNECTION_TIME_OUT = 100000;
		private System.IntPtr _connectionHandle = System.IntPtr.Zero;

		private DataManager m_dataManager;

		public Comm()
		{
			this.requestQueue = new System.Collections.ArrayList();
			this.newRequestInQueue = false;
		}

		/// <summary>
		/// Valid only for codes 0 to 12. Any other index, COMM_OK included, throws
		/// IndexOutOfRangeException.
		/// </summary>
		protected static System.String getErrorDescription(System.Int32 iErrorCode)
		{
			return m_sErrorsStringWithId[iErrorCode];
		}

		/// <summary> starts the communication handling threads
		/// 
		/// </summary>
		/// <param name="datamanager">the data manager that handles the responses
		/// </param>
		public System.Boolean start(DataManager datamanager)
		{
            m_dataManager = datamanager;
			
			// start the handle thread
			handleThread = new CommRequestThread[NUM_OF_HANDLING_THREADS];
			for(int i=0; i<NUM_OF_HANDLING_THREADS; i++)
			{
				// Passing i==0 gives only the first worker the keep-alive flag. The others wait in
				// their run loop until the LLP session id is no longer "999".
				handleThread[i] = new CommRequestThread(i, this,i==0,m_dataManager);
				handleThread[i].start();
			}
			
			return true;
		}

		/// <summary> called when the communication is no longer needed
		/// 
		/// </summary>
		public void  stop()
		{
			// stop the handle thread
			for(int i=0; i<NUM_OF_HANDLING_THREADS; i++)
			{
				// A slot may already be null from an earlier stop. stop() clears the worker's run
				// flag, then Abort ends a thread that may be blocked inside a network call.
				if(this.handleThread[i]!=null){
					this.handleThread[i].stop();
					this.handleThread[i].thisThread.Abort();
				}
				this.handleThread[i] = null;
			}

			if(connectionManagerIsUsed)
			{
				ConnectionManager.ConnMgrReleaseConnection(_connectionHandle, 0);
			}
			// The data manager is notified after every worker has been told to stop.
			m_dataManager.CommClosed();
		}

		/// <summary>
		/// Replaces each worker whose current request was sent more than CONNECTION_TIME_OUT ms
		/// ago. getLastTimeSentRequest returns -1 while a worker is idle, so only a worker inside a
		/// send is checked. Example: a request sent at tick 1000 and checked at tick 102000 gives a
		/// gap of 101000, which is over 100000. The worker re-queues an LLP request and is aborted,
		/// and a fresh worker takes the same slot and keep-alive flag.
		/// </summary>
		public void runWatchDog()
		{
			long TimeFromLastRequestInMS;
			long newTime = System.Environment.TickCount;
			
			for(int i = 0; i < NUM_OF_HANDLING_THREADS; i++)
			{
				//Check if last operation took more than CONNECTION_TIME_OUT
				TimeFromLastRequestInMS = this.handleThread[i].getLastTimeSentRequest();
				if(TimeFromLastRequestInMS != -1)
				{
					if(newTime-TimeFromLastRequestInMS > CONNECTION_TIME_OUT)
					{
						this.handleThread[i].stopCommRequestThread();
						this.handleThread[i].thisThread.Abort();
						this.handleThread[i] = null;
						
						this.handleThread[i] = new CommRequestThread(i, this, i==0,m_dataManager);
						this.handleThread[i].start();
					}
				}
			}
		}

		public void  run()
		{
		}
		
		public void  println(System.String str)
		{
		}
		
		public void  println(System.String str, System.Int32 debug_level)
		{
		}

		/// <summary>
		/// Appends under the queue lock and raises newRequestInQueue, so polling workers pick the
		/// request up within one sleep interval. Returns the position the request took.
		/// </summary>
		public System.Int32 addRequest(CommRequest commRequest)
		{
			System.Int32 indexOfAddedElement = -1;

			lock(requestQueue.SyncRoot)
			{
				try
				{
					indexOfAddedElement = this.requestQueue.Add(commRequest);
					newRequestInQueue = true;
				}
				catch (System.Exception ex)
				{
				}
				commRequest = (CommRequest) this.requestQueue[indexOfAddedElement];
			}
			return indexOfAddedElement;
		}

		/// <summary>
		/// Removes and returns the request at index, or returns null when index is out of range.
		/// The flag is cleared whenever the queue ends up empty, which keeps workers in their idle
		/// loop.
		/// </summary>
		public CommRequest getRequest(System.Int32 index)
		{
			CommRequest commRequest = null;
			
			lock(requestQueue.SyncRoot)
			{
				if (index >=0 && index < requestQueue.Count)
				{
					commRequest = (CommRequest) this.requestQueue[index];
					requestQueue.RemoveAt(index);
				}
				if(requestQueue.Count <= 0)
				{
					newRequestInQueue = false;
				}
			}
			return commRequest;
		}

		public void removeRequestsFromQueue(System.String sRequestType)
		{
			removeRequestsFromQueue(sRequestType, null);
		}

        /// <summary>
        /// Drops every queued LLP request whose four characters after the first '$' equal
        /// sRequestType. For "RQMA" with a mapList, m_bDataRequested is reset to 0 on each listed
        /// page the request carries, so those pages can be requested again. Requests of other types
        /// are never removed.
        /// </summary>
        public void removeRequestsFromQueue(System.String sRequestType, com.renvavo.amaze.dataitems.MapPage[] mapList)
        {
            if (sRequestType != null)
            {
                System.String sRequest = null, sTypeOfRequest = null;
                System.Int32 index;
                CommRequest commRequestTemp;

                lock (requestQueue.SyncRoot)
                {
                    for (int i = 0; i < requestQueue.Count; i++)
                    {
                        if (((CommRequest)(requestQueue[i])).getType() == CommRequest.COM_REQ_TYPE_LLP)
                        {
                            commRequestTemp = (CommRequest)(requestQueue[i]);
                            sRequest = commRequestTemp.getRequest();
                            // With no '$', IndexOf gives -1 and index becomes 0, so the first four
                            // characters are compared. A request too short for four characters
                            // throws in Substring and stays queued.
                            index = (sRequest.IndexOf("$") + 1);
                            try
                            {
                                sTypeOfRequest = sRequest.Substring(index, 4);
                                if (sTypeOfRequest.Equals(sRequestType))
                                {
                                    if(sRequestType.Equals("RQMA") && mapList != null)
                                    {
                                        for (Int32 pageId = 0; pageId < commRequestTemp.getPagesId().Length; pageId++)
                                        {
                                            for (Int32 j = 0; j < mapList.Length; j++)
                                            {
                                                if (commRequestTemp.getPagesId()[pageId] == mapList[j].m_pageIndex)
                                                {
                                                    mapList[j].m_bDataRequested = 0;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // getRequest takes the same lock again, which a Monitor allows
                                    // on the same thread. i-- stops the element that shifts into
                                    // slot i from being skipped: removing index 1 of [A,B,C] moves
                                    // C to index 1, and the loop checks index 1 again.
                                    getRequest(i);
                                    i--;
                                }
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Counts the threads waiting on a response. Only the call that raises the count from 0 to
		/// 1 tells the form, so overlapping workers show a single busy state.
		/// </summary>
		public void  anounceWaitingForResponse()
		{
			isDataInTheAir = true;
			lock(requestQueue.SyncRoot)
			{
				this.numOfThreadsAtWork++;
				if(this.numOfThreadsAtWork > 1)
				{
					return;
				}
			}
			m_dataManager.m_Form1.waitingForResponse();
		}

		/// <summary>
		/// Pairs with anounceWaitingForResponse. Only the call that brings the count back to 0
		/// tells the form that all data arrived.
		/// </summary>
		public void  anounceAllDataArrived()
		{
			lock(requestQueue.SyncRoot)
			{
				this.numOfThreadsAtWork--;
				if(this.numOfThreadsAtWork>0)
				{
					return;
				}
			}
			isDataInTheAir = false;
			m_dataManager.m_Form1.allDataArrived();
		}
		
		public void  anounceCommunicationProblem(System.Boolean terminate, CommRequest commRequest, System.Int32 errorCode)
		{
			// Page flags are reset before the form is told, so the map can ask for those pages
			// again.
			handleNoResponseFromServer(commRequest);
			if(commRequest.getType() == CommRequest.COM_REQ_TYPE_AUDIO_TAR
				|| commRequest.getType() == CommRequest.COM_REQ_TYPE_AUDIO_AD
				|| commRequest.getType() == CommRequest.COM_REQ_TYPE_VIDEO_AD
				|| commRequest.getType() == CommRequest.COM_REQ_TYPE_AUDIO_SPONSORSHIP
				|| commRequest.getType() == CommRequest.COM_REQ_TYPE_VIDEO_SPONSORSHIP
				|| commRequest.getType() == CommRequest.COM_REQ_TYPE_SPONSOR_IMAGE
				|| commRequest.getType() == CommRequest.COM_REQ_TYPE_IMAGE)
			{
				// Failures on the seven media and image types never terminate. These are the same
				// types CommRequestThread fetches by GET.
				terminate = false;
			}

			// On the first application load, a terminating failure also calls
			// cleanRmsOnFirstAppLoadCommProblem before the form is notified.
			if(terminate && m_dataManager.isFirstApplicationLoad())
			{
				m_dataManager.cleanRmsOnFirstAppLoadCommProblem();
			}

			
			m_dataManager.m_Form1.communicationProblem(terminate, commRequest.getType(), commRequest.getUrl());
		}

		/// <summary>
		/// Does nothing for a null request or one without pages. Otherwise it clears the
		/// data-requested flag of each of its pages and refreshes the map once.
		/// </summary>
		private void handleNoResponseFromServer(CommRequest commRequest)
		{
			if (commRequest == null) return;
			if ((commRequest.getPagesId() != null) && (commRequest.getPagesId().Length>0))
			{
				int size = commRequest.getPagesId().Length;
				for (int i =0; i < size; i++)
				{
					m_dataManager.getMap().resetDataRequestedByMapPageId(commRequest.getPagesId()[i]);
				}
				m_dataManager.getMap().refreshMap();
			}
		}
	}
}
