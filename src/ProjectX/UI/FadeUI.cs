/*
 * Runs a per-frame fade timer whose progress subclasses turn into visuals. A StartFade call sets
 * the direction and duration, Update advances progress from 0 to 1, and once progress reaches 1
 * the matching Finish method ends the fade. Reset returns the timer to idle with the default
 * duration.
 */
using UnityEngine;

using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using SELDELOR.Utils;

namespace ProjectX.UI
{
	public class FadeUI : MonoBehaviour
	{
		public static bool debug = false;

		 /// <summary>
		 /// When true, Awake keeps this object across scene loads.
		 /// </summary>
		 [SerializeField]
		private bool dontDestroyOnLoad = true;
		[SerializeField]
		protected FadeID fadeID = FadeID.FadeAll;
		protected const float defaultFadeTime = 1f;
		/// <summary>
		/// Seconds a fade takes; each frame progress grows by deltaTime divided by this value.
		/// </summary>
		private float fadeTime = defaultFadeTime;
		private FadeUIState fadeState = FadeUIState.FADE_STATE_NONE;

		private float currentFadeTime = 0f;
		public bool IsFading {get{return fadeState!=FadeUIState.FADE_STATE_NONE;}}

		protected float CurrentFadeTime {get {return currentFadeTime;}}


		/// <summary>
		/// Init calls the virtual Reset, so a subclass's Reset also runs here, before OnEnable.
		/// </summary>
		private void Awake()
		{
			Init ();
			if( dontDestroyOnLoad)
			{
				DontDestroyOnLoad( this);
			}
	
		}

		protected virtual void Init()
		{
			Reset (fadeID);
		}

		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		protected virtual void Reset( FadeID fade)
		{
			if( debug)
				DebugLog.Log( this, "FadeUI - Reset");
			fadeState = FadeUIState.FADE_STATE_NONE;
			fadeTime = defaultFadeTime;
			currentFadeTime = 0f;		// valid range is actually 0 to 1..
		}

		private void Update()
		{
			UpdateFading();
		}

		private void UpdateFading()
		{
			if( fadeState == FadeUIState.FADE_STATE_DOWN)
			{
				UpdateFadingDown();
			}
			else if( fadeState == FadeUIState.FADE_STATE_UP)
			{
				UpdateFadingUp();
			}
		}

		protected virtual void FadeUp()
		{
			// With fadeTime 2 and deltaTime 0.5, progress rises 0.25 per frame and reaches 1 on
			// the fourth frame; with a positive deltaTime, a time of zero gives an infinite step
			// that the clamp turns into 1 at once.
			currentFadeTime += Time.deltaTime/fadeTime;
			currentFadeTime = Mathf.Clamp( currentFadeTime, 0f, 1f);
			if( debug)
				DebugLog.Log( this, string.Format("FadeUI - Fade Up - Cur Fade Time: {0}", currentFadeTime));
		}

		protected virtual void FadeDown()
		{
			currentFadeTime += Time.deltaTime/fadeTime;
			currentFadeTime = Mathf.Clamp( currentFadeTime, 0f, 1f);
			if( debug)
				DebugLog.Log( this, string.Format("FadeUI - Fade Down - Cur Fade Time: {0}", currentFadeTime));
		}

		/// <summary>
		/// The fade argument is not read here; FadeBlackUI checks it before calling this method.
		/// </summary>
		protected virtual void StartFadeDown(float time = defaultFadeTime, FadeID fade = FadeID.FadeAll)
		{
			if( debug)
				DebugLog.Log( this, string.Format("FadeUI - Starting Fade Down - Time: {0}", time));
			fadeState = FadeUIState.FADE_STATE_DOWN;
			fadeTime = time;
			currentFadeTime = 0f;
		}

		/// <summary>
		/// The frame that brings progress to 1 still draws the full value, and Finish runs on the
		/// next frame's Update.
		/// </summary>
		private void UpdateFadingDown()
		{
			if( currentFadeTime < 1f)
			{
				FadeDown();
			}
			else
			{
				FinishFadeDown();
			}
		}
		/// <summary>
		/// A fade down ends by only going idle and leaves progress at 1, while FinishFadeUp runs a
		/// full Reset back to 0.
		/// </summary>
		protected virtual void FinishFadeDown()
		{
			if( debug)
				DebugLog.Log( this, "FadeUI - Finished Fade Down");
			fadeState = FadeUIState.FADE_STATE_NONE;
		}

		protected virtual void StartFadeUp(float time = defaultFadeTime, FadeID fade = FadeID.FadeAll)
		{
			if( debug)
				DebugLog.Log( this, string.Format("FadeUI - Starting Fade Up - Time: {0}", time));
			fadeState = FadeUIState.FADE_STATE_UP;
			fadeTime = time;
			currentFadeTime = 0f;
		}

		private void UpdateFadingUp()
		{
			if( currentFadeTime < 1f)
			{
				FadeUp();
			}
			else
			{
				FinishFadeUp();
			}
		}

		protected virtual void FinishFadeUp()
		{
			if( debug)
				DebugLog.Log( this, "FadeUI - Finished Fade Up");
			// Reset is virtual, so a subclass's Reset runs here too.
			this.Reset( fadeID);
		}
	} // class FadeUI
} // namespace ProjectX.UI
