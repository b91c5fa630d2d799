/*
 * Runs one background worker that takes requests from a shared Comm queue, sends them over HTTP
 * and hands the results to the DataManager. run loops: it polls Comm.newRequestInQueue, takes the
 * oldest request, and opens a GET for media and image types or a POST for the rest. It retries a
 * POST up to three times before reporting a communication problem. The current HttpWebRequest,
 * response and streams live in fields, so openConnection, then sendReceive or
 * sendReceiveInputStream, then closeConnection must run in that order, one request at a time.
 * lastTimeSentRequest and bComBarIsWorking are the state that Comm's watchdog and busy counter
 * rely on.
 */
using com.renvavo.util;
using System;
using System.Threading;
using System.Net;
using System.IO;

namespace com.renvavo.amaze.engine
{
	/// <summary> 
	/// This class is a comm handle thread
	/// </summary>
	internal class CommRequestThread 
	{
		////////////////////////////////////////////////////////////////////////
		//comm errors
		////////////////////////////////////////////////////////////////////////
		public const int COMM_SLEEP_TIME = 200;      //IF COMM_OK IS CHANGED check this value
		/// <summary>
		/// Attempts per request. After the third failed attempt, run reports a communication
		/// problem.
		/// </summary>
		private const int COMM_SEND_MESSAGE_RETRY_TIMES = 3;
		/// <summary>
		/// Pause in ms after a failed attempt, before the next try.
		/// </summary>
		private const int COMM_SLEEP_BETWEEN_RETRIES = 1000;
		/// <summary>
		/// Poll interval in ms while a worker without the keep-alive flag waits for a session id.
		/// </summary>
		private const int COMM_SLEEP_WAITING_FOR_SESSION = 500;

		/// <summary>
		/// Holds the same texts as Comm's table for codes 0 to 11. Used only to fill
		/// lastInnerComError.
		/// </summary>
		private static System.String[] m_sErrorsStringWithId = {"",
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
		                                                          " COMM ERROR INVALID MAP "
		};

		////////////////////////////////////////////////////////////////////////
		// connection definitions
		////////////////////////////////////////////////////////////////////////
		public const int NON_ACCEPTABLE_HTTP_ERROR = 500;
		
		/// <summary>
		/// Cookie name that carries the load balancer id. It is sent as "LNSessionID=&lt;id&gt;;"
		/// and read back from the response's Cookie header.
		/// </summary>
		private const System.String LB_ID_HEADER = "LNSessionID";
		private const System.String COOKIE_HEADER = "Cookie";

		/// <summary>
		/// Connection modes for openConnection: normal and billing both build a POST, and by-URL
		/// builds a GET.
		/// </summary>
		public const int COMM_OPEN_SESSION_NORMAL = 1;
		public const int COMM_OPEN_SESSION_GET_BILLING_URL = 2;
		public const int COMM_OPEN_SESSION_GET_BY_URL = 3;

		////////////////////////////////////////////////////////////////////////
		// instance variables
		////////////////////////////////////////////////////////////////////////
		private Comm comm;
		/// <summary>
		/// The request being handled. It is replaced on each pass of run, possibly with null, and
		/// stopCommRequestThread re-queues it when its type is LLP.
		/// </summary>
		private CommRequest commRequest;
		private DataManager dataManager;
		/// <summary>
		/// Tick count when the current attempt started, or -1 while idle. Comm.runWatchDog reads it
		/// to find a stalled worker.
		/// </summary>
		private long lastTimeSentRequest = -1;
		private System.Boolean keepOnRunning;
		/// <summary>
		/// True for the keep-alive worker, which lets run skip waiting for a session id.
		/// </summary>
		private System.Boolean keepAliveRequestTimeIsInited = false;
		private System.Int32 threadNum;
		/// <summary>
		/// Whether this worker has added itself to Comm's busy count. It limits each worker to one
		/// increment and one matching decrement.
		/// </summary>
		private System.Boolean bComBarIsWorking = false;
		/// <summary>
		/// Exposed so Comm can abort the thread.
		/// </summary>
		public System.Threading.Thread thisThread;
		protected System.String lastInnerComError;
		
		////////////////////////////////////////////////////////////////////////
		// request stream
		////////////////////////////////////////////////////////////////////////
		private System.IO.Stream m_inStream;
		private System.IO.Stream m_outStream;
		System.Net.HttpWebRequest m_HttpWebRequest;
		System.Net.HttpWebResponse m_HttpWebResponse;
		System.Uri m_SystemURL;
        

	

		public CommRequestThread(System.Int32 threadNum, Comm comm, System.Boolean handleKeepAlive, DataManager dataManager)
		{
			this.threadNum = threadNum;
			this.comm = comm;
			this.keepAliveRequestTimeIsInited = handleKeepAlive;
			this.dataManager = dataManager;
			keepOnRunning = true;
			
		}

		public void  start()
		{
			System.Threading.ThreadStart threadStart = new System.Threading.ThreadStart(this.run);
			thisThread = new System.Threading.Thread(threadStart);
			// Lowest priority and background, so the worker yields to the UI and does not keep the
			// process alive on exit.
			thisThread.Priority = System.Threading.ThreadPriority.Lowest;
			thisThread.IsBackground = true;
			
			try
			{
				thisThread.Start();
			}
			catch (System.Exception ex)
			{
			}
		}
		
		
		private void  run()
		{
			bComBarIsWorking = false;
			System.Int32[] errorCode = new System.Int32[1];
			
			// Workers without the keep-alive flag wait here, checking every 500 ms, until the LLP
			// session id stops being "999". The loop also ends on stop or when there is no data
			// manager.
			while(!keepAliveRequestTimeIsInited && keepOnRunning && dataManager != null)
			{
				if(dataManager.getSessionId(CommRequest.COM_REQ_TYPE_LLP).Equals("999"))
				{
					try
					{
						Thread.Sleep(COMM_SLEEP_WAITING_FOR_SESSION);
					}
					catch(System.Exception ex)
					{
					}
				}
				else
				{
					break;
				}
			}

			while(keepOnRunning)
			{
				// Idle loop. It polls the shared flag every 200 ms without locking, and a missed
				// update is picked up on the next poll.
				while(!comm.newRequestInQueue && keepOnRunning)
				{
					// If there are no data in the air, and we have been waiting, stop the com bar
					if(this.bComBarIsWorking)
					{
						// The worker leaves the busy count only once the queue looks empty, so one
						// worker stays counted across consecutive requests.
						this.bComBarIsWorking = false;
						comm.anounceAllDataArrived();
					}

					// Sleep a little
					try
					{
						Thread.Sleep(COMM_SLEEP_TIME);
					}
					catch(System.Exception ex)
					{
					}
				}

				// If the thread should be stopped, do it
				if(keepOnRunning == false)
				{
					return;
				}
			
				// Another worker may have taken the last request after the flag was read, so the
				// result can be null. In that case i stays 0 and no problem is reported.
				commRequest = comm.getRequest(0);
				System.Int32 i = 0;

				if(commRequest != null)
				{
					if(this.bComBarIsWorking == false)
					{
						comm.anounceWaitingForResponse();
						this.bComBarIsWorking = true;
					}
				
					for (i = 0 ; i < COMM_SEND_MESSAGE_RETRY_TIMES ; i++)
					{
						try
						{
							// The header is fetched on every attempt and prefixed to the request
							// text before UTF-8 encoding.
							System.Byte[] request = commRequest.getRequest(dataManager.getRequestHeader(commRequest.getType()));
							System.Byte[] bRsBuffer;

							// Decide what should be the connection type according to the
							// communication request
							System.Int32 connectionType = CommRequestThread.COMM_OPEN_SESSION_NORMAL;
						
							// Media and image types are fetched with GET from the request's own
							// URL. All other types are sent by POST.
							if(commRequest.getType() == CommRequest.COM_REQ_TYPE_AUDIO_TAR
								|| commRequest.getType() == CommRequest.COM_REQ_TYPE_AUDIO_AD
								|| commRequest.getType() == CommRequest.COM_REQ_TYPE_VIDEO_AD
								|| commRequest.getType() == CommRequest.COM_REQ_TYPE_AUDIO_SPONSORSHIP
								|| commRequest.getType() == CommRequest.COM_REQ_TYPE_VIDEO_SPONSORSHIP
								|| commRequest.getType() == CommRequest.COM_REQ_TYPE_SPONSOR_IMAGE
								|| commRequest.getType() == CommRequest.COM_REQ_TYPE_IMAGE)
							{
								connectionType = CommRequestThread.COMM_OPEN_SESSION_GET_BY_URL;
							}
							
							////////////////////////////////////////////////////////////////////////
							// open a new request stream
							////////////////////////////////////////////////////////////////////////
							lastTimeSentRequest = System.Environment.TickCount;
							// The body length is passed as a string and parsed back into
							// ContentLength. The load balancer id stored for this request type
							// goes into the cookie.
							openConnection(connectionType, commRequest.getUrl(), System.Convert.ToString(request.Length), dataManager.getLoadBalancerId(commRequest.getType()));
							if(connectionType == CommRequestThread.COMM_OPEN_SESSION_GET_BY_URL)
							{
								System.Int32 contentLength = 0;

								// The stream goes to the data manager even when it is null, with
								// the error code set. closeConnection runs only after
								// handleResponse has read the stream. A GET is never retried: the
								// break follows any outcome that does not throw.
								System.IO.Stream inputStream = sendReceiveInputStream(errorCode, ref contentLength);
								lastTimeSentRequest = -1;
								if (inputStream == null)
								{
									commRequest.setErrorCode(errorCode[0]);
								}
								dataManager.handleResponse(commRequest, inputStream, contentLength);
								closeConnection();
								break;
							}
							else
							{
								////////////////////////////////////////////////////////////////////////
								// write the bytes from the request, and return response header
								////////////////////////////////////////////////////////////////////////
								bRsBuffer = this.sendReceive(request, errorCode, commRequest.getType());
							
								lastTimeSentRequest = -1;
								////////////////////////////////////////////////////////////////////////
								// check if response code is valid
								////////////////////////////////////////////////////////////////////////
								if((bRsBuffer == null) || (errorCode[0] != Comm.COMM_OK))
								{
									// Throwing sends a failed POST into the catch below, which
									// closes the connection and retries.
									throw new System.Exception("connection Problem response == null || errorCode[0] != COMM_OK");
								}
								////////////////////////////////////////////////////////////////////////
								// set the response code to the request
								////////////////////////////////////////////////////////////////////////
								commRequest.setErrorCode(errorCode[0]);
								commRequest.setResponse(bRsBuffer);
								// The whole body is already in bRsBuffer, so the connection can
								// close before the data manager parses it.
								closeConnection();
								dataManager.handleResponse(commRequest);
								
							} // end if (connectionType == CommRequestThread.COMM_OPEN_SESSION_GET_BY_URL)
						}
						catch(System.Exception ex)
						{
							//Something went wrong, close the connection and try again
							closeConnection();


							// A stop during a failed attempt ends the retries with no problem
							// report, because i stays below the retry count.
							if(!keepOnRunning)
							{
								break;
							}
							// Sleep a little on a comm failure
							try
							{
								System.Threading.Thread.Sleep(COMM_SLEEP_BETWEEN_RETRIES);
							}
							catch(System.Exception e)
							{
							}
							continue;
						}
						break;
					}
				}

				lastTimeSentRequest = -1;
				// Reached only after every attempt failed. terminate is true only on the first
				// application load, and Comm may still turn it off for media types. errorCode[0]
				// holds the last code recorded.
				if(i == COMM_SEND_MESSAGE_RETRY_TIMES)
				{
					comm.anounceCommunicationProblem(dataManager.isFirstApplicationLoad(), this.commRequest, errorCode[0]);
				}
			} // end while (keepOnRunning)
		}

		public void  stop()
		{
			keepOnRunning = false;
		}


		/// <summary>
		/// Used by the watchdog. It stops the loop, gives back this worker's share of the busy
		/// count, and puts an LLP request back in the queue so a new worker resends it. Requests of
		/// other types are dropped.
		/// </summary>
		public void stopCommRequestThread()
		{
			stop();

			if(this.bComBarIsWorking)
			{
				this.bComBarIsWorking = false;
				comm.anounceAllDataArrived();
			}
			if(this.commRequest != null && this.commRequest.getType() == CommRequest.COM_REQ_TYPE_LLP)
			{
				this.comm.addRequest(this.commRequest);
			}
		}


		/// <summary> this method establish a connection to the url.
		/// </summary>
		protected void  openConnection(System.Int32 connectionType, System.String serverUrl, System.String len, System.String loadbalancerId)
		{
			// Builds the HttpWebRequest for one attempt without sending anything. For a POST, the
			// declared length must equal the bytes sendReceive later writes.
			switch(connectionType)
			{
				case CommRequestThread.COMM_OPEN_SESSION_GET_BILLING_URL:
				case CommRequestThread.COMM_OPEN_SESSION_NORMAL:

					m_SystemURL = new Uri(serverUrl);
				
					m_HttpWebRequest = (System.Net.HttpWebRequest)(WebRequest.Create(m_SystemURL));
					m_HttpWebRequest.Method = "POST";
					m_HttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                    
					m_HttpWebRequest.ContentLength = System.Int64.Parse(len);
					// For an id of "7", the header value is "LNSessionID=7;".
					m_HttpWebRequest.Headers.Add(COOKIE_HEADER, LB_ID_HEADER + "=" + loadbalancerId + ";");
					break;

				case CommRequestThread.COMM_OPEN_SESSION_GET_BY_URL:

					m_SystemURL = new Uri(serverUrl);
					m_HttpWebRequest = (System.Net.HttpWebRequest)(WebRequest.Create(m_SystemURL));
					m_HttpWebRequest.Method = "GET";		
					break;

				default:
					break;
			} 
		}

		/// <summary> this method closes the established connection
		/// </summary>
		protected void  closeConnection()
		{
			// Closes the streams before the response and clears every field, so the next attempt
			// starts empty. Any exception is swallowed so the retry loop can continue.
			// HttpWebRequest has no Close, so the request is only dropped.
			try
			{
				if(m_inStream != null)
				{
					m_inStream.Close();
					m_inStream = null;
				}
				if(m_outStream != null)
				{
					m_outStream.Close();
					m_outStream = null;
				}
				if(m_HttpWebRequest != null)
				{
					
					m_HttpWebRequest = null;
				}
				if(m_HttpWebResponse != null)
				{
					m_HttpWebResponse.Close();
					m_HttpWebResponse = null;
				}
				if(m_SystemURL != null)
				{
					m_SystemURL = null;
				}
			}
			catch(System.Exception e)
			{
			}
		}

		/// <summary>
		/// Used for GET requests. It returns the open response stream and sets contentLength, or
		/// returns null with a code in errorCode[0]. The stream stays in m_inStream until
		/// closeConnection closes it.
		/// </summary>
		protected System.IO.Stream sendReceiveInputStream(System.Int32[] errorCode, ref System.Int32 contentLength)
		{
			// COMM_SLEEP_TIME is 200, the same value as Comm.COMM_OK, so the code reads as success
			// until a later step overwrites it.
			errorCode[0] = CommRequestThread.COMM_SLEEP_TIME;
			
			try
			{
				m_HttpWebResponse = (System.Net.HttpWebResponse)(m_HttpWebRequest.GetResponse());
				errorCode[0] =(int) m_HttpWebResponse.StatusCode;
			}
			catch(System.Exception ex)
			{
				errorCode[0] = Comm.COMM_ERROR_GET_RESPONSE_CODE_FAILED;
				System.Net.WebException webException = ex as System.Net.WebException;
				if(webException != null && webException.Response != null)
				{
					// Closing the error response releases its connection. errorCode stays
					// GET_RESPONSE_CODE_FAILED whatever the HTTP status was.
					webException.Response.Close();
				}
				lastInnerComError = m_sErrorsStringWithId[errorCode[0]];
				return null;
			}
			
			// Any status other than 200 returns null and leaves that HTTP status, for example 404,
			// in errorCode[0].
			if(errorCode[0] != Comm.COMM_OK)
			{
				return null;
			}
			
			try
			{
				if(m_HttpWebRequest.HaveResponse)
				{

					m_inStream = m_HttpWebResponse.GetResponseStream();
					// ContentLength is -1 when the server sends no length, and the cast keeps -1.
					contentLength = (int) m_HttpWebResponse.ContentLength;
					
				}
				else
				{
					errorCode[0] = Comm.COMM_ERROR_READ_NO_MEMORY;
					return null;
				}
				// now in_stream contains properties deliverd from server
			}
			catch(System.Exception ex)
			{
				errorCode[0] = Comm.COMM_ERROR_READ_DATA_FAILED;
				lastInnerComError = m_sErrorsStringWithId[errorCode[0]];
				return null;
			}
			return m_inStream;

		}

		/// <summary>
		/// Performs one POST. It gets the request stream, writes the body, reads the status, takes
		/// a load balancer id from the Cookie header and reads ContentLength bytes. Each stage maps
		/// its failure to a Comm error code and returns null, so only a full body with status 200
		/// is returned.
		/// </summary>
		private System.Byte[] sendReceive(System.Byte[] request, System.Int32[] errorCode, System.Byte messageType)
		{
			errorCode[0] = CommRequestThread.COMM_SLEEP_TIME;
			System.Byte[] bRsBuffer = null;
			
			try
			{
				m_outStream = m_HttpWebRequest.GetRequestStream();
			}
			catch(System.ObjectDisposedException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_REQUEST_FALIED;
				return null;
			}
			catch(System.Net.WebException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_REQUEST_FALIED;
				return null;
			}
			catch(System.NotSupportedException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_REQUEST_FALIED;
				return null;
			}
			catch(System.Net.ProtocolViolationException ex)
			{
				errorCode[0] =  Comm.COMM_ERROR_REQUEST_FALIED;
				return null;
			}
			catch(System.InvalidOperationException ex)
			{
				errorCode[0] =  Comm.COMM_ERROR_REQUEST_FALIED;
				return null;
			}
			catch(System.Exception ex)
			{
				errorCode[0] = Comm.COMM_ERROR_REQUEST_FALIED;
				return null;
			}
			try
			{
				m_outStream.Write(request, 0, request.Length);
				// Closing the request stream completes the body before GetResponse is called.
				m_outStream.Close();
			}
			catch(System.IO.IOException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_WRITE_FAILED;
				m_outStream.Close();
				return null;
			}
			catch(System.NotSupportedException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_WRITE_FAILED;
				m_outStream.Close();
				return null;
			}
			catch(System.ObjectDisposedException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_WRITE_FAILED;
				m_outStream.Close();
				return null;
			}
			catch(System.ArgumentNullException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_WRITE_FAILED;
				m_outStream.Close();
				return null;
			}
			catch (ArgumentOutOfRangeException ex)
			{
				// A bad offset or count is reported as a length error. ArgumentOutOfRangeException
				// must be caught before its base type, ArgumentException.
				errorCode[0] = Comm.COMM_ERROR_WRITE_DATA_LENGTH;
				m_outStream.Close();
				return null;
			}
			catch (ArgumentException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_WRITE_DATA_LENGTH;
				m_outStream.Close();
				return null;
			}
			catch(System.Exception ex)
			{
				errorCode[0] = Comm.COMM_ERROR_WRITE_FAILED;
				lastInnerComError = m_sErrorsStringWithId[errorCode[0]];
				m_outStream.Close();
				return null;
			}
			
			////////////////////////////////////////////////////////////////////////
			// read the response
			////////////////////////////////////////////////////////////////////////
			try
			{
				m_HttpWebResponse = (System.Net.HttpWebResponse)(m_HttpWebRequest.GetResponse());
				errorCode[0] =(int) m_HttpWebResponse.StatusCode;
			}
			catch(System.NotSupportedException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_GET_RESPONSE_CODE_FAILED;
				return null;
			}
			catch(System.Net.WebException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_GET_RESPONSE_CODE_FAILED;
				if(ex.Response != null)
				{
					ex.Response.Close();
				}
				return null;
			}
			catch(System.Net.ProtocolViolationException ex)
			{
				errorCode[0] =  Comm.COMM_ERROR_GET_RESPONSE_CODE_FAILED;
				return null;
			}
			catch(System.InvalidOperationException ex)
			{
				errorCode[0] =  Comm.COMM_ERROR_GET_RESPONSE_CODE_FAILED;
				return null;
			}
			catch(System.Exception ex)
			{
				errorCode[0] = Comm.COMM_ERROR_GET_RESPONSE_CODE_FAILED;
				lastInnerComError = m_sErrorsStringWithId[errorCode[0]];
				return null;
			}
			
			if(errorCode[0] != Comm.COMM_OK)
			{
				return null;
			}
			
			////////////////////////////////////////////////////////////////////////
			// read response stream - this stream is not in user readable format
			////////////////////////////////////////////////////////////////////////
			try
			{
				String cookieHeader = m_HttpWebResponse.GetResponseHeader(CommRequestThread.COOKIE_HEADER);

				if(!StringUtils.isEmpty(cookieHeader))
				{
					// The header is used only when its first token is LNSessionID and the value is
					// non-empty. The value is cut at its first ';', so a second token of
					// "abc;path" stores "abc" for this message type.
					string[] keyValuePair = StringUtils.tokenizeStringByDelimeter(cookieHeader, '=');

					if((!StringUtils.isEmpty(keyValuePair[0]))
						&& (!StringUtils.isEmpty(keyValuePair[1]))
						&& keyValuePair[0].Equals(CommRequestThread.LB_ID_HEADER))
					{
						int leftIndex = -1;

						if((leftIndex = keyValuePair[1].IndexOf(";")) > -1)
						{
							this.dataManager.setLoadBalancerId(messageType, keyValuePair[1].Substring(0, leftIndex));
						}
						else
						{
							this.dataManager.setLoadBalancerId(messageType, keyValuePair[1].Trim());
						}
					}
				}

				if(m_HttpWebRequest.HaveResponse)
				{
					m_inStream = m_HttpWebResponse.GetResponseStream();
				}
				else
				{
					errorCode[0] = Comm.COMM_ERROR_READ_NO_MEMORY;
					return null;
				}
				// now in_stream contains properties deliverd from server
			}
			catch(System.ObjectDisposedException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_RESPONSE_CODE_NOT_OK;
				return null;
			}
			catch(System.Net.ProtocolViolationException ex)
			{
				errorCode[0] =  Comm.COMM_ERROR_RESPONSE_CODE_NOT_OK;
				return null;
			}
			catch(System.Exception ex)
			{
				errorCode[0] = Comm.COMM_ERROR_READ_DATA_FAILED;
				lastInnerComError = m_sErrorsStringWithId[errorCode[0]];
				return null;
			}
			
			try
			{
				System.IO.BinaryReader binaryReader = new System.IO.BinaryReader(m_inStream);
				// ReadBytes returns fewer bytes than requested only at end of stream, and the
				// length check below catches that.
				bRsBuffer = binaryReader.ReadBytes((int)m_HttpWebResponse.ContentLength);
				binaryReader.Close();
			}
			catch(System.ObjectDisposedException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_READ_DATA_FAILED;
				return null;
			}
			catch(System.IO.IOException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_READ_DATA_FAILED;
				return null;
			}
			catch(System.ArgumentOutOfRangeException ex)
			{
				m_inStream.Close();
				m_inStream = null;
				return null;
			}
			catch(System.ArgumentException ex)
			{
				errorCode[0] = Comm.COMM_ERROR_READ_DATA_FAILED;
				return null;
			}
			catch(System.Exception ex)
			{
				errorCode[0] = Comm.COMM_ERROR_READ_DATA_FAILED;
				lastInnerComError = m_sErrorsStringWithId[errorCode[0]];
				return null;
			}
			// now string s contains properties deliverd from server
			if (bRsBuffer.Length < m_HttpWebResponse.ContentLength)
			{
				// A body shorter than ContentLength is discarded: reading 90 bytes against a
				// declared 100 gives READ_DATA_LENGTH and null.
				errorCode[0] = Comm.COMM_ERROR_READ_DATA_LENGTH;
				lastInnerComError = m_sErrorsStringWithId[errorCode[0]];
				bRsBuffer = null;
			}
			return bRsBuffer;
		}

		/// <summary>
		/// Read by the watchdog from another thread without locking.
		/// </summary>
		public long getLastTimeSentRequest()
		{
			return lastTimeSentRequest;
		}
	}
}
