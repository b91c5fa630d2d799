/*
 * Holds a user's login data: either a user name and password, or a packed integer decoded into
 * brand id, login status and allowed-feature bits. Decoding the integer also sends six feature
 * flags to the data manager of the MainFSM singleton, so building an item from flags depends on
 * that singleton.
 */
using System;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.dataitems
{
	/// <summary>
	/// This class allow to used login information.
	/// </summary>
	public class LoginItem : DataItem
	{
		public const int LOGIN_STATUS_NOT_AUTHENTICATED = 0;

		/// <summary>
		/// Each mask is one bit of the functionality number and selects one of the flags passed to
		/// setFunctionalityData.
		/// </summary>
		private static short BIT_MASK_TBT		= 1;
		private static short BIT_MASK_WEATHER	= 2;
		private static short BIT_MASK_RTTI 		= 4;
		private static short BIT_MASK_SPEED_TRAP = 8;
		private static short BIT_MASK_ADS 		= 16;
		private static short BIT_MASK_SMS 		= 32;

		//-------------------------------------------------------------------
		// Attributes
		//-------------------------------------------------------------------
		// Login status
		private int autStatus;
		public int AutStatus
		{
			get
			{
				return this.autStatus;
			}
			set 
			{
				this.autStatus = value;
			}
		}
		// Branding partner id
		private int brandId;
		public int BrandId
		{
			get
			{
				return this.brandId;
			}
			set 
			{
				this.brandId = value;
			}
		}
		// Functionality allowed for user
		private int functionality;
		public int Functionality
		{
			get
			{
				return this.functionality;
			}
			set 
			{
				this.functionality = value;
			}
		}
		
		private string userName;
		public string UserName
		{
			get
			{
				return this.userName;
			}
		}
		
		private string password;
		public string Password
		{
			get
			{
				return this.password;
			}
		}
		
		private int timeToReregister;
		public int TimeToReregister
		{
			get
			{
				return this.timeToReregister;
			}
			set 
			{
				this.timeToReregister = value;
			}
		}
		
		public LoginItem(string username, string password)
		{
			this.userName = username;
			this.password = password;
		}
		
		/// <summary>
		/// Constructor of thes class.
		/// </summary>
		/// <param name="flags"> This parameter contain several information
		/// 	i.e.:
		/// 		- brand id
		/// 		- login status
		/// 		- body functionality
		/// </param>
		public LoginItem(int flags)
		{
			// Values below -1 are kept as the functionality, but because they are negative the
			// parse step at the end is skipped and the status stays not authenticated.
			if (flags < -1) {
				autStatus = LOGIN_STATUS_NOT_AUTHENTICATED;
				functionality = flags;
			} else {
				// The two lowest decimal digits are the functionality and the rest is the brand
				// id. For example, 1237 gives brand 12 and functionality 37 (32+4+1: the SMS, RTTI
				// and TBT bits). For -1, the brand is 0.
				int iFunctionalities = flags % 100;
				brandId = flags / 100;
				
				// With brand 0, functionality keeps its default of 0, so all six flags are later
				// sent as off.
				if (brandId == 0)
				{
					autStatus = LOGIN_STATUS_NOT_AUTHENTICATED;
				}
				else
				{
					autStatus = 1;
					functionality = iFunctionalities;
				}
			}

			if (functionality >= 0) {
				parseFunctionality(functionality);
			}
		}
		
		public void parseFunctionality(int functionality)
		{
			// Casting to byte keeps only the low eight bits, so values 0 to 99 from the
			// constructor pass through unchanged.
			byte funcs = (byte) functionality;

			if (MainFSM.getInstance().m_dataManager != null && funcs >= 0)
			{
				// Flags are passed from the highest mask (SMS) down to the lowest (TBT).
				MainFSM.getInstance().m_dataManager.setFunctionalityData(
					getBitActiveStatusInData(funcs, BIT_MASK_SMS),
					getBitActiveStatusInData(funcs, BIT_MASK_ADS),
					getBitActiveStatusInData(funcs, BIT_MASK_SPEED_TRAP),
					getBitActiveStatusInData(funcs, BIT_MASK_RTTI),
					getBitActiveStatusInData(funcs, BIT_MASK_WEATHER),
					getBitActiveStatusInData(funcs, BIT_MASK_TBT));
			}
		}
		
		private bool getBitActiveStatusInData(short dataToParse, short bitMask)
		{
			return !((dataToParse & bitMask) == 0);
		}
		
		public override byte getType()
		{
			return 15;
		}
		
		public override String formattedString()
		{
			return this.ToString();
		}

		public override byte[] writeObject()
		{
			return null;
		}
		
		public override void readObject(byte[] o)
		{
		}

		public override void onFocused()
		{
			// do nothing
		}
	}
}
