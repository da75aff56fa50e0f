/*
 * Draws a rotating radar of the local player's surroundings, placing one quarry icon and a fixed
 * pool of hunter icons around a centre point. Event handlers store the latest player, quarry and
 * hunter positions and mark the affected icons dirty, and LateUpdate recomputes only the dirty
 * icons, at most once each per frame. An icon's placement combines its bearing in the horizontal
 * plane with a radius mapped from world distance, and inside a snap radius the icon hides and a
 * central marker shows instead. That snap radius shrinks as the local player finds clues, and a
 * ring image is sized to match it. Awake registers every handler and OnDestroy unregisters the
 * same set.
 */
using SELDELOR.UI;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.EventSystem;
using ProjectX.Player;
using ServerConfigList;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using EventHandler = Opsive.ThirdPersonController.EventHandler;

namespace ProjectX.UI.HUD
{
	public class QuarryLocatorRadarHUD : MonoBehaviour
	{
		/// <summary>
		/// One slot per hunter icon. A hunterID of zero marks the slot as free, and updateIcon is a
		/// dirty flag that UpdateHunterIcon clears.
		/// </summary>
		private struct HunterDetails
		{
			public uint hunterID;
			public Vector3 hunterPosition;
			public int hunterIconIndex;
			public bool updateIcon;
			public int cluesFound;
		}

		public bool debug;

		[Header("Initialisation")]
		[SerializeField]
		private bool hideOnAwake = true;

		private const uint UnusedID = 0u;

		[Header("Player UI Icons")]
		[SerializeField]
		private QuarryLocatorHUDElement quarryIcon;

		[SerializeField]
		private Sprite quarrySprite;

		[SerializeField]
		private Sprite quarryHunterCombinedSprite;

		[SerializeField]
		private QuarryLocatorHUDElement[] hunterIcons;

		[SerializeField]
		private GameObject hunterCentralGlow;

		[SerializeField]
		private GameObject quarryCentralIcon;

		[Header("Distance Values")]
		[Tooltip("How far we can be from a marked player before their icon defaults to the max distance.")]
		[SerializeField]
		private float maxDistanceToOtherPlayer = 100f;

		[Tooltip("How close we can get to a marked player before their icon snaps to the centre if we have found NO clues.")]
		[SerializeField]
		private float minDistanceToOtherPlayerNoClues = 26f;

		[Tooltip("How close we can get to a marked player before their icon snaps to the centre if we have found the maximum number of clues.")]
		[SerializeField]
		private float minDistanceToOtherPlayerAllClues = 8f;

		/// <summary>
		/// Radius in the icons' local units used for anything at or beyond
		/// maxDistanceToOtherPlayer. UpdateCluesFoundUI also uses its ratio to that distance as a
		/// world-to-radar scale.
		/// </summary>
		[SerializeField]
		private float maxIconDistance = 65f;

		[Tooltip("How close each icon will move before snapping to the centre.")]
		[SerializeField]
		private float minIconDistance = 20f;

		[Header("Clue UI Elements")]
		[SerializeField]
		private TextMeshProUGUI numberOfCluesElement;

		[SerializeField]
		private Image visualClueRange;

		[Header("Additional")]
		[SerializeField]
		private CanvasGroup canvasGroup;

		[SerializeField]
		private CluesIconColourData iconColourData;

		/// <summary>
		/// Stays at 3 until a server config supplies NumberOfClues. Zero is allowed and handled in
		/// GetMinDistToPlayer.
		/// </summary>
		private int maxClues = 3;

		/// <summary>
		/// Not clamped here: it is capped at maxClues only when the snap radius is computed, so the
		/// text display can exceed maxClues.
		/// </summary>
		private int cluesFound;

		private Vector3 playerLocation;

		private uint quarryID;

		private Vector3 quarryLocation;

		private HunterDetails[] hunterDetails;

		/// <summary>
		/// Set by player and quarry position updates and by the console command, and consumed in
		/// LateUpdate.
		/// </summary>
		private bool updateQuarryIcon;

		private CCommand set_clues_found;

		private void Awake()
		{
			if (hideOnAwake)
			{
				canvasGroup.alpha = 0f;
			}
			for (int i = 0; i < hunterIcons.Length; i++)
			{
				hunterIcons[i].SetState(QuarryLocatorHUDElement.QuarryLocatorIconState.Hidden);
			}
			// Sized to hunterIcons so that slot j always drives icon j through hunterIconIndex.
			hunterDetails = new HunterDetails[hunterIcons.Length];
			// HunterDetails is a struct, so each array assignment below stores an independent copy
			// that differs only in its index.
			HunterDetails defaultDetails = default(HunterDetails);
			defaultDetails.hunterID = 0u;
			defaultDetails.hunterPosition = Vector3.zero;
			defaultDetails.updateIcon = false;
			for (int j = 0; j < hunterDetails.Length; j++)
			{
				defaultDetails.hunterIconIndex = j;
				hunterDetails[j] = defaultDetails;
			}
			// Each registration must be matched in OnDestroy with the same event ID, generic
			// arguments and handler, or the removal will not match.
			EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), OnShowHideQuarryLocatorMeter);
			EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.UpdateLocalPlayerFaceDirection), OnUpdatePlayerFaceDirection);
			EventHandler.RegisterEvent<Vector3>(Events.GetEventIDString(EventID.UpdateLocalPlayerPosition), OnUpdatePlayerPosition);
			EventHandler.RegisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalQuarryPosition), OnUpdateQuarryPosition);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.AddLocalHunter), OnAddHunter);
			EventHandler.RegisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalHunterPosition), OnUpdateHunterPosition);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.RemoveLocalHunter), OnRemoveHunter);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.UnassignClues), OnCluesUnassigned);
			EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.ClueFound), OnClueFound);
			EventHandler.RegisterEvent(Events.GetEventIDString(EventID.ServerConfigSynced), OnServerConfigSynced);
			if (Debug.isDebugBuild)
			{
				// Exists only in debug builds, and OnDestroy unregisters it under the same
				// condition.
				set_clues_found = new CCommand("set_clues_found", "Manually sets the number of clues the local player currently has.", "set_clues_found 2", CCommandFlags.RequireArgs);
				set_clues_found.CommandExecuted += OnSetCluesFound;
			}
			// The config may not be available yet at Awake, so OnServerConfigSynced repeats this
			// read later.
			if (Singleton<ServerConfigManager>.Instance != null && Singleton<ServerConfigManager>.Instance.CurrentServerConfig != null)
			{
				maxClues = Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfClues;
				if (debug)
				{
					DebugLog.Log(this, $"maxClues set from serverconfig: {maxClues}");
				}
			}
		}

		private void OnDestroy()
		{
			EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.ShowHideQuarryLocatorMeter), OnShowHideQuarryLocatorMeter);
			EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.UpdateLocalPlayerFaceDirection), OnUpdatePlayerFaceDirection);
			EventHandler.UnregisterEvent<Vector3>(Events.GetEventIDString(EventID.UpdateLocalPlayerPosition), OnUpdatePlayerPosition);
			EventHandler.UnregisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalQuarryPosition), OnUpdateQuarryPosition);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.AddLocalHunter), OnAddHunter);
			EventHandler.UnregisterEvent<uint, Vector3>(Events.GetEventIDString(EventID.UpdateLocalHunterPosition), OnUpdateHunterPosition);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.RemoveLocalHunter), OnRemoveHunter);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.PlayerDisconnected), OnPlayerDisconnect);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.UnassignClues), OnCluesUnassigned);
			EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.ClueFound), OnClueFound);
			EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.ServerConfigSynced), OnServerConfigSynced);
			if (Debug.isDebugBuild && set_clues_found != null)
			{
				set_clues_found.Unregister();
				set_clues_found = null;
			}
		}

		private void LateUpdate()
		{
			if (updateQuarryIcon)
			{
				UpdateQuarryIcon();
			}
			// The central glow is shown when any occupied slot's icon is Hidden, either because it
			// snapped to the centre or because that hunter is also the quarry.
			bool active = false;
			for (int i = 0; i < hunterDetails.Length; i++)
			{
				if (hunterDetails[i].hunterID != 0 && hunterDetails[i].updateIcon)
				{
					UpdateHunterIcon(i);
				}
				if (hunterDetails[i].hunterID != 0 && hunterIcons[i].State == QuarryLocatorHUDElement.QuarryLocatorIconState.Hidden)
				{
					active = true;
				}
			}
			hunterCentralGlow.gameObject.SetActive(active);
			quarryCentralIcon.gameObject.SetActive(quarryIcon.State == QuarryLocatorHUDElement.QuarryLocatorIconState.Hidden);
		}

		private void OnShowHideQuarryLocatorMeter(bool show)
		{
			// Hiding only zeroes the alpha, so the handlers and LateUpdate keep running while the
			// meter is invisible.
			canvasGroup.alpha = (show ? 1f : 0f);
			if (show)
			{
				UpdateCluesFoundUI();
			}
		}

		private void OnShowHideQuarryIcon(bool show)
		{
			quarryIcon.SetState(GetIconFloor(quarryLocation));
		}

		private void OnUpdatePlayerFaceDirection(float faceDir)
		{
			// Turns the whole radar by the facing angle. The icons are then reset to identity
			// world rotation so their sprites stay upright.
			base.transform.localRotation = Quaternion.Euler(0f, 0f, faceDir);
			quarryIcon.transform.rotation = Quaternion.identity;
			for (int i = 0; i < hunterIcons.Length; i++)
			{
				hunterIcons[i].transform.rotation = Quaternion.identity;
			}
		}

		private void OnUpdatePlayerPosition(Vector3 playerPos)
		{
			playerLocation = playerPos;
			updateQuarryIcon = true;
			// Every occupied icon is marked dirty because moving the player changes all relative
			// offsets.
			for (int i = 0; i < hunterDetails.Length; i++)
			{
				if (hunterDetails[i].hunterID != 0)
				{
					HunterDetails value = hunterDetails[i];
					value.updateIcon = true;
					hunterDetails[i] = value;
				}
			}
		}

		private void OnUpdateQuarryPosition(uint setQuarryID, Vector3 quarryPos)
		{
			// Sprites are swapped only when the quarry identity changes. A hunter who is also the
			// quarry has their own icon hidden and is shown through the combined quarry sprite.
			if (quarryID != setQuarryID)
			{
				quarryID = setQuarryID;
				bool flag = false;
				for (int i = 0; i < hunterDetails.Length; i++)
				{
					if (hunterDetails[i].hunterID == quarryID)
					{
						quarryIcon.icon.sprite = quarryHunterCombinedSprite;
						hunterIcons[hunterDetails[i].hunterIconIndex].SetState(QuarryLocatorHUDElement.QuarryLocatorIconState.Hidden);
						flag = true;
					}
				}
				if (!flag)
				{
					quarryIcon.icon.sprite = quarrySprite;
				}
			}
			quarryLocation = quarryPos;
			updateQuarryIcon = true;
		}

		/// <summary>
		/// Claims the first free slot. The new icon starts as Same until its first position update.
		/// </summary>
		private void OnAddHunter(uint hunterID)
		{
			for (int i = 0; i < hunterDetails.Length; i++)
			{
				if (hunterDetails[i].hunterID == 0)
				{
					HunterDetails value = hunterDetails[i];
					value.hunterID = hunterID;
					hunterDetails[i] = value;
					if (hunterID == quarryID)
					{
						hunterIcons[value.hunterIconIndex].SetState(QuarryLocatorHUDElement.QuarryLocatorIconState.Hidden);
						quarryIcon.icon.sprite = quarryHunterCombinedSprite;
					}
					else
					{
						hunterIcons[value.hunterIconIndex].SetState(QuarryLocatorHUDElement.QuarryLocatorIconState.Same);
					}
					return;
				}
			}
			// Reached only when every slot is occupied.
			Debug.LogErrorFormat("QuarryLocatorHUD::OnAddHunter - Did not have any free icons to add another hunter ({0})?", hunterID);
		}

		/// <summary>
		/// Forwards only IDs that occupy a slot, so a disconnect by a player who is not a tracked
		/// hunter produces no error log.
		/// </summary>
		private void OnPlayerDisconnect(uint playerID)
		{
			for (int i = 0; i < hunterDetails.Length; i++)
			{
				if (hunterDetails[i].hunterID == playerID)
				{
					OnRemoveHunter(hunterDetails[i].hunterID);
					break;
				}
			}
		}

		/// <summary>
		/// Updates the first slot whose ID matches. Drawing waits for LateUpdate.
		/// </summary>
		private void OnUpdateHunterPosition(uint hunterID, Vector3 hunterPos)
		{
			for (int i = 0; i < hunterDetails.Length; i++)
			{
				if (hunterDetails[i].hunterID == hunterID)
				{
					HunterDetails value = hunterDetails[i];
					value.hunterPosition = hunterPos;
					value.updateIcon = true;
					hunterDetails[i] = value;
					return;
				}
			}
			Debug.LogErrorFormat("QuarryLocatorHUD::OnUpdateHunterPosition - Did not have an icon representing hunter {0}?", hunterID);
		}

		private void OnRemoveHunter(uint hunterID)
		{
			// Zero must be rejected because free slots also hold zero and would otherwise match.
			if (hunterID == 0)
			{
				Debug.LogError("QuarryLocatorHUD::OnRemoveHunter - Cannot remove an unused id");
				return;
			}
			for (int i = 0; i < hunterDetails.Length; i++)
			{
				if (hunterDetails[i].hunterID == hunterID)
				{
					HunterDetails value = hunterDetails[i];
					value.hunterID = 0u;
					value.updateIcon = false;
					hunterDetails[i] = value;
					hunterIcons[value.hunterIconIndex].SetState(QuarryLocatorHUDElement.QuarryLocatorIconState.Hidden);
					// Restores the plain quarry sprite because the combined sprite is no longer
					// valid once this hunter leaves.
					if (hunterID == quarryID)
					{
						quarryIcon.icon.sprite = quarrySprite;
					}
					return;
				}
			}
			Debug.LogErrorFormat("QuarryLocatorHUD::OnRemoveHunter - Did not have an icon representing hunter {0}?", hunterID);
		}

		private void OnCluesUnassigned(uint playerID)
		{
			if (playerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
			{
				if (debug)
				{
					DebugLog.Log(this, $"Clues reset for player: {playerID}");
				}
				SetCluesFound(0);
			}
		}

		private void OnClueFound(uint playerID)
		{
			if (playerID == Singleton<PlayerManager>.Instance.LocalPlayerID)
			{
				// No upper bound is applied here. GetMinDistToPlayer caps the value when it
				// computes the snap radius.
				SetCluesFound(cluesFound + 1);
				if (debug)
				{
					DebugLog.Log(this, $"Incremented clues found to: {cluesFound}");
				}
			}
		}

		private void OnServerConfigSynced()
		{
			if (debug)
			{
				DebugLog.Log(this, "Getting most up-to-date maxclues for local player");
			}
			if (Singleton<ServerConfigManager>.Instance != null && Singleton<ServerConfigManager>.Instance.CurrentServerConfig != null)
			{
				maxClues = Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfClues;
				if (debug)
				{
					DebugLog.Log(this, $"maxClues set from serverconfig on client: {maxClues}");
				}
			}
		}

		private void UpdateQuarryIcon()
		{
			// The flag is cleared first, so a position event that arrives later in the same frame
			// marks the icon dirty again.
			updateQuarryIcon = false;
			quarryIcon.transform.localPosition = GetIconPositionForObjectAt(quarryLocation);
			UpdateIconState(quarryIcon, quarryLocation);
		}

		private void UpdateIconState(QuarryLocatorHUDElement element, Vector3 pos)
		{
			// GetIconPositionForObjectAt returns exactly zero only inside the snap radius, so a
			// zero position means the icon is replaced by the central marker.
			if (element.transform.localPosition == Vector3.zero)
			{
				element.SetState(QuarryLocatorHUDElement.QuarryLocatorIconState.Hidden);
			}
			else
			{
				element.SetState(GetIconFloor(pos));
			}
		}

		private void UpdateHunterIcon(int index)
		{
			HunterDetails value = hunterDetails[index];
			value.updateIcon = false;
			hunterDetails[index] = value;
			// A hunter who is the quarry is skipped, which leaves their icon in the Hidden state
			// set by OnAddHunter or OnUpdateQuarryPosition.
			if (value.hunterIconIndex != -1 && value.hunterID != quarryID)
			{
				hunterIcons[value.hunterIconIndex].transform.localPosition = GetIconPositionForObjectAt(value.hunterPosition);
				UpdateIconState(hunterIcons[value.hunterIconIndex], value.hunterPosition);
			}
		}

		/// <summary>
		/// Applies a 2-unit band around the player's height. With the player at y 10, an object at
		/// 7.5 gives 9.5 &lt; 10, which is Below. An object at 12 gives 10, which is not above 10,
		/// so it is Same.
		/// </summary>
		private QuarryLocatorHUDElement.QuarryLocatorIconState GetIconFloor(Vector3 hunterPosition)
		{
			if (hunterPosition.y + 2f < playerLocation.y)
			{
				return QuarryLocatorHUDElement.QuarryLocatorIconState.Below;
			}
			if (hunterPosition.y - 2f > playerLocation.y)
			{
				return QuarryLocatorHUDElement.QuarryLocatorIconState.Above;
			}
			return QuarryLocatorHUDElement.QuarryLocatorIconState.Same;
		}

		private Vector3 GetIconPositionForObjectAt(Vector3 objectWorldPos)
		{
			// Height is dropped so the bearing is measured only in the XZ plane.
			Vector3 vector = objectWorldPos - playerLocation;
			vector.y = 0f;
			// Vector3.Angle returns an unsigned 0 to 180 degrees from +Z. The sign is then taken
			// from x, so objects to the right get negative angles. An object straight ahead has
			// angle 0, and its icon sits at (0, dist).
			float num = Vector3.Angle(new Vector3(0f, 0f, 1f), vector);
			if (vector.x > 0f)
			{
				num *= -1f;
			}
			float iconDistFromCentre = GetIconDistFromCentre(objectWorldPos);
			if (iconDistFromCentre == 0f)
			{
				return Vector3.zero;
			}
			Vector3 vector2 = new Vector3(0f, iconDistFromCentre, 0f);
			// The icon's local offset is built as a straight-up vector of the mapped radius,
			// rotated about Z by the bearing converted to radians.
			return MathUtils.RotateAroundZ(vector2, num * ((float)Math.PI / 180f));
		}

		private float GetIconDistFromCentre(Vector3 objectWorldPos)
		{
			// Squared distances allow both early exits without a square root.
			float num = Vector3.SqrMagnitude(objectWorldPos - playerLocation);
			if (num >= maxDistanceToOtherPlayer * maxDistanceToOtherPlayer)
			{
				return maxIconDistance;
			}
			float num2 = GetMinDistToPlayer();
			if (num < num2 * num2)
			{
				return 0f;
			}
			float num3 = Mathf.Sqrt(num);
			// Interpolation always starts from the all-clues minimum, so the radius stays
			// continuous across clue counts. With the defaults (8, 100, 20, 65), a distance of 54
			// gives t = 46/92 = 0.5 and a radius of 42.5. With no clues, a distance of 26 gives t
			// ≈ 0.196 and a radius of about 28.8. Mathf.Lerp clamps t to the range 0 to 1.
			float t = (num3 - minDistanceToOtherPlayerAllClues) / (maxDistanceToOtherPlayer - minDistanceToOtherPlayerAllClues);
			return Mathf.Lerp(minIconDistance, maxIconDistance, t);
		}

		/// <summary>
		/// Interpolates linearly from the no-clues radius down to the all-clues radius. With
		/// maxClues 3 and 1 clue, the factor is 2/3, giving 8 + 0.667 × 18 = 20. The maxClues zero
		/// branch avoids dividing by zero.
		/// </summary>
		private float GetMinDistToPlayer()
		{
			if (maxClues == 0)
			{
				return minDistanceToOtherPlayerAllClues;
			}
			int num = cluesFound;
			if (num > maxClues)
			{
				num = maxClues;
			}
			float num2 = (float)(maxClues - num) / (float)maxClues;
			return minDistanceToOtherPlayerAllClues + num2 * (minDistanceToOtherPlayerNoClues - minDistanceToOtherPlayerAllClues);
		}

		private bool OnSetCluesFound(string[] args)
		{
			// Returns false for a wrong argument count or a non-integer. The boolean reports the
			// command's success to the console.
			if (args.Length != 1)
			{
				UConsole.LogWarn("set_clues_found expects one argument only.");
				return false;
			}
			if (int.TryParse(args[0], out var result))
			{
				SetCluesFound(result);
				// Only the quarry is re-evaluated immediately against the new snap radius. Hunter
				// icons update on their next position event.
				updateQuarryIcon = true;
				return true;
			}
			UConsole.LogErr(args[0] + " is not an integer.");
			return false;
		}

		private void SetCluesFound(int newVal)
		{
			// Every clue change goes through here so that the text and the range ring stay in step
			// with cluesFound.
			cluesFound = newVal;
			UpdateCluesFoundUI();
		}

		private void UpdateCluesFoundUI()
		{
			if (numberOfCluesElement != null)
			{
				// The denominator is drawn at three quarters of the font size. For example, 2 of 3
				// clues at size 36 renders as "2<size=27>/3</size>".
				float num = numberOfCluesElement.fontSize * 0.75f;
				numberOfCluesElement.text = $"{cluesFound}<size={num}>/{maxClues}</size>";
			}
			// Converts the snap radius to radar units and doubles it for a diameter. With the
			// defaults, a 20-unit radius gives 20 × 0.65 × 2 = 26.
			float num2 = maxIconDistance / maxDistanceToOtherPlayer;
			float num3 = GetMinDistToPlayer() * num2 * 2f;
			visualClueRange.rectTransform.sizeDelta = new Vector2(num3, num3);
		}

		private void SetImageAlpha(Image img, float alpha)
		{
			if ((bool)img)
			{
				Color color = img.color;
				color.a = alpha;
				img.color = color;
			}
		}
	}
}
