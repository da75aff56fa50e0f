/*
 * A persistent singleton that starts and stops menu and in-game music by posting sound events on
 * its game object. One flag per track stops a second play event from being posted while that track
 * is marked as playing.
 */
using UnityEngine;
using SELDELOR.Utils;

namespace SELDELOR.Audio
{
    public class AudioMusicManager : Singleton<AudioMusicManager>
    {
		public static bool debug = false;
		
		private bool isPlayingMenuMusic 	= false;
		private bool isPlayingInGameMusic 	= false;
        
        #region Constructor

        private void Awake()
        {
            // Keeps this object across scene loads, so the flags stay in step with music that is
            // still playing.
            DontDestroyOnLoad(this);
        }
        
        #endregion Constructor

		#region Public Methods

		public void PlayMenuMusic()
		{
			if (debug) DebugLog.Log(this, "PlayMenuMusic");

			if (!isPlayingMenuMusic)
			{
				AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MENUMUSIC, gameObject);
				isPlayingMenuMusic = true;
			}
			else
			{
				if (debug) DebugLog.Log(this, "PlayMenuMusic - Already Playing Menu Music");
			}
		}

		public void StopMenuMusic()
		{
			if (debug) DebugLog.Log(this, "StopMenuMusic");
			
			// Stop always posts and clears the flag, even if play was never posted, so the next
			// Play call starts the track again.
			AkSoundEngine.PostEvent(AK.EVENTS.STOP_MENUMUSIC, gameObject);
			isPlayingMenuMusic = false;
		}

		public void PlayInGameMusic()
		{
			if (debug) DebugLog.Log(this, "PlayInGameMusic");

			if (!isPlayingInGameMusic)
			{
				AkSoundEngine.PostEvent(AK.EVENTS.PLAY_INGAMEMUSIC, gameObject);
				isPlayingInGameMusic = true;
			}
			else
			{
				if (debug) DebugLog.Log(this, "PlayInGameMusic - Already Playing In-Game Music");
			}
		}

		public void StopInGameMusic()
		{
			if (debug) DebugLog.Log(this, "StopInGameMusic");
			
			AkSoundEngine.PostEvent(AK.EVENTS.STOP_INGAMEMUSIC, gameObject);
			isPlayingInGameMusic = false;
		}
        #endregion Public Methods
    }
}
