// Stand-in for the DirectShow COM interop (com.directshow: the filter graph interfaces that
// AudioManager plays sound clips through on the phone). COM activation aborts the process under
// Mono, so AudioManager builds the managed FilterGraph below instead. It "plays" a clip by
// appending the clip's file name as one line to "played_sounds.txt" in the working directory,
// and playback completes at once. HRESULTs are kept: 0 is success, negative is failure.
using System;
using System.IO;

namespace com.directshow
{
    /// <summary>
    /// Whether the rendered clip has anything to play.
    /// </summary>
    public enum ClipType
    {
        None,
        AudioVideo
    }

    public interface IGraphBuilder
    {
        int RenderFile(string file, string playList);
    }

    public interface IMediaControl
    {
        int Run();

        int StopWhenReady();
    }

    public interface IMediaEvent
    {
        int WaitForCompletion(int msTimeout, out int evCode);
    }

    /// <summary>
    /// Volume in 1/100 dB: 0 is full volume, -10000 is silence.
    /// </summary>
    public interface IBasicAudio
    {
        int get_Volume(out int volume);

        int put_Volume(int volume);
    }

    /// <summary>
    /// A filter graph for one clip: RenderFile takes the clip, Run plays it.
    /// </summary>
    public class FilterGraph : IGraphBuilder, IMediaControl, IMediaEvent, IBasicAudio
    {
        /// <summary>
        /// Log of played clips, in the working directory.
        /// </summary>
        public const string PLAYED_LOG = "played_sounds.txt";

        /// <summary>
        /// VFW_E_NOT_FOUND: the file to render does not exist.
        /// </summary>
        public const int VFW_E_NOT_FOUND = unchecked((int)0x80040216);

        /// <summary>
        /// VFW_E_WRONG_STATE: Run without a rendered clip.
        /// </summary>
        public const int VFW_E_WRONG_STATE = unchecked((int)0x80040227);

        public const int EC_COMPLETE = 1;

        private static object playLock = new object();

        private string clipFile;
        private int volume;

        /// <summary>
        /// Takes the clip to play; fails when the file does not exist.
        /// </summary>
        public int RenderFile(string file, string playList)
        {
            if (!File.Exists(file))
            {
                return VFW_E_NOT_FOUND;
            }
            clipFile = file;
            return 0;
        }

        /// <summary>
        /// Plays the rendered clip: appends its file name to the played log.
        /// </summary>
        public int Run()
        {
            if (clipFile == null)
            {
                return VFW_E_WRONG_STATE;
            }
            lock (playLock)
            {
                File.AppendAllText(PLAYED_LOG, clipFile + "\n");
            }
            return 0;
        }

        public int StopWhenReady()
        {
            return 0;
        }

        /// <summary>
        /// Playing ends as soon as it starts, so this returns at once with EC_COMPLETE.
        /// </summary>
        public int WaitForCompletion(int msTimeout, out int evCode)
        {
            evCode = EC_COMPLETE;
            return 0;
        }

        public int get_Volume(out int volume)
        {
            volume = this.volume;
            return 0;
        }

        public int put_Volume(int volume)
        {
            this.volume = volume;
            return 0;
        }
    }
}
