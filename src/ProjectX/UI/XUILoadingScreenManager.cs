/*
 * Shows a loading screen picked by LevelType, optionally arms a timeout, and acts once the base
 * manager finishes a fade. StartUILoadingScreen looks up the item in the data asset, restarts the
 * timeout coroutine, and passes the item to the base overload. After a fade to full or a
 * transition, TransitionComplete loads the level's asset bundle and sound banks. For basic screens
 * it instead returns to the main menu or reloads the front-end UI scenes. The timeout is cancelled
 * when the screen starts fading out; if it fires first, LoadingFailed resets the level and shuts
 * the network down.
 */
using System;
using System.Collections;
using SELDELOR.UI;
using SELDELOR.Utils;
using SELDELOR.Audio;
using UnityEngine;
using ProjectX.Levels;
using ProjectX.Networking;
using UnityEngine.SceneManagement;
using SELDELOR.UI.SceneManagement;

namespace ProjectX.UI
{
	[Serializable]
	public class XUILoadingScreenLevelDataItem : SELDELOR.UI.UILoadingScreenAbstractDataItem
	{
		public LevelType type;
	}

	[CreateAssetMenu(fileName = "XUILoadingScreenLevelData", menuName = "ProjectX/XUILoadingScreenManager/XUILoadingScreenLevelData", order = 1)]
	public class XUILoadingScreenLevelData : UILoadingScreenAbstractData<XUILoadingScreenLevelDataItem>
	{
	}

	public class XUILoadingScreenManager : UILoadingScreenManager<XUILoadingScreenManager>
	{
		[SerializeField]
		private XUILoadingScreenLevelData levelData;

		Coroutine loadTimeout;

		public void StartUILoadingScreen(LevelType type, bool useTimeOut = true)
		{
			if(debug) DebugLog.Log(this, string.Format("XUILoadingScreenManager::StartUILoadingScreen : {0}", type.ToString()));

			if (levelData == null)
			{
				DebugLog.Log(this,"XUILoadingScreenManager::StartUILoadingScreen - levelData is null."); 
				return;
			}

			// Find returns the first item with this type, so any later duplicate of that type in
			// the asset is never used.
			XUILoadingScreenLevelDataItem data = levelData.data.Find(x => x.type == type);
			if (data == null)
			{
				DebugLog.Log(this, string.Format("XUILoadingScreenManager::StartUILoadingScreen - no data could be found for LevelType {0}.", type.ToString()));
				return;
			}

			if (useTimeOut)
			{
				// Stopping the previous timer keeps repeated calls from stacking timeouts, so only
				// the newest one can fail the load.
				if (loadTimeout != null)
				{
					StopCoroutine(loadTimeout);
				}
				loadTimeout = StartCoroutine(WaitForTimeOut(LevelManager.Instance.MaxLoadingScreenTime));
			}

			StartUILoadingScreen(data);
		}

		private IEnumerator WaitForTimeOut(float timeTillTimeOut)
		{
			yield return new WaitForSeconds(timeTillTimeOut);

			// Cleared before LoadingFailed so that no pending timer is seen afterwards.
			loadTimeout = null;

			LoadingFailed();
		}

		private void LoadingFailed()
		{

			// True when the network has already been shut down or is not active. Only in that case
			// does this method load the offline scene itself, and it passes the negation as
			// ShutDownNetwork's first argument.
			bool wasReallyConnected = UNetManager.hasShutdownNetwork || !UNetManager.Instance.isNetworkActive;

			if (wasReallyConnected)
			{
				SceneManager.LoadScene(UNetManager.Instance.offlineScene);
			}

			LevelManager.Instance.Reset();
			UNetManager.Instance.ShutDownNetwork(!wasReallyConnected, false);
		}

		protected override void FinishedFadeAlphaToFull()
		{
			if (debug) DebugLog.Log(this, string.Format("XUILoadingScreenManager::FinishedFadeAlphaToFull : {0}", CurrentLoadingScreen.titleText));

			base.FinishedFadeAlphaToFull();

			TransitionComplete();
		}

		protected override void FinishedTransitionToNew()
		{
			if (debug) DebugLog.Log(this, string.Format("XUILoadingScreenManager::FinishedTransitionToNew : {0}", CurrentLoadingScreen.titleText));

			base.FinishedTransitionToNew();

			TransitionComplete();
		}

		private void TransitionComplete()
		{
			if (debug) DebugLog.Log(this, string.Format("XUILoadingScreenManager::TransitionComplete : {0}", CurrentLoadingScreen.titleText));

			// The current screen may be a level item or a basic item, and the as casts pick the
			// branch; an item of any other type does nothing here.
			var levelItem = CurrentLoadingScreen as XUILoadingScreenLevelDataItem;
			if (levelItem != null)
			{
				LevelManager.Instance.LoadLevelAssetBundle(levelItem.type);
				AudioManager.Instance.LoadCommonSoundBanks();
			}
			else
			{
				var basicItem = CurrentLoadingScreen as UILoadingScreenBasicDataItem;
				if (basicItem != null)
				{
					if (basicItem.type == UILoadingScreenBasicType.MainMenu)
					{
						LevelManager.Instance.SetNextLevel(LevelType.None);
						UNetManager.Instance.ShutDownNetwork(false);
						AudioManager.Instance.UnloadCommonSoundBanks();
					}
					else if (basicItem.type == UILoadingScreenBasicType.Loading)
					{
						UISceneManager.Instance.StopUISceneGroup();
						UISceneManager.Instance.LoadUIScenesAssetBundles("ui_frontend.ab", "ui_frontendgroup.ab", true);
					}
				}
			}
		}

		protected override void StartedFadeAlphaToNone()
		{
			base.StartedFadeAlphaToNone();

			// Once fading out begins, the pending timer is stopped so it can no longer call
			// LoadingFailed.
			if (loadTimeout != null)
			{
				StopCoroutine(loadTimeout);
				loadTimeout = null;
			}
		}
	}
}
