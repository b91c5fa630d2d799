/*
 * Queues sound files and plays them one after another on a low-priority background thread, using a
 * DirectShow filter graph for each file; it also downloads sound archives and takes in
 * advertisement and sponsorship media. Callers reach the shared instance through getInstance,
 * which builds it and starts the worker thread when needed. The add overloads turn sound numbers
 * into zero-padded paths and push each batch as one string array onto a locked queue. The run loop
 * takes one batch at a time, plays each entry synchronously through Play and PlayClip, and sleeps
 * between batches. loadTarSounds asks the data manager for a TAR download, and handleResponse
 * extracts it and reports the outcome through soundSequenceFinish.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;

using com.directshow;
using com.renvavo.util;
using ICSharpCode.SharpZipLib.Tar;
using com.renvavo.amaze.dataitems;
using com.renvavo.amaze.engine;
using com.renvavo.amaze.storage;
using com.renvavo.amaze.multimedia.audio;
using Version = com.renvavo.amaze.engine.Version;

namespace com.renvavo.amaze.multimedia.audio
{
	//-----------------------------------------------------------------------
	//! AudioManager
	//-----------------------------------------------------------------------
	public class AudioManager : IDisposable 
	{
		//! TAR archive name
		private const string TAR_NAME = "sounds.tar";

		//! sound type
		private string soundType = ".amr";

   		//! current playing file
   		private int currentSoundFile;

		//! silent volume level (IBasicAudio), the shape SetVolume toggles to and back from
		public const int VOLUME_SHAPE_SILENT = -10000;

		//! initial volume
		private	int savedVolume =-5000;
 
		//! queue to all sounds
		private ArrayList queue;

		//! sound language
		private String soundLang;

		//! sound player thread
		private System.Threading.Thread thisThread;

		//! thread stop
		private bool m_EndOfThread ;

		//! singleton instance
		private static AudioManager instance = null;		// personal object

		//! instance of data manager
		private DataManager dataManager;

		// Track whether Dispose has been called.
		private bool disposed = false;

		/// <summary> Implements IDisposable.
		/// Do not make this method virtual.
		/// A derived class should not be able to override this method.
		/// </summary>
		public void Dispose()
		{
			// Dispose and Close both end here, which stops the worker thread and then releases the
			// playback graph.
			Dispose(true);
		}

		//! close region
		public void Close()
		{
		  Dispose(true);
		}

		/// <summary>
		/// Runs its work once, because disposed is set after the cleanup and a second call skips
		/// everything; when disposing is false nothing is released.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!this.disposed)
			{
				// If disposing equals true, dispose all managed
				// and unmanaged resources.
				if (disposing)
				{
					// Dispose managed resources.
					stop();
					// stop() has already ended the worker thread, so no playback can reopen the
					// graph after Stop() clears the clip and releases the COM interfaces.
					Stop();
					disposed = true;
				}
			}
		}

		/// <summary>
      /// returns the only instance of AudioManager
      /// </summary>
      /// <param name="dataManager"></param>
      /// <returns></returns>
      public static AudioManager getInstance( DataManager dataManager) 
		{
			 // A new instance is built only when none exists or the current one has no data
			 // manager; otherwise the dataManager argument is ignored and the existing instance is
			 // returned.
			 if (instance == null ||  instance.dataManager == null)
			{
				instance = new AudioManager(  dataManager);
				instance.start();
			}
			return instance;
		}

		//! closes AudioManager object
		public static void CloseInstance() 
		{
			if (instance != null)
			{
				// Only the worker thread is ended here, while Dispose also releases the playback
				// interfaces; the next getInstance call builds and starts a fresh instance.
				instance.stop();
				instance = null;
			}
		}

		//! Constructor
		private AudioManager( DataManager dataManager) 
		{
			queue = new ArrayList();
			this.dataManager = dataManager;
			m_EndOfThread = false ;
		}

		//! add sound to play
		public void add(int sound) 
		{
			// A single number becomes a one-element batch, so it goes through the same
			// path-building code as a sequence.
			int[] sound2 = { sound };
			add(sound2);
		}

		//! add sequence of sounds to play
		public void add(int[] sequence) 
		{
			String[] str = new string[sequence.Length];
			int len = 0;

			// Example: 7 becomes "7", which has length 1 and is left-padded with two '0'
			// characters to "007", then prefixed with SOUNDS_DIR and suffixed with soundType to
			// give SOUNDS_DIR + "007.amr"; values of three or more digits, such as 123, are not
			// padded.
			for (int i=0;i<sequence.Length;i++) 
			{
				str[i] = (sequence[i]).ToString() ;
				len = str[i].Length;
				if (len<3)
					str[i] = StringUtils.padCharsFromLeft(str[i], 3-len, '0');
				str[i] = Consts.SOUNDS_DIR + str[i] ;
			 
				str[i] = str[i] + soundType;
			}
			add(str);
		}
		
		//! add sound to play, provided its name on device
		public void add( string fileName) 
		{
			// A null name is dropped silently rather than queued.
			if (fileName == null)
				return;
			String[] fileName2 = { fileName };
			add(fileName2);
		}

		//! add all files in list to be played
		private void add( String[] str) 
		{
			// The whole array is one queue entry, so its files play back to back, and the worker
			// pauses only between entries.
			lock (queue.SyncRoot) // synchronized (queue)
			{
				queue.Add(str);
			}
		}

		// ! get next sound/s to play
		private String[] get() 
		{
         // Entries leave in FIFO order; null means the queue was empty, and run treats that as
         // idle.
         lock (queue.SyncRoot) // synchronized (queue)
		   {
            if ( queue.Count > 0)  
		      {
				   String[] res = (String[])(queue[0]);
				   queue.RemoveAt(0);
				   return res;
			   }
		   }
			return null;
		}

		//! check queue is empty
		public bool isEmpty() 
		{
			return (queue.Count == 0);
		}

		//! clear queue of all files
		public void clear() 
		{
			lock (queue.SyncRoot) 
			{
				queue.Clear();
			}
		}

		//! starts thread
		public void start() 
		{
			// The flag is reset so a stopped instance can run again, and a thread is created only
			// when thisThread is null, which stop() guarantees.
			m_EndOfThread = false ; 
			if ( thisThread == null ) 
			{
				System.Threading.ThreadStart starter = new System.Threading.ThreadStart(this.run);
				thisThread = new System.Threading.Thread( starter);
				// A background thread does not keep the process alive at exit, and the lowest
				// priority keeps playback from taking time away from other threads.
				thisThread.Priority = System.Threading.ThreadPriority.Lowest;
				thisThread.IsBackground = true;
				try	
				{
					thisThread.Start();
				} 
				catch (Exception e) 
				{ 
				}
			}
		}

		//! thread runner
		public void run() 
		{
			try
			{
				// When the queue is empty the loop polls every 500 ms, and after each batch it
				// sleeps 1000 ms. The end flag is checked before and after every sleep, so a stop
				// request ends the loop at the next check.
				while (!m_EndOfThread )
				{
					String[] str = get();
				  if ( str == null ) 
					{
						try
						{
							if ( m_EndOfThread )
							break;
							System.Threading.Thread.Sleep(500);
						}
						catch (Exception e)	{} 
						if ( !m_EndOfThread	)		 				
							continue ;
						break;
					}
					for (int i=0;i<str.Length;i++) 
					{
						// Play blocks until the clip ends or PlayClip's 60-second wait runs out;
						// its result is ignored, so a file that fails is skipped and the next one
						// plays.
						Play(str[i]);
					}
					try
					{
						if ( m_EndOfThread )
							break;
						System.Threading.Thread.Sleep(1000);		// leave room to other threads take over
					} 
					catch (Exception e) {}
					if ( m_EndOfThread )
						break;
				}
			}
			catch( System.IO.IOException)
			{
				try
				{
					// An IOException ends the loop, and the thread then aborts itself.
					System.Threading.Thread.CurrentThread.Abort();
				}
				catch( System.Security.SecurityException )
				{
				}
				catch( System.Threading.ThreadStateException )
				{
				}
			}
			catch( System.ObjectDisposedException ) 
			{
				// Clearing the reference lets a later start() create a new thread.
				if ( thisThread != null) 
					thisThread = null;
			}
			catch( Exception e) 
			{
			}
		}

		public void stop() 
		{
			// The flag ends the loop at its next check, and Abort interrupts the thread even
			// during a sleep or a clip; clearing thisThread lets start() create a fresh thread.
			m_EndOfThread = true ; 
			if ( thisThread != null)
			{
				try					
				{
					thisThread.Abort();
				}
				catch (Exception e) {}
			}
			thisThread = null;
		}

		private String getSoundType() 
		{
			if ( soundType == null ) 
				soundType = "Female";
			return soundType;
		}

		private String getSoundLangauge() 
		{
			if ( soundLang == null ) 
				soundLang = "German";
			return soundLang;
		}

		/// <summary>
		/// The language is the user's pending choice, or else the saved setting. Unless isOverride
		/// is set, the download is skipped when the sounds directory already holds 001.mp3 or
		/// 001.amr. The URL is SoundsURL + device id + "/" + language + "/" + TAR_NAME.
		/// </summary>
		public void loadTarSounds(  Boolean isOverride ) 
		{
			dataManager.setIsLoadSoundTar( true, 0);

			string soundsURL;

			//   if soundsLanguageThatTheUserChoose has value so use it
			string soundsLanguageThatTheUserChoose =  dataManager.getSoundLanguageThatTheUserChoose();

			if( soundsLanguageThatTheUserChoose ==  null)
				soundsLanguageThatTheUserChoose = dataManager.userSettings.SoundLanguage;


			if	(isOverride ==  false )
			{
				if( StorageManager.getInstance().isSoundsDirectoryNonEmpty(Consts.SOUNDS_DIR, "001.mp3")  ||
					StorageManager.getInstance().isSoundsDirectoryNonEmpty(Consts.SOUNDS_DIR, "001.amr") )
				{
					dataManager.notifySoundStatusMessageDisplay( Consts.SOUND_FILE_ALREADY_EXIST);
					return;
				}
			}

			soundsURL =  dataManager.userSettings.SoundsURL;

			if(soundsURL != null )
				soundsURL = soundsURL + Version.getDeviceId()    +"/" + soundsLanguageThatTheUserChoose +"/" ;

			
			if( soundsURL == null || soundsURL.Equals("") )
			{
				dataManager.notifySoundStatusMessageDisplay( Consts.SOUND_FILE_ALREADY_EXIST);
				return;
			}

			soundsURL = soundsURL +  TAR_NAME;
			// The download completes asynchronously, and the stream overload of handleResponse
			// treats every type other than the two ad types as a sound archive.
			loadFileFromServer(soundsURL, LLPManager.SOUNDS_ARCHIVE);
		}


		public void  loadFileFromServer(String url, byte type) 
		{
			dataManager.addNewAudioRequest(url, type);
		}


		/// <summary>
		/// Handles byte-array responses for sponsorship audio and video only; null or empty data
		/// and all other message types are ignored.
		/// </summary>
		public void handleResponse(byte msgType, byte[] data, String originalURL)
		{
			if (msgType == LLPManager.SPONSOR_AUDIO) 
			{
				if( data == null ||  data.Length == 0) 
					return;

				com.renvavo.amaze.storage.StorageManager.getInstance().saveSponsorshipSound_Video(LLPManager.Response.SPONSOR_AUDIO_READY, originalURL, data);
				
				return;
			}
			else if (msgType == LLPManager.SPONSOR_VIDEO) 
			{
				if( data == null ||  data.Length == 0) 
					return;

				com.renvavo.amaze.storage.StorageManager.getInstance().saveSponsorshipSound_Video(LLPManager.Response.SPONSOR_VIDEO_READY, originalURL, data);
				return;
			}
		}
		
		public void handleResponse(byte msgType, Stream responseStream, int contentLength, String originalURL)
		{
			// The ad's local file name is looked up by URL. If none is known, the stream is left
			// unread and nothing is reported. Otherwise the name returned by saveAdFile is sent to
			// the data manager as a single ResourceItem.
			if (msgType == LLPManager.ADS_AUDIO || msgType == LLPManager.ADS_VIDEO) 
			{

				if( responseStream == null  )
				{
					 return;
				}
				
				String adFileName = dataManager.getAdvertisementManager().getVideoAudioFileNameByURL( originalURL, msgType == LLPManager.ADS_AUDIO );

				if( adFileName != null)
				{
					adFileName = com.renvavo.amaze.storage.StorageManager.getInstance().saveAdFile(responseStream, contentLength, adFileName);
					ParsedResponse res = new ParsedResponse(LLPManager.Response.ADS_VIDEO_AUDIO_READY);
					res.SetParsedResponse( new ResourceItem[] {new ResourceItem( adFileName, 0)}, null );
					dataManager.commNotify( new ParsedResponse[1] {res}, -1);
				}

				return;
			}

			// Every non-ad response reaching this point is treated as the sound TAR, so a missing
			// stream is reported as a failed download.
			if (responseStream == null ) 
			{
				soundSequenceFinish( false);
				return;
			}

			try
			{
				// The whole archive is extracted into the sounds directory, and success is
				// reported only after extraction finishes; any exception reports failure instead.
				using(  TarArchive tarArchive = TarArchive.CreateInputTarArchive(responseStream) )
				{
					tarArchive.ExtractContents( Consts.SOUNDS_DIR);

						tarArchive.Close();

					soundSequenceFinish( true);
				}
			} 
			catch (Exception e) 
			{
				soundSequenceFinish( false);
			}
		}

		//! get current playing file
		public int getCurrentSoundFile() 
		{
			return currentSoundFile;
		}

   		//! set current playing file
		public void setCurrentSoundFile(int currentSoundFile) 
		{
			this.currentSoundFile = currentSoundFile;
		}

		/// <summary>
		/// On failure a status message is shown. On success the pending language choice is copied
		/// into the user settings and a language-change message is shown; success with no pending
		/// choice shows nothing.
		/// </summary>
		public void soundSequenceFinish( bool success)
		{
			if( success == false )
			{
				dataManager.notifySoundStatusMessageDisplay( 35);
				return;
			}

			if( success  == true && dataManager.getSoundLanguageThatTheUserChoose() != null )
			{
					dataManager.userSettings.SoundLanguage =   dataManager.getSoundLanguageThatTheUserChoose();
					dataManager.notifySoundStatusMessageDisplay( Consts.SOUND_LANGUAGE_IS_CHANGED);
			}
		}

      //! Handles
      private IGraphBuilder graphBuilder = null;
      private IMediaControl mediaCtrl = null;
      private IMediaEvent mediaEvent = null;
      private IBasicAudio basicAudio = null;

      //! clip file name
      private string clipFile = null;

      //! clip type
      private ClipType clipType = ClipType.None;


      //--------------------------------------------------------------------
      //! This method should only be used once for both audio and video
      //! clips
      //--------------------------------------------------------------------
      public void SetVolume( int nVolume )
      {
         // Works only while PlayClip has a graph open. The value passed in is replaced by the
         // current volume read from the graph. Any level other than silent is saved and muted, and
         // silent restores the saved level. Example: at -2000 the first call saves -2000 and sets
         // -10000, and the next call restores -2000.
         if (( graphBuilder == null ) || ( this.basicAudio == null ))
            return;
			
			int hr;

			hr = this.basicAudio.get_Volume( out nVolume);

         if ( hr != 0 )
            return;

			if ( nVolume != VOLUME_SHAPE_SILENT) 
			{
			   savedVolume = nVolume;
			   nVolume = VOLUME_SHAPE_SILENT;
			} 
			else
			   nVolume = savedVolume ;

         hr = this.basicAudio.put_Volume( nVolume );
      }

      //--------------------------------------------------------------------
      //! Call to start playing a clip
      //--------------------------------------------------------------------
		private bool Play( string fullFileName)
		{
		   // An empty name is rejected before any graph is built.
		   if ( StringUtils.isEmpty( fullFileName))
				return false;

         this.clipFile = fullFileName;
         return this.PlayClip();
      }

      //--------------------------------------------------------------------
      //! Closes interfaces and releases resources
      //--------------------------------------------------------------------
      private void Stop()
      {
         this.clipFile = null;
         this.clipType = ClipType.None;
         CloseInterfaces();
      }


      //--------------------------------------------------------------------
      // Releases interfaces and releases resources
      //--------------------------------------------------------------------
      public void ReleaseInterfaces()
      {
         this.clipFile = null;
         CloseInterfaces();
      }


      //--------------------------------------------------------------------
      //! Start the media to play
      //--------------------------------------------------------------------
      private bool PlayClip()
      {
         try
         {
            // Any graph left from an earlier clip is released first, so each clip gets a new
            // graph.
            if ( !CloseInterfaces())
               return false;

            if ( !this.GetInterfaces())
               return false;

            //!without that, audio files do not work!!!

	            CheckClipType();

            // A file whose graph offers no IBasicAudio is not played.
            if ( this.clipType == ClipType.None)
               return false;

			int hr = this.mediaCtrl.Run();

			int nEvCode = 0;
	      // Waits at most 60000 ms. A longer clip is cut off when CloseInterfaces stops the graph
	      // on the next line.
	      this.mediaEvent.WaitForCompletion( 60000, out nEvCode );

            this.CloseInterfaces();

			// The previous sponsorship file is deleted only after the graph has been closed.
			if (dataManager.previousSponsorshipSoundURLToBeDeleted != null)
			{
				StorageManager.getInstance().deleteSponsorshipAudioVideo(dataManager.previousSponsorshipSoundURLToBeDeleted);
				dataManager.previousSponsorshipSoundURLToBeDeleted = null;
			}

			// Run returns an HRESULT, and any non-negative value counts as success; an exception
			// anywhere in the method returns false.
			return hr >= 0;
         }
         catch ( System.Exception ex)
         {
            return false;
         }
      }


      //--------------------------------------------------------------------
      //! Get interpraces
      //--------------------------------------------------------------------
      private bool GetInterfaces()
      {
			bool retVal;

			Type comType = null;
			object comObj = null;
			try 
			{
					comType = typeof( FilterGraph );	// managed stand-in: COM activation of Clsid.FilterGraph aborts Mono
					if ( comType == null)
						throw new NotSupportedException( "DirectX (8.1 or higher) not installed?" );

					// RenderFile builds the graph for the clip; a negative HRESULT is turned into
					// an exception, and the catch below turns that into false.
					comObj = Activator.CreateInstance( comType );
					this.graphBuilder = (IGraphBuilder) comObj;

					comObj = null;

               int hr = this.graphBuilder.RenderFile( this.clipFile, null );
               if ( hr < 0)
						Marshal.ThrowExceptionForHR( hr );

				   // The same graph object is cast to each interface; IBasicAudio uses "as", so it
				   // is null when the graph lacks audio, which CheckClipType relies on.
				   this.mediaCtrl = (IMediaControl) this.graphBuilder;
				   this.mediaEvent = (IMediaEvent) this.graphBuilder;
				   this.basicAudio = this.graphBuilder as IBasicAudio;

					retVal = true;
			} 
			catch ( System.Exception ex )
			{
				retVal = false;
			}
			finally 
			{
				// comObj is cleared right after the cast to IGraphBuilder, so this release runs
				// only when the cast fails.
				if ( comObj != null )
				{
					if ( Marshal.IsComObject( comObj ) ) Marshal.ReleaseComObject( comObj ); 
					comObj = null;
				}
			}

		return retVal;
      }

      //--------------------------------------------------------------------
      //! Check clip type
      //--------------------------------------------------------------------
      private void CheckClipType()
      {
		  // Any graph that exposes IBasicAudio is classed as AudioVideo.
		  if (this.basicAudio == null)
         {
            this.clipType = ClipType.None;
            return;
         }

            this.clipType = ClipType.AudioVideo;
      }

      //--------------------------------------------------------------------
      //! Closes the open end
      //--------------------------------------------------------------------
      private bool CloseInterfaces()
      {
         // The graph is stopped before it is released; an exception returns false, which makes
         // PlayClip give up on the clip.
         try
         {
            // STOP the clip
            if ( this.mediaCtrl != null )
            {
               this.mediaCtrl.StopWhenReady();
               this.mediaCtrl = null;
               this.mediaEvent = null;
            }

            this.basicAudio = null;

            // Clean up
            if ( this.graphBuilder != null)
            {
               // ReleaseComObject is called only on real COM objects, and the field is then
               // cleared so the next clip builds its own graph.
               if ( Marshal.IsComObject( this.graphBuilder ) ) Marshal.ReleaseComObject( this.graphBuilder );
               this.graphBuilder = null;
            }
         }
         catch( System.Exception ex )
         {
            return false;
         }

       return true;

    }

	}
}
