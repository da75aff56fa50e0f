/*
 * Handlers for UI events that post main-menu sound events on this game object. The click handlers
 * play only for a left-button pointer event, so right and middle clicks and non-pointer event data
 * stay silent. Hover enter and exit always play, and the two switch methods set the Area switch on
 * this game object to a room.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectX.Audio
{
    public class AudioButtonEvents : MonoBehaviour
    {
        /// <summary>
        /// The null default lets it be bound where no event data is passed, and then it always
        /// plays; when data is passed it follows the same left-button rule as the other click
        /// handlers.
        /// </summary>
        public void OnGenericClick(BaseEventData eventData = null)
        {
            if(eventData == null)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUGENCLICK, gameObject);
            }
            else
            {
                // The as cast gives null for data that is not a PointerEventData, and the check
                // below treats that as no click.
                var p = eventData as PointerEventData;
                if(p != null && p.button == PointerEventData.InputButton.Left)
                {
                    AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUGENCLICK, gameObject);
                }
            }
        }

        public void OnPlayClick(BaseEventData eventData)
        {
            var p = eventData as PointerEventData;
            if(p != null && p.button == PointerEventData.InputButton.Left)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUPLAYGAME, gameObject);
            }
        }

        public void OnEnter()
        {
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUMOUSEON, gameObject);
        }

        public void OnExit()
        {
            AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUMOUSEOFF, gameObject);
        }

        public void OnConfirmClick(BaseEventData eventData)
        {
            var p = eventData as PointerEventData;
            if(p != null && p.button == PointerEventData.InputButton.Left)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUCONFIRM, gameObject);
            }
		}

        public void OnBackClick(BaseEventData eventData)
        {
            var p = eventData as PointerEventData;
            if(p != null && p.button == PointerEventData.InputButton.Left)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUBACK, gameObject);
            }
        }

        public void OnDropdownClick(BaseEventData eventData)
        {
            var p = eventData as PointerEventData;
            if(p != null && p.button == PointerEventData.InputButton.Left)
            {
                AkSoundEngine.PostEvent(AK.EVENTS.PLAY_MAINMENUDROPDOWNCLICK, gameObject);
            }
		}
        public void SwitchAreaBathroom()
        {
            AkSoundEngine.SetSwitch("Area", "Bathroom", gameObject);
        }

        public void SwitchAreaKitchen()
        {
            AkSoundEngine.SetSwitch("Area", "Kitchen", gameObject);
        }
    }
}
