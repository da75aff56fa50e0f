using UnityEngine;

namespace SELDELOR.UI
{
	/// <summary>
	/// Class that handles animation events for a UIMessagePanel object
	/// </summary>

	public class UIAnimatedPanel : MonoBehaviour
	{
		/// <summary>
		/// Parameter hashes are computed once and shared by every panel. They must match the
		/// animator controller's parameter names exactly.
		/// </summary>
		static private int shownAnimatorBool = Animator.StringToHash("Shown");
		static private int hideAnimatorTrigger = Animator.StringToHash("Hide");
		static private int toggleAnimatorTrigger = Animator.StringToHash("NextAnimate");
		public static bool debug = false;

		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		public uint showMessageSound;
		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		public uint toggleMessageSound;
		[InspectorDropdown(typeof(uint), typeof(AK.EVENTS))]
		public uint hideMessageSound;

		private Animator animator;
		private ParticleSystem particles;
		private UIMessagePanel parentPanel;
		[SerializeField]
		private string hiddenStateName = "HiddenAnimation";
		private int hiddenStateNameHash;

		/// <summary>
		/// The hidden state hash is taken here, so a change to hiddenStateName after Awake has no
		/// effect.
		/// </summary>
		void Awake()
		{
			// get our animator
			animator = GetComponentInChildren<Animator>();
			if (animator == null)
			{
				Debug.LogError("UIMessagePanel::Awake - no Animator component on the message panel!");
			}

			// get our particles
			particles = GetComponentInChildren<ParticleSystem>();
			hiddenStateNameHash = Animator.StringToHash(hiddenStateName);
		}

		public void Init(UIMessagePanel panel)
		{
			parentPanel = panel;
		}

		/// <summary>
		/// Forwards animation events to the owning panel. Events that arrive before Init, or with
		/// no panel set, are dropped.
		/// </summary>
		public void OnAnimationEvent(string eventName)
		{
			if(parentPanel != null)
			{
				parentPanel.OnAnimationEvent(eventName);
			}
		}

		/// <summary>
		/// Clears Shown and also fires the Hide trigger, but plays no sound. HideAnimate clears
		/// Shown only and plays the hide sound.
		/// </summary>
		public void Hide()
		{
			if(animator == null)
			{
				Debug.LogError("UIMessagePanel::HideMessagePanel - animator is null; cannot proceed.");
				return;
			}

			animator.SetBool(shownAnimatorBool, false);
			animator.SetTrigger(hideAnimatorTrigger);
		}

		public void HideAnimate()
		{
			// Ensure our animator is valid
			if (animator == null)
			{
				Debug.LogError("UIMessagePanel::HideMessagePanel - animator is null; cannot proceed.");
				return;
			}

			animator.SetBool(shownAnimatorBool, false);

			// Play sound if we have one set
			if (hideMessageSound != 0 && hideMessageSound != AK.EVENTS._TEMPLATE)
			{
				AkSoundEngine.PostEvent(hideMessageSound, gameObject);
			}
		}

		public void ShowAnimate()
		{
			// Ensure our animator is valid
			if (animator == null)
			{
				Debug.LogError("UIMessagePanel::HideMessagePanel - animator is null; cannot proceed.");
				return;
			}

			animator.SetBool(shownAnimatorBool, true);

			// Play sound if we have one set
			if (showMessageSound != 0  && showMessageSound != AK.EVENTS._TEMPLATE)
			{
				AkSoundEngine.PostEvent(showMessageSound, gameObject);
			} 
		}

		public bool GetShown()
		{
			// Ensure our animator is valid
			if (animator == null)
			{
				Debug.LogError("UIMessagePanel::GetShown - animator is null; cannot proceed.");
				return false;
			}

			return animator.GetBool(shownAnimatorBool);
		}

		/// <summary>
		/// Check is the message panel is hidden
		/// Check the animator bool exists before trying to get current animator state to prevent system error
		/// </summary>
		/// <returns></returns>
		public bool isHidden()
		{
			// Ensure our animator is valid
			if (animator == null)
			{
				Debug.LogError("UIMessagePanel::isHidden - animator is null; cannot proceed.");
				return false;
			}

			// Make sure animator bool has been set first
			if (GetShown())
			{
				return false;
			}

			// Only layer 0 is checked, and only by short state name.
			return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == hiddenStateNameHash;
		}

		public void ToggleAnimate()
		{
			// Ensure our animator is valid
			if (animator == null)
			{
				Debug.LogError("UIMessagePanel::HideMessagePanel - animator is null; cannot proceed.");
				return;
			}

			// The trigger stays set until the animator consumes it, so repeated calls before then
			// collapse into one transition.
			animator.SetTrigger(toggleAnimatorTrigger);

			// Play sound if we have one set
			if (toggleMessageSound != 0 && toggleMessageSound != AK.EVENTS._TEMPLATE)
			{
				AkSoundEngine.PostEvent(toggleMessageSound, gameObject);
			} 
		}

		public void PlayParticles()
		{
			// A panel with no particle system is allowed. It is only logged when debug is on.
			if(particles != null)
			{
				particles.Play();
			}
			else if (debug)
			{
				Debug.LogFormat("UIMessagePanel::PlayParticles - no ParticleSystem component on message panel {0}", gameObject.name);
			}
		}
	}
}
