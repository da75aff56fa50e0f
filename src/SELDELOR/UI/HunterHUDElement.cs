/*
 * Drives one hunter icon. Awake hides it, Show activates it with a colour and triggers the Obtain
 * animation, and Hide deactivates it and resets the distance to None. SetHunterDistance acts only
 * on a real change: it posts a near-in sound for Near and a near-out sound for anything else,
 * recolours the image and retriggers Obtain. Show leaves the distance at None, so the first
 * SetHunterDistance after showing always counts as a change, and a Far result plays the near-out
 * sound.
 */
namespace SELDELOR.UI
{
	using UnityEngine;
	using UnityEngine.UI;

    public class HunterHUDElement : MonoBehaviour
    {
	    public enum HunterDistance
	    {
		    None,
		    Far,
		    Near
		}

        private const string animatorParamObtain = "Obtain";

        private Animator animator;
        private Image hunterImage;

        private HunterDistance currentHunterDistance = HunterDistance.Far;

        public HunterDistance CurrentHunterDistance
        {
            get { return this.currentHunterDistance; }
        }

        private void Awake()
        {
            this.animator = GetComponent<Animator>();
            this.hunterImage = GetComponent<Image>();
            this.Hide();
        }

        public void Show(Color shownColour)
        {
            // Without an Image, Show does not activate the object and only triggers the animation.
            if (this.hunterImage != null)
            {
                this.gameObject.SetActive(true);
                this.hunterImage.color = shownColour;
            }

            if (this.animator != null)
            {
                this.animator.SetTrigger(HunterHUDElement.animatorParamObtain);
            }
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
            this.currentHunterDistance = HunterDistance.None;
        }

        public void SetHunterDistance(HunterDistance distance, Color colour)
        {
            if (this.CurrentHunterDistance != distance)
            {
                this.currentHunterDistance = distance;

                if (distance == HunterDistance.Near)
                {
                    AkSoundEngine.PostEvent(AK.EVENTS.PLAY_HUNTERNEARBYIN, this.gameObject);
                }
                else
                {
                    AkSoundEngine.PostEvent(AK.EVENTS.PLAY_HUNTERNEARBYOUT, this.gameObject);
                }

                this.hunterImage.color = colour;

                if (this.animator != null)
                {
                    this.animator.SetTrigger(HunterHUDElement.animatorParamObtain);
                }
            }
        }
    }
}
