/*
 * A singleton that loads and unloads a configured list of sound banks by name through the sound
 * engine, one call per bank, and logs each bank that does not report success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SELDELOR.Utils;

namespace SELDELOR.Audio
{
	public class AudioManager : Singleton<AudioManager>
	{
		[SerializeField]
		private List<string>	commonSoundBanks;
		private bool			soundBanksLoaded;
		
		public void LoadCommonSoundBanks()
		{
			if (!soundBanksLoaded)
			{
				// The flag is set before the loop, so after a partial failure a repeated Load does
				// nothing, while Unload still tries every bank; each call is a no-op until the
				// opposite call has run.
				soundBanksLoaded = true;
				for (int i = 0; i < commonSoundBanks.Count; ++i)
				{
                    uint bankID;
                    AKRESULT res = AkSoundEngine.LoadBank(commonSoundBanks[i], AkSoundEngine.AK_DEFAULT_POOL_ID, out bankID);
                    if(res != AKRESULT.AK_Success)
                    {
                        Debug.LogErrorFormat("AudioManager.LoadCommonSoundBanks() unable to load {0}", commonSoundBanks[i]);
                    }
				}
			}
		}
		
		public void UnloadCommonSoundBanks()
		{
			if (soundBanksLoaded)
			{
				soundBanksLoaded = false;
				for (int i = 0; i < commonSoundBanks.Count; ++i)
				{
                    AKRESULT res = AkSoundEngine.UnloadBank(commonSoundBanks[i], IntPtr.Zero);
                    if(res != AKRESULT.AK_Success)
                    {
                        Debug.LogErrorFormat("AudioManager.LoadCommonSoundBanks() unable to unload {0}", commonSoundBanks[i]);
                    }
				}
			}
		}
	}
}
