/*
 * Runs a storage action for a sponsorship audio or video item on its own lowest-priority thread:
 * action 1 deletes by URL, action 2 saves the data with its notification type, and any other value
 * does nothing.
 */
using System;
using System.Threading;

using com.renvavo.amaze.storage;
using com.renvavo.amaze.engine;

namespace com.renvavo.amaze.engine 
{
	class AudioVideoSaveDeleteThread 
	{
		private Thread thisThread;
		private String originalURL;
		private byte[] data;
		private Int32 threadAction;
		
		private LLPManager.Response notificationType;

		public AudioVideoSaveDeleteThread(Int32 threadAction, LLPManager.Response notificationType, String originalURL, byte[] data) 
		{
			this.notificationType = notificationType;
			this.threadAction = threadAction;
			this.originalURL = originalURL;
			this.data = data;
		}

		/// <summary>
		/// Leaves notificationType and data unset, so it suits only the delete action 1.
		/// </summary>
		public AudioVideoSaveDeleteThread(Int32 threadAction, String originalURL) {
			this.threadAction = threadAction;
			this.originalURL = originalURL;
		}

		public void start() 
		{
			ThreadStart task = new ThreadStart(run);
			thisThread = new Thread(task);
			thisThread.Priority = ThreadPriority.Lowest;
			try 
			{
				// A failure to start is ignored, and the action then never runs.
				thisThread.Start();
			} 
			catch (Exception) 
			{
			}
		}

		private void run() 
		{
			if (threadAction == 1) 
			{
				StorageManager.getInstance().deleteSponsorshipAudioVideoInThread(originalURL);
			} 
			else if (threadAction == 2) 
			{
				StorageManager.getInstance().saveSponsorshipSound_VideoInThread(notificationType, originalURL, data);
			}
		}
	}

}
