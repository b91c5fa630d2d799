using System.IO;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.datatypes;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.multimedia.image;
using com.renvavo.util;
using System.Drawing;
using System;
using System.Drawing.Imaging;

namespace com.renvavo.amaze.storage
{
   /**
    * Storage dispatcher class.
    **/
   public class StorageManager {
      
      // //////////////////////////////////////////////////////////////////////////
      // CONSTANTS SECTION //
      // //////////////////////////////////////////////////////////////////////////
      
      /**
       * Delete operation code for the audio/video worker thread.
       */
      public const int DELETE = 1;
      
      /**
       * Save operation code for the audio/video worker thread.
       */
      public const int SAVE = 2;
      
      /**
       * Map layers as services for DataManager.isFunctionalitySupported: weather, speed traps,
       * and raster maps, which come with the premium (turn-by-turn) service.
       */
      public const int FS_MAP_WEATHER = Consts.CHECK_WEATHER;
      public const int FS_MAP_SPD_TRAPS = Consts.CHECK_SPEED_TRAPS;
      public const int FS_MAP_RASTER = Consts.CHECK_TBT;
      
      // //////////////////////////////////////////////////////////////////////////
      // PRIVATE SECTION //
      // //////////////////////////////////////////////////////////////////////////
      
      private RmsStorage currentApi;
      /// <summary>
      /// Single shared instance, created lazily on the first getInstance call; the
      /// check-then-create has no lock.
      /// </summary>
      private static StorageManager storageManager;
      
      
      private StorageManager() {
         currentApi = new RmsStorage();
      }
      
      /// <summary>
      /// Every caller gets this one StorageManager and so shares one RmsStorage.
      /// </summary>
      public static StorageManager getInstance() {
         if (storageManager == null) {
            storageManager = new StorageManager();
         }
         return storageManager;
      }

      /// <summary>
      /// Each favourite is written as its own line through putByLine, so getFavorites reads one
      /// item per line.
      /// </summary>
      public bool saveFavorites(GeoItem[] data)
      {
         return saveDataByLines(data, StorageApi.Keys.FAVORITES_KEY);
      }

      /// <summary>
      /// Appends one item without clearing what is already stored under the favourites key.
      /// </summary>
      public bool addFavorite(GeoItem data)
      {
         return addFavorite(new GeoItem[] {data}, false);
      }

      /// <summary>
      /// When isOverride is true, the stored favourites are replaced; otherwise the items are added
      /// after the existing ones.
      /// </summary>
      public bool addFavorite(GeoItem[] data, bool isOverride)
      {
         return saveData(data, StorageApi.Keys.FAVORITES_KEY, isOverride);
      }

      public void deleteFavorites()
      {
         currentApi.delete(StorageApi.Keys.FAVORITES_KEY);
      }
      
      public void deleteHistory()
      {
         currentApi.delete(StorageApi.Keys.HISTORY_KEY);
      }
      
      /**
       * This function stores history into the RMS. 
       * @param history The History to be stored.
       **/
      public bool saveHistory(History history)
      {
         // Override is true, so the stored history is replaced as a whole on each save.
         return saveData(new Serializable[]{history}, StorageApi.Keys.HISTORY_KEY, true);
      }

      /// <summary>
      /// Fills the given history in place, one stored line at a time. An empty or missing store
      /// leaves it unchanged.
      /// </summary>
      private void getHistoryData(StorageApi.Keys key, History history)
      {
         string[] data = currentApi.get(key);
         if (data == null || data.Length == 0)
         {
            return;
         }
         for (int i = 0; i < data.Length; i++)
         {
            // A line that fails to convert or parse is skipped, and the remaining lines are still
            // read into the history.
            try
            {
               byte[] dataBytes = StringUtils.convertStrToUTF8Buff(data[i].ToString());
               history.readObject(dataBytes);
            }
            catch (Exception e)
            {
            }
         }
      }

      /// <summary>
      /// Returns null when nothing is stored, otherwise one entry per stored line.
      /// </summary>
      public AmazeDataObject[] getFavorites()
      {
         return getPoiData(StorageApi.Keys.FAVORITES_KEY);
      }
      
      /**
       * This function loads the stored history from the RMS into the data manager's history.
       * @param dataManager The data manager holding the history to be filled.
       **/
      public History getHistory(DataManager dataManager)
      {
         // The stored lines are merged into the data manager's own history object, not into a new
         // one.
         History history = dataManager.history;
         getHistoryData(StorageApi.Keys.HISTORY_KEY, history);
         return dataManager.history;
      }
      
      /**
       * This function stores an object/s to a persistent storage.
       * @param data The object to be serialized.
       * @param key The key under which the data is stored.
       * @param override Override - select if you wish to reset the current data and save it new, or you wish to 
       * merge the current object with the object supplied.
       **/
      
      private bool saveData(Serializable[] data, StorageApi.Keys key, bool overrideData)
      {
         // Null data is refused before the store is touched, so nothing gets erased.
         bool result = false;
         if (data == null)
         {
            return false;
         }
         // put replaces the contents of the key, and add keeps them and appends.
         if (overrideData)
         {
            result = currentApi.put(key, data);
         }
         else
         {
            result = currentApi.add(key, data);
         }
         return result;
      }
      
      private bool saveDataByLines(Serializable[] data, StorageApi.Keys key)
      {
         // No null check is made here, unlike in saveData.
         bool result = currentApi.putByLine(key, data);
         return result;
      }
      
      /**
       * This function gets the poi data as a list of bytes from RMS.
       * @param key The key inside the RMS in which to read the data from.
       **/
      
      private AmazeDataObject[] getPoiData(StorageApi.Keys key){
         // A missing or empty key yields null rather than an empty array.
         string[] data = currentApi.get(key);
         if (data == null || data.Length == 0)
         {
            return null;
         }
         // The array keeps the length of the stored data. A line that fails to parse leaves its
         // slot null, so callers must skip null entries.
         AmazeDataObject[] list = new AmazeDataObject[data.Length];
         for (int i = 0; i < list.Length; i++){
            try{
               byte[] dataBytes = StringUtils.convertStrToUTF8Buff(data[i].ToString());
               PoiItem poiItem = new PoiItem();
               poiItem.readObject(dataBytes);
               // The display text is taken from the item at load time and is not kept in sync
               // afterwards.
               list[i] = new AmazeDataObject(poiItem.formattedString(), poiItem);
            }catch (Exception e) {
            }
         }
         return list;
      }
      
      /// <summary>
      /// This function saves a string at the given key
      /// </summary>
      /// <param name="key"></param>
      /// <param name="data"></param>
      private void saveStringData(StorageApi.Keys key, string data)
      {
         // Replaces the whole key with a single string entry.
         currentApi.put(key, new Serializable[]{new SerializableString(data)});
      }
      private string[] getStringData(StorageApi.Keys key)
      {
         return currentApi.get(key);
      }
      
      /// <summary>
      /// Gets the map ContentHash values.
      /// </summary>
      /// <returns>The strings vector.</returns>
      public string[] getDictionary() 
      {
         string[] data = getStringData(StorageApi.Keys.DICTIONARY_KEY);
         return data;
      }

      /// <summary>
      /// Gets the premium data ContentHash values.
      /// </summary>
      /// <returns>The strings vector.</returns>
      public string[] getPremiumData()
      {
         string[] data = getStringData(StorageApi.Keys.PREMIUM_DATA_KEY);
         return data;
      }
     
      public void saveDictionary(string dictionary)
      {
         saveStringData(StorageApi.Keys.DICTIONARY_KEY, dictionary);
      }

      public void savePremiumData(string dictionary)
      {
         saveStringData(StorageApi.Keys.PREMIUM_DATA_KEY, dictionary);
      }

      public void deleteReportsFile()
      {
         currentApi.delete(StorageApi.Keys.REPORT_KEY);
      }
      
      public void deleteDictionary()
      {
         currentApi.delete(StorageApi.Keys.DICTIONARY_KEY);
      }
      
      public Coord loadDefaultCoord(){
         // The Coord passed in is filled by the store. A null return means no default coordinate
         // was saved.
         Object data = currentApi.get(StorageApi.Keys.DEFAULT_COORD_KEY, new Coord());
         if (data != null){
            return (Coord)data;
         }
         return null;
      }
      
      public void saveDefaultCoord(Coord coord){
         currentApi.put(StorageApi.Keys.DEFAULT_COORD_KEY, new Serializable[]{coord});
      }
      public UserSetttings getUserSettings(DataManager dataManager){
         
         // Reuses the data manager's settings object when it has one, so the stored values
         // overwrite its fields in place.
         UserSetttings userSetttings = dataManager.userSettings;
         
         if (userSetttings == null)
         {
            userSetttings = new UserSetttings(dataManager) ;
         }
         // The result of get is ignored. If nothing is stored, the object keeps its current or
         // default values.
         currentApi.get(StorageApi.Keys.SETTINGS_KEY, userSetttings);
         return userSetttings;
      }
      
      /**
       * This function is used in order to supply a save user settings functionality.
       * @param userSettings
       **/
      public void saveUserSettings(UserSetttings userSettings){
         saveData(new Serializable[] { userSettings }, StorageApi.Keys.SETTINGS_KEY, true);
      }
      
      public RegionalSettings getRegionalSettings()
      {
         // Always returns an object. Nothing stored leaves a freshly constructed RegionalSettings.
         RegionalSettings regionalSettings = new RegionalSettings();
         currentApi.get(StorageApi.Keys.SYSTEM_REGIONAL_OPTIONS_KEY, regionalSettings);
         return regionalSettings;
      }
      
      public void saveRegionalSettings(RegionalSettings regionalSettings)
      {
         saveData(new Serializable[] { regionalSettings }, StorageApi.Keys.SYSTEM_REGIONAL_OPTIONS_KEY, true);
      }
      
      /**
       * This function stores an image in the file system.
       * @param fullPath The full path of the file.
       * @param image The image to save to the FS.
       **/
      public void addImage(string fullPath, Image image)
      {
         // Errors are swallowed. The caller gets no sign that the save failed.
         try
         {
            // Always saved as PNG, whatever extension fullPath carries.
            image.Save(fullPath, ImageFormat.Png);
         }
         catch (Exception e)
         {
            
         }
      }
      
      /**
       * This function retrieves image by a brand name.
       * @param name The brand name.
       * returns The brand image.
       **/
      public Image getBrandImage(string name)
      {
         return getImage(Consts.BRAND_IMAGES_DIR + name);
      }
      
      /**
       * This function adds an image by a brand name.
       * @param name The brand name.
       * returns The success status of file creation.
       **/
      public bool addBrandImage(string name, byte[] byteArray)
      {
         bool res = addImage(Consts.BRAND_IMAGES_DIR, name, byteArray);
         return res;
      }

      public bool addImage(string directory, string fileName, byte[] byteArray)
      {
         // Rejects names with separators, a volume char, "." or "..", so the file cannot land
         // outside the directory.
         if (!isPlainFileName(fileName))
         {
            return false;
         }
         // The directory is created on demand before any decoding, so it may be left behind even
         // if the image turns out invalid.
         if (!Directory.Exists(directory))
         {
            Directory.CreateDirectory(directory);
         }

         Bitmap image = null;
         try {
            // A null byteArray throws at Length and ends up as false through the catch.
            image = ImageManager.createImage(byteArray, 0, byteArray.Length);
            if (image != null)
            {
               // directory must end with a separator, because the path is built by plain
               // concatenation.
               image.Save(directory + fileName, ImageFormat.Png);
               return true;
            }
            else {
               return false;
            }
         } 
         catch (Exception e) {
            return false;
         } 
      }
      
      /// <summary>
      /// Same rules as the byte-array overload, but decodes from a stream that the caller still
      /// owns.
      /// </summary>
      public bool addImage(string directory, string fileName, Stream stream){
         if (!isPlainFileName(fileName))
         {
            return false;
         }
         if (!Directory.Exists(directory))
         {
            Directory.CreateDirectory(directory);
         }

         Bitmap image = null;
         try {
            // A stream that cannot be decoded throws here and returns false.
            image = new Bitmap(stream);
            if (image != null)
            {
               image.Save(directory + fileName, ImageFormat.Png);
               return true;
            }
            else {
               return false;
            }
         } 
         catch (Exception e) {
            return false;
         } 
      }
      
      /**
       * This function retrieves an image by its full path.
       * @param fullPath The full path of the image file.
       * returns The image.
       **/
      public Image getImage(string fullPath) {
         // Lookup goes through the storage layer, so the null/missing behaviour is that of
         // RmsStorage.getImage.
         return currentApi.getImage(fullPath);
      }
      
      public void deleteBrandImages()
      {
         currentApi.deleteDirectory(Consts.BRAND_IMAGES_DIR);
      }
      
      public void deleteWeatherImage()
      {
         currentApi.deleteDirectory(Consts.WEATHER_PROVIDER_IMAGE_DIR);
      }
      
      public void deleteSponsorship()
      {
         currentApi.deleteDirectory(Consts.SPONSORSHIP_DIR);
      }
      
      public void deleteSponsorshipImage(string fileName)
      {
         currentApi.deleteFileByName(Consts.SPONSORSHIP_DIR, fileName);
      }
      
      public void deleteSounds()
      {
         currentApi.deleteDirectory(Consts.SOUNDS_DIR);
      }
      
      /**
       * This function verifies the file is created
       * @param name The brand name.
       * returns true if the file is created.
       **/
      public bool isBrandFileExists(string name)
      {
         // The path is built by plain concatenation, so name must be a bare file name.
         return currentApi.isExists(Consts.BRAND_IMAGES_DIR + name);
      }
      
      public bool isSponsorshipSoundExists(string name)
      {
         return currentApi.isExists(Consts.SPONSORSHIP_DIR + name);
      }
      
      /**
       * This function verifies the file is created
       * @param name The ad file name.
       * returns true if the file is created.
       **/
      public bool isAdFileExists(string name)
      {
         return currentApi.isExists(Consts.ADS_TEMP_DIR + name);
      }
      
      /**
       * This function returns full path of the specified ad file.
       * @param name The ad file name.
       * returns The full path of the ad file, or null if it does not exist.
       **/
      public string getFullAdFileName(string name)
      {
         // Returns the path only when the file exists, otherwise null.
         string filePath = Consts.ADS_TEMP_DIR + name;
         if (currentApi.isExists(filePath))
         {
            return filePath;
         }
         return null;
      }
      
      /**
       * This function stores a stream on the mobile device.
       * @param stream The input stream.
       * @param contentLength The length of the input stream.
       * @param name The file name to store. 
       * @return The full path of the stored file, or null on failure.
       **/
      public string saveAdFile(Stream stream, int contentLength, string name)
      {
         // Same plain-name check as for images, before any directory is created.
         if (!isPlainFileName(name))
         {
            return null;
         }
         if (!Directory.Exists(Consts.ADS_TEMP_DIR))
         {
            Directory.CreateDirectory(Consts.ADS_TEMP_DIR);
         }
         // From here on, name holds the full path, not the bare file name.
         name = Consts.ADS_TEMP_DIR + name;
         return saveBinaryFile(stream, contentLength, name);
      }
      
      /**
       * This function deletes all the files in the ad temp folder 
       * */
      public void deleteAdTempFolder()
      {
         currentApi.deleteDirectory(Consts.ADS_TEMP_DIR);
      }
      
      public bool isDictionaryExists()
      {
         // Checks the store key, not a file path.
         return currentApi.isExists(StorageApi.Keys.DICTIONARY_KEY);
      }
      
      public bool isSoundsDirectoryNonEmpty(string path, string fileName)
      {
         // path must end with a separator, because the file path is built by concatenation.
         return Directory.Exists(path) && File.Exists(path + fileName);
      }
       
      public void deleteRMSFiles()
      {
         // Deletes store indices 0 to 8 by number, independent of the Keys enum.
         int count = 9;
         for (int i = 0; i < count; i++)
         {
            currentApi.delete(i);
         }
      }
      
      /**
       * This function saves a sponsorship image received from BE in an 
       * external file.
       * @param data The data in binary format.
       * @param fileSystemName, the file name.
       * @return True if the file saved successfully.
       **/
      public bool saveSponsorshipImage(byte[] data, string fileSystemName)
      {
         bool res = addImage(Consts.SPONSORSHIP_DIR, fileSystemName, data);
         return res;
      }
      
      /**
       * This function returns an sponsorship image for view on the screen.
       * @param fileSystemName The image file name.
       * @return The image.
       **/
      public Image getSponsorshipImage(string fileSystemName)
      {
         return getImage(Consts.SPONSORSHIP_DIR + fileSystemName);
      }
      
      public string getSponsorshipSoundName()
      {
         // Depends on MainFSM having a data manager with user settings already loaded.
         string fileName = this.extractFileNameFromURL(MainFSM.getInstance().m_dataManager.userSettings.SponsorshipAudioURL);
         // Returns null when the URL has no '/' or the file is not yet downloaded.
         if (this.isSponsorshipVideoAudioExists(fileName))
         {
            return Consts.SPONSORSHIP_DIR + fileName;
         }
         else
         {
            return null;
         }
      }
      
      public string getSponsorshipVideoName()
      {
         string fileName = this.extractFileNameFromURL(MainFSM.getInstance().m_dataManager.userSettings.SponsorshipVideoURL);
         if (this.isSponsorshipVideoAudioExists(fileName))
         {
            return Consts.SPONSORSHIP_DIR + fileName;
         }
         else
         {
            return null;
         }
      }
      
      public void saveSponsorshipSound_Video(LLPManager.Response notificationType, string originalURL, byte[] data)
      {
         // Saving runs on a worker thread. The caller returns before the file is written.
         AudioVideoSaveDeleteThread thread = new AudioVideoSaveDeleteThread(SAVE, notificationType, originalURL, data);
         thread.start();
      }
      
      public void saveSponsorshipSound_VideoInThread(LLPManager.Response notificationType, string originalURL, byte[] data)
      {
         string fileName = "";
         
         // Any failure, including directory creation, is swallowed, and no notification is sent.
         try {
             if (!Directory.Exists(Consts.SPONSORSHIP_DIR)) {
                  Directory.CreateDirectory(Consts.SPONSORSHIP_DIR);
             }
             // Only the text after the last '/' is used, so a URL with a query string keeps it in
             // the name.
             fileName = this.extractFileNameFromURL(originalURL);
             // An empty or unsafe name causes the save to be skipped silently.
             if (isPlainFileName(fileName))
             {
                fileName = Consts.SPONSORSHIP_DIR + fileName;
                this.saveBinaryFile(notificationType, data, fileName);                   
             }
         }
         catch (Exception ex) {
            
         }
      }
      
      /// <summary>
      /// Name guard for every write and delete in this class. It keeps paths inside the fixed
      /// directories.
      /// </summary>
      private static bool isPlainFileName(string name)
      {
         return !StringUtils.isEmpty(name) && name != "." && name != ".."
            && name.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, Path.VolumeSeparatorChar }) < 0;
      }
      
      public string extractFileNameFromURL(string originalURL)
      {
         int i;
         i = originalURL.LastIndexOf("/");
         
         if (i != -1)
         {
            return originalURL.Substring(i+1);
         }
         else
         {
            return "";
         }
      }
      
         private void saveBinaryFile(LLPManager.Response notificationType, byte[] binData, string fullPath) 
         {
            try 
            {
               // File.Create truncates any existing file with the same name.
               Stream writer = File.Create(fullPath);
               writer.Write(binData, 0, binData.Length);
               writer.Flush(); 
               writer.Close();
                
               // The notification is sent only after the file has been closed, so receivers can
               // open it at once.
               ParsedResponse parsedResponse = new ParsedResponse(notificationType);
               parsedResponse.SetParsedResponse(new ResourceItem[] { new ResourceItem(fullPath, 0) }, null);
               MainFSM.getInstance().CommNotify(parsedResponse);
            } 
            catch (Exception e) {
            }
         }
         
         /// <summary>
         /// Returns the full path on success and null on any failure.
         /// </summary>
         private string saveBinaryFile(Stream stream, int contentLength, string fullPath) {
            try {
               BinaryReader reader = new BinaryReader(stream);
               // ReadBytes stops early at end of stream, so it can return fewer than contentLength
               // bytes.
               byte[] data = reader.ReadBytes(contentLength);
               reader.Close();
               Stream writer = File.Create(fullPath);
               writer.Write(data, 0, contentLength);
               writer.Flush(); 
               writer.Close();
               return fullPath;
            } catch (Exception e) {
               return null;
            }
         }
         
         public bool isSponsorshipVideoExists()
         {
            string fileName = this.extractFileNameFromURL(MainFSM.getInstance().m_dataManager.userSettings.SponsorshipVideoURL);
            return this.isSponsorshipVideoAudioExists(fileName);
         }
         
         public bool isSponsorshipAudioExists()
         {
            string fileName = this.extractFileNameFromURL(MainFSM.getInstance().m_dataManager.userSettings.SponsorshipAudioURL);
            return this.isSponsorshipVideoAudioExists(fileName);
         }
         
         /// <summary>
         /// An empty name counts as not existing, which avoids testing the directory path itself.
         /// </summary>
         public bool isSponsorshipVideoAudioExists(string name)
         {
            return !StringUtils.isEmpty(name) && currentApi.isExists(Consts.SPONSORSHIP_DIR + name);
         }

         public void deleteSponsorshipAudioVideo(string originalUrl)
         {
            // Deleting runs on a worker thread, like saving.
            AudioVideoSaveDeleteThread thread = new AudioVideoSaveDeleteThread(DELETE, originalUrl);
            thread.start();
         }
         public void deleteSponsorshipAudioVideoInThread(string originalURL)
         {
            string fileName = "";
            try 
            {
               fileName = extractFileNameFromURL(originalURL);
               // The delete is skipped for empty or unsafe names, so it can never target the
               // directory itself.
               if (isPlainFileName(fileName))
               {
                  File.Delete(Consts.SPONSORSHIP_DIR + fileName);
               }
            }
            catch(Exception ex){
               // Failures are only logged. No notification is sent for deletes.
               MainFSM.getInstance().println("e:deleteSponsorshipAudioVideo " + Consts.SPONSORSHIP_DIR + fileName + " " + ex.Message);
            }
         }    
         
         /// <summary>
         /// Stores the reports in the RMS.
         /// </summary>
         /// <param name="data">Data array of the reports.</param>
         public bool saveReportManager(Report[] data)
         {
            // Each report goes on its own line, which getReports reads back one per line.
            return saveDataByLines(data, StorageApi.Keys.REPORT_KEY);
         }

         /// <summary>
         /// Read the report from the storage.
         /// </summary>
         public Report[] getReports() 
         { 
            Report[] reports;
            int count;
            string[] data = currentApi.get(StorageApi.Keys.REPORT_KEY);
            // count is assigned inside the condition. Missing or empty data returns null.
            if (data == null || (count = data.Length) == 0)
            {
               return null;
            }

            reports = new Report[count];
            // A report that fails to parse stays as a blank or partly read Report, not null.
            for (int i = 0; i < count; ++i) {
               try {
                  byte[] dataBytes = StringUtils.convertStrToUTF8Buff(data[i].ToString());
                  reports[i] = new Report();
                  reports[i].readObject(dataBytes);
               } catch (Exception ex) {

               }
            }
            
            return reports;
         }
         
   }

} // end namespace com.renvavo.amaze.storage
