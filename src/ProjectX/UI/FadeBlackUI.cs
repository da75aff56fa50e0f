/*
 * Fades a full-screen Image between black and clear, driven by the FadeUI timer. A fade down takes
 * the image from clear to black, and a fade up takes it from black to clear; each frame maps the
 * base class's 0-to-1 progress onto the colour. Requests and resets arrive as events that carry a
 * FadeID, and each handler acts only when that ID matches this component's own fadeID.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using EventHandler = Opsive.ThirdPersonController.EventHandler;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using SELDELOR.UI.SceneManagement;

namespace ProjectX.UI
{
	public class FadeBlackUI : FadeUI
	{
		public Image FadeImg;

		protected override void OnEnable()
		{
			base.OnEnable ();
			// The handlers are added on enable and removed on disable with the same delegates, so
			// a disabled fader ignores fade events.
			EventHandler.RegisterEvent<float, FadeID>( Events.GetEventIDString(EventID.FadeUIUp), StartFadeUp);
			EventHandler.RegisterEvent<float, FadeID>( Events.GetEventIDString(EventID.FadeUIDown), StartFadeDown);
			EventHandler.RegisterEvent<FadeID>( Events.GetEventIDString(EventID.FadeUIReset), Reset);

			UISceneManager.UISceneGroupFinishedLoading += OnUISceneGroupFinishedLoading;

			// Each enable starts from a hidden image and an idle timer, which discards any fade
			// that was running when the object was disabled.
			Reset(fadeID);
		}
		protected override void OnDisable()
		{
			base.OnDisable ();
			EventHandler.UnregisterEvent<float, FadeID>( Events.GetEventIDString(EventID.FadeUIUp), StartFadeUp);
			EventHandler.UnregisterEvent<float, FadeID>( Events.GetEventIDString(EventID.FadeUIDown), StartFadeDown);
			EventHandler.UnregisterEvent<FadeID>( Events.GetEventIDString(EventID.FadeUIReset), Reset);

			UISceneManager.UISceneGroupFinishedLoading -= OnUISceneGroupFinishedLoading;
		}

		/// <summary>
		/// The reset uses FadeAll, so because of the ID match in Reset it affects only a fader
		/// whose own fadeID is FadeAll.
		/// </summary>
		private void OnUISceneGroupFinishedLoading( string sceneABName)
		{
			Reset (FadeID.FadeAll);
		}

		protected override void Reset (FadeID fade = FadeID.FadeAll)
		{
			if (fade == this.fadeID)
			{
				base.Reset(fade);
				if( FadeImg != null)
				{
					FadeImg.color = Color.clear;
					FadeImg.enabled = false;
				}
			}
		}

		protected override void FadeUp()
		{
			if( FadeImg != null)
			{
				base.FadeUp ();
				// Progress 0 gives black and 1 gives clear; for example, at 0.25 the image is
				// black at alpha 0.75.
				FadeImg.color = Color.Lerp( Color.black, Color.clear, CurrentFadeTime);
				if( debug)
				{
					SELDELOR.Utils.DebugLog.Log( this, string.Format("FadeBlackUI - Fading Up - Col: {0}, Time: {1}", FadeImg.color.ToString(), CurrentFadeTime));
				}
			}
		}

		protected override void FadeDown ()
		{
			if( FadeImg != null)
			{
				base.FadeDown ();
				FadeImg.color = Color.Lerp( Color.clear, Color.black, CurrentFadeTime);
				if( debug)
				{
					SELDELOR.Utils.DebugLog.Log( this, string.Format("FadeBlackUI - Fading Down - Col: {0}, Time: {1}", FadeImg.color.ToString(), CurrentFadeTime));
				}
			}
		}

		/// <summary>
		/// The image starts clear and is enabled so the black shows as progress rises; with no
		/// image the request returns before the base state changes, so the fader stays idle.
		/// </summary>
		protected override void StartFadeDown(float time = defaultFadeTime, FadeID fade = FadeID.FadeAll)
		{
			if( fadeID == fade)
			{
				if( FadeImg == null)
				{
					Debug.LogWarning("FadeBlackUI - Fade Image not Set!!");
					return;
				}
				base.StartFadeDown(time, fade);
				FadeImg.color = Color.clear;
				FadeImg.enabled = true;
			}
		}

		protected override void StartFadeUp(float time = defaultFadeTime, FadeID fade = FadeID.FadeAll)
		{
			if( fadeID == fade)
			{
				if( FadeImg == null)
				{
					Debug.LogWarning("FadeBlackUI - Fade Image not Set!!");
					return;
				}
				base.StartFadeUp(time, fade);
				FadeImg.color = Color.black;
				FadeImg.enabled = true;
			}
		}

		/// <summary>
		/// After the state goes idle the image stays black and enabled, so the screen stays covered
		/// until a fade up or a reset.
		/// </summary>
		protected override void FinishFadeDown()
		{
			base.FinishFadeDown ();
			FadeImg.color = Color.black;
		}

		/// <summary>
		/// The base call resets through the overridden Reset, which hides the image, before the
		/// network manager, if there is one, is told the fade into the game is over.
		/// </summary>
		protected override void FinishFadeUp()
		{
			base.FinishFadeUp ();
			if( ProjectX.Networking.UINetworkManager.Instance != null)
			{
				ProjectX.Networking.UINetworkManager.Instance.SetFadingIntoGame( false);
			}
		}
	} // class FadeBlackUI
} // namespace ProjectX.UI
