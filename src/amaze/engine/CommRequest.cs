using System;
using System.Text;

namespace com.renvavo.amaze.engine
{
	/// <summary> 
	/// This class represents a communication object that used by the Comm
	/// class to to supply an abstraction for communication protocols
	/// </summary>
	public class CommRequest
	{
		////////////////////////////////////////////////////////////////////////
		// request priority
		////////////////////////////////////////////////////////////////////////

		public const byte PRIORITY_HIGH = 1;
		public const byte PRIORITY_LOW = 3;
		public const byte PRIORITY_MEDIUM = 2;
		public const byte PRIORITY_REALTIME = 0;
		/// <summary>
		/// Map page ids carried by this request. They are used to reset page flags when the request
		/// fails or is removed.
		/// </summary>
		private long[] pagesId;
		
		////////////////////////////////////////////////////////////////////////
		// types of communication
		////////////////////////////////////////////////////////////////////////
		
		public const byte COM_REQ_TYPE_LLP = 0;
		public const byte COM_REQ_TYPE_IMAGE = 1;
		public const byte COM_REQ_TYPE_SPONSOR_IMAGE = 2;
		public const byte COM_REQ_TYPE_AUDIO_TAR = 3;			//New Audio TAR, Channel 1
		public const byte COM_REQ_TYPE_AUDIO_AD = 4;			//New Audio Advertisment, Channel 2
		public const byte COM_REQ_TYPE_VIDEO_AD = 5;			//New Video Advertisment, Channel 2
		public const byte COM_REQ_TYPE_AUDIO_SPONSORSHIP = 6;	//New Audio Sponsorship, Channel 3
		public const byte COM_REQ_TYPE_VIDEO_SPONSORSHIP = 7;	//New Video Sponsorship, Channel 3

		
		// Request codes
		public const Int32 MORE_INFORMATION_REQUEST_CODE = 23;
		public const Int32 WEATHER_SYNOP_REQUEST_CODE = 24;
		public const Int32 WEATHER_MOS_REQUEST_CODE = 25;
		public const Int32 CATEGORY_REQUEST_CODE = 26;
		public const Int32 PROVISION_REQUEST_ADD_MAP_CODE = 27;
		public const Int32 PROVISION_REQUEST_ADD_TBT_CODE = 28;
		public const Int32 PROVISION_REQUEST_DELETE_MAP_CODE = 29;
		public const Int32 PROVISION_REQUEST_DELETE_TBT_CODE = 30;
		public const Int32 PROVISION_REQUEST_EDIT_MAP_CODE = 31;
		public const Int32 PROVISION_REQUEST_EDIT_TBT_CODE = 32;
		public const Int32 SPONSORSHIP_REQUEST_CODE = 33;
		public const Int32 ADVERTISEMENT_REQUEST_CODE = 34;
		public const Int32 REPORT_REQUEST_CODE = 35;
		public const Int32 SPEED_TRAPS_REQUEST_CODE = 36;
		public const Int32 SPEED_TRAPS_FOR_MAP_REQUEST_CODE = 37;
		public const Int32 REPORT_SPEED_TRAP_CODE = 39;

		/// <summary>
		/// The request codes under the names the data manager gives them; LLPManager picks the
		/// RSII parser by these numbers.
		/// </summary>
		public const Int32 COMM_REQUEST_CODE_GET_SYNOP_INFORN_MORE = MORE_INFORMATION_REQUEST_CODE;
		public const Int32 COMM_REQUEST_CODE_GET_SYNOP_INFORMATION = WEATHER_SYNOP_REQUEST_CODE;
		public const Int32 COMM_REQUEST_CODE_GET_CATEGORY_POIS = CATEGORY_REQUEST_CODE;
		public const Int32 COMM_REQUEST_CODE_SPONSOR_RESPONSE = SPONSORSHIP_REQUEST_CODE;
		public const Int32 COMM_REQUEST_CODE_ADVERTISEMENT = ADVERTISEMENT_REQUEST_CODE;
		public const Int32 COMM_REQUEST_CODE_GET_SPEED_TRAPS_READ = SPEED_TRAPS_REQUEST_CODE;
		public const Int32 COMM_REQUEST_CODE_GET_SPEED_TRAPS_READ_ON_MAP_RENEW = SPEED_TRAPS_FOR_MAP_REQUEST_CODE;
		/// <summary>
		/// Codes of the provisioning requests, which DataManager.handleProvision tells apart.
		/// </summary>
		public const Int32 COMM_REQUEST_CODE_IP_CONFIRM_OK = 40;
		public const Int32 COMM_REQUEST_CODE_IP_CONFIRM_NOK = 41;
		public const Int32 COMM_REQUEST_CODE_IP_PIN = 42;
		public const Int32 COMM_REQUEST_CODE_IP_SECRET = 43;
		public const Int32 COMM_REQUEST_CODE_IP_SECRET_DONE = 44;

		/// <summary>
		/// Notices about a sound download that keep the download pending. They are sent to the
		/// screens as reply types, so they follow the last LLPManager.Response value.
		/// </summary>
		public const Int32 MAJOR_ERROR_NO_RESPONSE_FROM_SERVER = 48;
		public const Int32 LOAD_SOUNDS_FINISHED_INVALID_RESOURCE = 49;
		/// <summary>
		/// Played as a sound: the SMS prompt (Narrator code_sms).
		/// </summary>
		public const Int32 MINOR_ERROR_SERVER_DOWN = (int)com.renvavo.amaze.tbt.Narrator.Code.code_sms;

		////////////////////////////////////////////////////////////////////////
		// comm request
		////////////////////////////////////////////////////////////////////////
		protected System.Byte priority;
		protected System.Byte type;
		protected System.Int32 code;
		public System.String request;
		// Url of the request.
		System.String url = Consts.LN_URL; 
		private System.Byte[] response;
		private System.Int32 errorCode;
		

		/// <summary>
		/// Leaves type at 0 (COM_REQ_TYPE_LLP) and priority at 0 (PRIORITY_REALTIME).
		/// </summary>
		public CommRequest(System.String request)
		{
			this.request = request;
		}

		public CommRequest(System.String request, System.String url, System.Byte type)
		{
			this.url = url;
			this.priority = CommRequest.PRIORITY_REALTIME;
			this.request = request;
			this.type = type;
		}

		public CommRequest(System.String request, System.Byte priority, System.String url, System.Byte type)
		{
			this.url = url;
			this.priority = priority;
			this.request = request;
			this.type = type;
		}

		/// <summary>
		/// Decodes only the first requestedLength bytes. If decoding fails it returns an empty
		/// string.
		/// </summary>
		private System.String convertToUTF8(System.Byte[] orig, System.Int32 requestedLength)
		{
			System.String locale = "";
			
			System.Byte[] temp_orig_utf = new System.Byte[requestedLength];
			System.Array.Copy(orig, 0, temp_orig_utf, 0, requestedLength);
			System.Text.Encoding utf8=System.Text.Encoding.UTF8;
			try
			{
				locale = utf8.GetString(temp_orig_utf, 0, temp_orig_utf.Length);
			}
			catch (System.Exception npe)
			{
				System.String error = "E:Parser.UTF8toLocale " + npe.Message;
			}
			return locale;
		}

		/// <summary>
		/// Returns null when encoding fails. The caller reads .Length on the result, so a null then
		/// surfaces as an exception that counts as a retry.
		/// </summary>
		private System.Byte[] convertToUTF8(System.String sRequest_bf)
		{
			System.Byte[] returned_bytes = null;

			System.Text.Encoding utf8=System.Text.Encoding.UTF8;
			try
			{
				returned_bytes = utf8.GetBytes(sRequest_bf);
			}
			catch (System.Exception ex)
			{
				System.String error = "E:Parser.convertToUTF8 "+ex.Message;
			}

			return returned_bytes;
		}

		public System.String getRequest()
		{
			return this.request;
		}

		/// <summary>
		/// The header is placed before the request body and the result is sent as UTF-8.
		/// Content-Length is taken from this byte count, not from the character count.
		/// </summary>
		public System.Byte[] getRequest(System.String header)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(header);
			sb.Append(request);
			
			return convertToUTF8(sb.ToString());
		}

		public System.String getUrl()
		{
			return this.url;
		}

		public System.Byte getType()
		{
			return this.type;
		}

		public System.Byte[] getResponse()
		{
			return this.response;
		}

		public void  setResponse(System.Byte[] response)
		{
			this.response = response;
		}

		public System.Int32 getCode()
		{
			return this.code;
		}

		public void  setCode(System.Int32 code)
		{
			this.code = code;
		}

		public System.Int32 getErrorCode()
		{
			return this.errorCode;
		}

		public void  setErrorCode(int errorCode)
		{
			this.errorCode = errorCode;
		}

		public System.Int64[] getPagesId()
		{
			return pagesId;
		}

		public void setPagesId(System.Int64[] pagesId)
		{
			this.pagesId = pagesId;
		}
	}
}
