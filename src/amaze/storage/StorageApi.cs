using System;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.storage
{
	/** 
	 * This class is responsible for dealing with the storage layer.  
	 * It wraps the underlying implementation of the storage layer.  
	 * The PhoneLib is responsible for handling available storage 
	 * on the device or for remote storage.
	 */
	public abstract class StorageApi
	{
		/// <summary>
		/// Each value is an index into STORAGE_ITEMS and also the file name used by the storage;
		/// ALL has no entry there.
		/// </summary>
		public enum Keys { STORAGE_USAGE_KEY=0, HISTORY_KEY=1, FAVORITES_KEY=2, 
			SETTINGS_KEY=3,	DICTIONARY_KEY=4, DEFAULT_COORD_KEY=5,
			SYSTEM_REGIONAL_OPTIONS_KEY=6,
			REPORT_KEY = 7, PREMIUM_DATA_KEY = 8,
			ALL=9 };

		/** Record names, addressed by the values of Keys.
		* If changing some records Strings don't forget to change the Keys values also
		*/
		public string[] STORAGE_ITEMS = { "STORAGE_USAGE", "HISTORY",
		                               "FAVORITES", "USER_SETTINGS",
		                               "DICTIONARY", "DEFAULT_COORD","REGIONAL_SETTINGS",
		                               "REPORT","PREMIUM_DATA" };

		public abstract bool add(Keys key, Serializable[] serArr);
		public abstract bool put(Keys key, Serializable[] serArr);
		public abstract bool putByLine(Keys key, Serializable[] serArr);
	  
		public abstract string[] get(Keys keyData);
		public abstract Serializable get(Keys key, Serializable obj);
		public abstract void delete(Keys keyData);
		public abstract void delete(int key);
		public abstract void deleteFileByName(string folder, string name);
		public abstract bool isExists(Keys key);
	}
}
