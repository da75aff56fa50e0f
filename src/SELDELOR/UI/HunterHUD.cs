/*
 * Tracks hunters around the local player on a fixed set of icon slots, with hunterDetails[i] tied
 * to hunterHUDElements[i] and hunterID 0 marking a free slot. An add event claims the first free
 * slot, shows its icon, makes the HUD visible and posts a sound. Player and hunter position events
 * only mark slots as needing an update. LateUpdate then asks GameDataManager for each marked
 * slot's distance category, throttled per slot by stateChangeDelay. When the "any hunter near"
 * flag flips, it swaps the background sprite and toggles the details text. Remove and disconnect
 * events free a slot and hide the HUD once no hunters remain.
 */
namespace SELDELOR.UI
{
    using System;
    using EventHandler = Opsive.ThirdPersonController.EventHandler;
    using SELDELOR.Utils;
    using ProjectX.Data;
    using I2.Loc;
    using UnityEngine;
    using UnityEngine.UI;
    using Opsive.ThirdPersonController;
    using ProjectX.EventSystem;
	using TMPro;

    public class HunterHUD : MonoBehaviour
    {
        /// <summary>
        /// A value type, so every change copies an element, edits the copy and writes it back. A
        /// change not written back is lost.
        /// </summary>
        private struct HunterDetails
        {
            /// <summary>
            /// An ID equal to UnusedID cannot be told apart from a free slot.
            /// </summary>
            public uint hunterID;
            public Vector3 hunterPosition;
            public HunterHUDElement.HunterDistance distance;
            /// <summary>
            /// Set once to the slot's own index in InitHunterDetails and never changed, so slot i
            /// always drives hunterHUDElements[i].
            /// </summary>
            public int hunterIconIndex;
            /// <summary>
            /// Set by position events. UpdateHunterIcon clears it once the throttle allows a
            /// recomputation.
            /// </summary>
            public bool updateIcon;
            /// <summary>
            /// Time.time until which the distance is not recomputed. It is set only when the
            /// distance category changes.
            /// </summary>
            public float nextChangeTime;
        }

        private const uint UnusedID = 0;

        /// <summary>
        /// The local player's last reported position. It is Vector3.zero until the first position
        /// event.
        /// </summary>
        private Vector3 playerLocation;

        [SerializeField] [Header("Element References")] private HunterHUDElement[] hunterHUDElements;
        private HunterHUD.HunterDetails[] hunterDetails;
        [SerializeField] private Localize detailsLocalize;
        [SerializeField] private Image hunterBackgroundImage;
        [Tooltip("The sprite that hunterBackgroundImage uses when there is a hunter nearby.")]
        [SerializeField] private Sprite hunterNearBackgroundSprite;
        [Tooltip("The sprite that hunterBackgroundImage uses when there are no hunters nearby.")]
        [SerializeField] private Sprite huntersFarBackgroundSprite;
        private TextMeshProUGUI detailsTMP;
        [Tooltip("The alpha value of this HUD element when it is hidden.")]
        [SerializeField] private float hiddenAlpha;

        [Tooltip("The alpha value of this HUD element when it is shown.")]
        [SerializeField] [Header("Show/Hide Values")] private float shownAlpha = 1.0f; 
        [Tooltip("The colour used when a hunter is considered 'Far away'.")]
        [SerializeField] [Header("Skull Distance Colours")] private Color farColour;
        [Tooltip("The colour used when a hunter is considered 'Near'.")]
        [SerializeField] private Color nearColour;
        [Tooltip("How often can the hunter near state change")]
        [SerializeField] private float stateChangeDelay = 0.5f;

        private CanvasGroup hunterHUDGroup;

        [SerializeField] [Header("Hunter Near"), Tooltip("Differentiate between hunter icons for near/far hunters.")]
        private bool disableHunterNear = false;
        /// <summary>
        /// Last frame's "any hunter near" flag. The background and details text react only when it
        /// changes.
        /// </summary>
        private bool hunterWasNear = false;

        private void Awake()
        {
            if (detailsLocalize != null)
            {
                detailsTMP = detailsLocalize.GetComponent<TextMeshProUGUI>();
                // The details text starts hidden and is enabled only while some hunter is near.
                if (detailsTMP != null)
                {
                    detailsTMP.enabled = false;
                }
            }

            hunterHUDGroup = this.GetComponent<CanvasGroup>();

            if (hunterHUDGroup)
            {
                hunterHUDGroup.alpha = hiddenAlpha;
            }

            // The array is built before the handlers are registered, so every handler finds it.
            // hunterHUDElements must be assigned, because its Length sizes the array.
            InitHunterDetails();

            EventHandler.RegisterEvent<Vector3>(Events.GetEventIDString(EventID.UpdateLocalPlayerPosition), OnUpdatePlayerPosition);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.AddLocalHunter), OnAddHunter);
            EventHandler.RegisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalHunterPosition), OnUpdateHunterPosition);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.RemoveLocalHunter), OnRemoveHunter);
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
        }

        private void InitHunterDetails()
        {
            hunterDetails = new HunterHUD.HunterDetails[hunterHUDElements.Length];
			HunterDetails defaultDetails = new HunterDetails();
			defaultDetails.hunterID = UnusedID;
			defaultDetails.hunterPosition = Vector3.zero;
			defaultDetails.distance = HunterHUDElement.HunterDistance.Far;
			defaultDetails.updateIcon = false;
			defaultDetails.nextChangeTime = 0;
            for (int i = 0; i < hunterDetails.Length; i++)
            {
				// defaultDetails is copied on each assignment, so each slot keeps its own index.
				defaultDetails.hunterIconIndex = i;
                hunterDetails[i] = defaultDetails;
            }
        }

        private void OnDestroy()
        {
			EventHandler.UnregisterEvent<Vector3>(Events.GetEventIDString(EventID.UpdateLocalPlayerPosition), OnUpdatePlayerPosition);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.AddLocalHunter), OnAddHunter);
			EventHandler.UnregisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalHunterPosition), OnUpdateHunterPosition);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.RemoveLocalHunter), OnRemoveHunter);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
        }

        private void LateUpdate()
        {
            if (disableHunterNear)
                return;

			bool hunterIsNear = false;
            for (int i = 0; i < hunterDetails.Length; i++)
            {
                // Free slots are skipped, and so is their stale distance.
                if (hunterDetails[i].hunterID != UnusedID)
                {
                    if (hunterDetails[i].updateIcon)
                    {
                        UpdateHunterIcon(i);
                    }

					if(hunterDetails[i].distance == HunterHUDElement.HunterDistance.Near)
					{
						hunterIsNear = true;
					}
                }
            }

            // Example: when the first hunter turns Near, the near background is set and the
            // details text is enabled in nearColour. When none is Near any more, the far
            // background is set and the text is disabled.
            if (hunterIsNear != hunterWasNear)
            {
                UpdateBackgroundImage();
                if (detailsLocalize != null && detailsTMP != null)
                {
                    if (hunterIsNear)
                    {
                        detailsTMP.enabled = true;
                        detailsTMP.color = nearColour;
                    }
                    else
                    {
                        detailsTMP.enabled = false;
                    }
                }
            }

            hunterWasNear = hunterIsNear;
        }

        private void UpdateHunterIcon(int index)
        {
            HunterHUD.HunterDetails hunterDetail = hunterDetails[index];

            // While throttled, updateIcon stays true, so LateUpdate retries on every later frame
            // until the delay has passed.
            if (hunterDetail.nextChangeTime >= Time.time)
            {
                return;
            }
            
            // Cleared before recomputing. A later position event sets it again.
            hunterDetail.updateIcon = false;
            
            HunterHUDElement.HunterDistance distance = GameDataManager.Instance.GetHunterDistance(this.playerLocation, hunterDetail.hunterPosition);
            if (distance != hunterDetail.distance)
            {
                // The hunter icon timer has elapsed, update the hunter distance. Set the next timer
                hunterDetail.distance = distance;
                // The throttle restarts only on a category change. A hunter whose category stays
                // the same is re-evaluated every time it is marked.
                hunterDetail.nextChangeTime = Time.time + stateChangeDelay;
            }
            hunterDetails[index] = hunterDetail;

            // The element is called even when the distance is unchanged. SetHunterDistance ignores
            // a repeated distance.
            Color colour = GetDistanceColour(hunterDetail.distance);
            hunterHUDElements[hunterDetail.hunterIconIndex].SetHunterDistance(hunterDetail.distance, colour);
        }

        private Color GetDistanceColour(HunterHUDElement.HunterDistance distance)
        {
            if (distance == HunterHUDElement.HunterDistance.Far)
            {
                return farColour;
            }
            else if (distance == HunterHUDElement.HunterDistance.Near)
            {
                return nearColour;
            }

            // Undefined distance defaults to white.
            return Color.white;
        }

        private void OnUpdatePlayerPosition(Vector3 playerPos)
        {
            this.playerLocation = playerPos;

            // Moving the player changes every distance, so every occupied slot is marked.
            for (int i = 0; i < hunterDetails.Length; i++)
            {
                if (hunterDetails[i].hunterID != UnusedID)
                {
                    HunterHUD.HunterDetails hunterDetail = hunterDetails[i];
                    hunterDetail.updateIcon = true;
                    hunterDetails[i] = hunterDetail;
                }
            }
        }

        /// <summary>
        /// Takes the first free slot in array order. Duplicate IDs are not checked, so adding the
        /// same ID twice claims two slots.
        /// </summary>
        private void OnAddHunter(uint hunterID)
        {
            for (int i = 0; i < hunterDetails.Length; i++)
            {
                HunterHUD.HunterDetails hunterDetail = hunterDetails[i];
                if (hunterDetail.hunterID == UnusedID)
                {
                    // This is an unused hunterDetail, use the icon for this hunter.
                    hunterDetail.hunterID = hunterID;
                    hunterDetail.distance = HunterHUDElement.HunterDistance.Far;
                    hunterDetails[i] = hunterDetail;

                    // A new hunter always starts Far, but its icon uses nearColour while
                    // disableHunterNear is set.
                    Color colour = farColour;
                    if (disableHunterNear)
                    {
                        colour = nearColour;
                    }
                    hunterHUDElements[hunterDetail.hunterIconIndex].Show(colour);
                    
                    if (hunterHUDGroup)
                    {
                        hunterHUDGroup.alpha = shownAlpha;
                    }

                    // Recomputed from every occupied slot. The new hunter is Far, so only hunters
                    // already Near can give the near sprite.
                    UpdateBackgroundImage();

                    AkSoundEngine.PostEvent(AK.EVENTS.PLAY_NEWHUNTER, this.gameObject);

					return;
                }
            }

            // We should always have a hunterDetail spot open.
            Debug.LogErrorFormat("QuarryLocatorHUD::OnAddHunter - Did not have any free icons to add another hunter ({0})?", hunterID);
        }

        private void OnUpdateHunterPosition(uint hunterID, Vector3 hunterPos)
        {
            // Only the first slot holding this ID is updated.
            for (int i = 0; i < hunterDetails.Length; i++)
            {
                if (hunterDetails[i].hunterID == hunterID)
                {
                    HunterHUD.HunterDetails hunterDetail = hunterDetails[i];
                    hunterDetail.hunterPosition = hunterPos;
                    hunterDetail.updateIcon = true;
                    hunterDetails[i] = hunterDetail;

                    return;
                }
            }

            Debug.LogErrorFormat("QuarryLocatorHUD::OnUpdateHunterPosition - Did not have an icon representing hunter {0}?", hunterID);
        }

        private void OnRemoveHunter(uint hunterID)
        {
			// Rejected because UnusedID would match every free slot.
			if (hunterID == UnusedID)
			{
				Debug.LogError("QuarryLocatorHUD::OnRemoveHunter - Cannot remove an unused id");
				return;
			}
			
			// Hide Hud if there are no other hunters
			bool removedHunterFound = false;
			bool otherHuntersExist = false;
            for (int i = 0; i < hunterDetails.Length; i++)
            {
                // Only the first matching slot is freed. Any later slot with the same ID counts as
                // another hunter and keeps the HUD shown.
                if (!removedHunterFound && hunterDetails[i].hunterID == hunterID)
                {
                    HunterDetails hunterDetail = hunterDetails[i];
                    hunterDetail.hunterID = UnusedID;
                    hunterDetail.updateIcon = false;
                    hunterDetail.distance = HunterHUDElement.HunterDistance.Far;
                    hunterDetails[i] = hunterDetail;

                    hunterHUDElements[hunterDetail.hunterIconIndex].Hide();
                    removedHunterFound = true;
                }
                else if(hunterDetails[i].hunterID != UnusedID)
				{
					//We have more than one hunter
					otherHuntersExist = true;
				}
            }

            // The background is recomputed from the remaining slots. The HUD is hidden when no
            // occupied slot remains, even if the ID was not found.
            UpdateBackgroundImage();

            if (hunterHUDGroup && !otherHuntersExist)
            {
                hunterHUDGroup.alpha = hiddenAlpha;
            }

            if(!removedHunterFound)
            {
                Debug.LogErrorFormat("QuarryLocatorHUD::OnRemoveHunter - Did not have an icon representing hunter {0}?", hunterID);
            }
        }

        private void OnPlayerDisconnect(uint playerID)
        {
            // A disconnecting player is removed only if it holds a slot. Other players are
            // ignored.
            for(int i = 0; i < hunterDetails.Length; i++)
            {
                if (hunterDetails[i].hunterID == playerID)
                {
                    OnRemoveHunter(hunterDetails[i].hunterID);

					UpdateBackgroundImage();
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the near sprite if any occupied slot is Near, and the far sprite otherwise,
        /// including when there are no hunters. hunterBackgroundImage must be assigned.
        /// </summary>
        private void UpdateBackgroundImage()
        {
            for (int i = 0; i < hunterDetails.Length; i++)
            {
                if (hunterDetails[i].hunterID != UnusedID)
                {
                    if (hunterDetails[i].distance == HunterHUDElement.HunterDistance.Near)
                    {
                        hunterBackgroundImage.sprite = hunterNearBackgroundSprite;
                        return;
                    }
                }
            }

            hunterBackgroundImage.sprite = huntersFarBackgroundSprite;
        }
    }
}
