/*
 * Drives a heart-rate meter that beats faster as the local player nears and faces a tracked
 * target, with the distance needed to reach the top rate shrinking as clues are found. Event
 * handlers registered in Awake store the player and target positions and the clue count, and set a
 * dirty flag. LateUpdate stays idle until a target position event supplies an id other than the
 * invalid network id. After that, each flagged frame recomputes a target rate and state from
 * distance and camera facing. The current state then drives which heart image shows, the animator
 * speed and a looping sound.
 */
using static AK;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;
using ProjectX.Player;
using ServerConfigList;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ProjectX.UI.HUD
{
  using Camera = UnityEngine.Camera;
  public class QuarryLocatorHeartHUD : MonoBehaviour
  {
    /// <summary>
    /// Starts at 3 and is replaced by the server config's clue count in Awake and on config sync;
    /// zero is handled separately in GetMinDistToPlayer.
    /// </summary>
    private int maxClues = 3;
    [Header("Heart State Graphics")]
    [SerializeField]
    private Image offState;
    [SerializeField]
    private Image onState;
    [SerializeField]
    private Image maxState;
    [SerializeField]
    private Image aboveIcon;
    [SerializeField]
    private Image belowIcon;
    [SerializeField]
    private Animator animator;
    [Header("Clue UI Elements")]
    [SerializeField]
    private TextMeshProUGUI numberOfCluesElement;
    [Header("Additional")]
    [SerializeField]
    private CanvasGroup canvasGroup;
    [Header("Heart Controls")]
    [SerializeField]
    private float heartFOV = 45f;
    [SerializeField]
    private int maxHeartRateBPM = 150;
    [SerializeField]
    private int minHeartRateBPM = 60;
    [Header("Sound Effects")]
    [SerializeField]
    [InspectorDropdown(typeof (uint), typeof (AK.EVENTS))]
    private uint maxStateSoundEvent = EVENTS.PLAY_TIMERTICK;
    public bool debug;
    private int cluesFound;
    private Vector3 playerLocation;
    private uint quarryID;
    private Vector3 quarryLocation;
    private int currentHeartRate;
    private int targetHeartRate;
    private QuarryLocatorHeartHUD.HeartState currentHeartState;
    private QuarryLocatorHeartHUD.HeartState targetHeartState;
    [Header("Initialisation")]
    [SerializeField]
    private bool hideOnAwake = true;
    [Header("Distance Values")]
    [SerializeField]
    [Tooltip("How far we can be from a marked player and have min BPM")]
    private float maxDistanceToOtherPlayer = 100f;
    [SerializeField]
    [Tooltip("How close we can get to a marked player before we go to max beats if we have found NO clues.")]
    private float minDistanceToOtherPlayerNoClues = 26f;
    [SerializeField]
    [Tooltip("How close we can get to a marked player before we go to max beats if we have found the maximum number of clues.")]
    private float minDistanceToOtherPlayerAllClues = 8f;
    /// <summary>
    /// Wwise playing id of the max-state sound, where zero means nothing is playing.
    /// </summary>
    private uint maxStateSoundID;
    /// <summary>
    /// Dirty flag set by position, facing and console events and cleared in
    /// UpdateTargetHeartForQuarry, so the rate is only recomputed after fresh input.
    /// </summary>
    private bool doLocatorUpdate;
    private CCommand set_clues_found;
    private CCommand set_fake_quarry_position;
    /// <summary>
    /// Cached animator parameter hash for "beatMultiplier", set in Awake.
    /// </summary>
    private int beatMultiplier;
    /// <summary>
    /// Seconds per beat for the current rate.
    /// </summary>
    private float beatStep;

    /// <summary>
    /// Sets up the meter in the Off state with its target id invalid, so LateUpdate does nothing
    /// until a target position arrives.
    /// </summary>
    private void Awake()
    {
      if (this.hideOnAwake)
        this.canvasGroup.alpha = 0.0f;
      EventHandler.RegisterEvent<bool>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ShowHideQuarryLocatorMeter), new System.Action<bool>(this.OnShowHideQuarryLocatorMeter));
      EventHandler.RegisterEvent<float>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalPlayerFaceDirection), new System.Action<float>(this.OnUpdatePlayerFaceDirection));
      EventHandler.RegisterEvent<Vector3>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalPlayerPosition), new System.Action<Vector3>(this.OnUpdatePlayerPosition));
      EventHandler.RegisterEvent<uint, Vector3>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalQuarryPosition), new System.Action<uint, Vector3>(this.OnUpdateQuarryPosition));
      EventHandler.RegisterEvent<uint, Vector3>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalHunterPosition), new System.Action<uint, Vector3>(this.OnUpdateHunterPosition));
      EventHandler.RegisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UnassignClues), new System.Action<uint>(this.OnCluesUnassigned));
      EventHandler.RegisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ClueFound), new System.Action<uint>(this.OnClueFound));
      EventHandler.RegisterEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ServerConfigSynced), new System.Action(this.OnServerConfigSynced));
      // Console commands exist only in debug builds, and OnDestroy only unregisters them under the
      // same check.
      if (Debug.isDebugBuild)
      {
        this.set_clues_found = new CCommand("set_clues_found", "Manually sets the number of clues the local player currently has.", "set_clues_found 2", CCommandFlags.RequireArgs);
        this.set_clues_found.CommandExecuted += new CommandExecuted(this.OnSetCluesFound);
        this.set_fake_quarry_position = new CCommand("set_fake_quarry_position", "Sets a fake quarry position to test the locator HUD", "select an object in inspector and then call set_fake_quarry_position, or set_fake_quarry_position null", CCommandFlags.EditorOnly);
        this.set_fake_quarry_position.CommandExecuted += new CommandExecuted(this.OnSetFakeQuarryPosition);
      }
      // Without a server config here, maxClues keeps its default until OnServerConfigSynced runs.
      if ((Object) Singleton<ServerConfigManager>.Instance != (Object) null && (Object) Singleton<ServerConfigManager>.Instance.CurrentServerConfig != (Object) null)
      {
        this.maxClues = Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfClues;
        if (this.debug)
          DebugLog.Log(this, string.Format("maxClues set from serverconfig: {0}", (object) this.maxClues));
      }
      this.quarryID = NetworkInstanceId.Invalid.Value;
      this.currentHeartRate = this.minHeartRateBPM;
      this.targetHeartRate = this.minHeartRateBPM;
      this.currentHeartState = QuarryLocatorHeartHUD.HeartState.Off;
      this.targetHeartState = QuarryLocatorHeartHUD.HeartState.Off;
      this.beatStep = 0.0f;
      if ((Object) this.offState != (Object) null)
        this.offState.enabled = true;
      if ((Object) this.onState != (Object) null)
        this.onState.enabled = false;
      if ((Object) this.maxState != (Object) null)
        this.maxState.enabled = false;
      this.beatMultiplier = Animator.StringToHash("beatMultiplier");
      this.maxStateSoundID = 0U;
    }

    /// <summary>
    /// Unregistering with new delegate instances works because delegates with the same target and
    /// method compare equal.
    /// </summary>
    private void OnDestroy()
    {
      EventHandler.UnregisterEvent<bool>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ShowHideQuarryLocatorMeter), new System.Action<bool>(this.OnShowHideQuarryLocatorMeter));
      EventHandler.UnregisterEvent<float>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalPlayerFaceDirection), new System.Action<float>(this.OnUpdatePlayerFaceDirection));
      EventHandler.UnregisterEvent<Vector3>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalPlayerPosition), new System.Action<Vector3>(this.OnUpdatePlayerPosition));
      EventHandler.UnregisterEvent<uint, Vector3>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalQuarryPosition), new System.Action<uint, Vector3>(this.OnUpdateQuarryPosition));
      EventHandler.UnregisterEvent<uint, Vector3>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UpdateLocalHunterPosition), new System.Action<uint, Vector3>(this.OnUpdateHunterPosition));
      EventHandler.UnregisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.UnassignClues), new System.Action<uint>(this.OnCluesUnassigned));
      EventHandler.UnregisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ClueFound), new System.Action<uint>(this.OnClueFound));
      EventHandler.UnregisterEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.ServerConfigSynced), new System.Action(this.OnServerConfigSynced));
      if (!Debug.isDebugBuild)
        return;
      if (this.set_clues_found != null)
      {
        this.set_clues_found.Unregister();
        this.set_clues_found = (CCommand) null;
      }
      if (this.set_fake_quarry_position == null)
        return;
      this.set_fake_quarry_position.Unregister();
      this.set_fake_quarry_position = (CCommand) null;
    }

    /// <summary>
    /// Runs after other updates so that positions and facing reported this frame are used.
    /// </summary>
    private void LateUpdate()
    {
      if (this.quarryID == NetworkInstanceId.Invalid.Value)
        return;
      if (this.doLocatorUpdate)
      {
        this.UpdateTargetHeartForQuarry();
        this.UpdateAboveBelow();
      }
      // The rate is taken as-is each frame. A state change is adopted on the frame it is seen, and
      // the matching graphics, animator and sound are applied on the following frame.
      this.currentHeartRate = this.targetHeartRate;
      if (this.currentHeartState != this.targetHeartState)
      {
        if (this.currentHeartRate == this.targetHeartRate)
          this.currentHeartState = this.targetHeartState;
        else if (this.currentHeartRate < this.targetHeartRate)
          ++this.currentHeartRate;
        else
          --this.currentHeartRate;
      }
      else
      {
        // All three images are reset first so that exactly one ends up enabled by the switch
        // below.
        this.offState.enabled = true;
        this.onState.enabled = false;
        this.maxState.enabled = false;
        switch (this.currentHeartState)
        {
          case QuarryLocatorHeartHUD.HeartState.Off:
            this.offState.enabled = true;
            this.animator.enabled = false;
            this.PlayMaxStateSound(false);
            break;
          case QuarryLocatorHeartHUD.HeartState.On:
            this.onState.enabled = true;
            this.animator.enabled = true;
            this.PlayMaxStateSound(false);
            break;
          case QuarryLocatorHeartHUD.HeartState.Max:
            this.maxState.enabled = true;
            this.animator.enabled = false;
            this.PlayMaxStateSound(true);
            break;
          default:
            this.offState.enabled = true;
            this.animator.enabled = false;
            break;
        }
      }
      this.UpdateHeartBeat();
    }

    /// <summary>
    /// Posting only when the stored id is zero lets this be called every frame in Max without
    /// restarting the sound. Stopping uses a 100 ms fade and clears the id so the next Max entry
    /// posts again.
    /// </summary>
    private void PlayMaxStateSound(bool shouldPlay)
    {
      if (shouldPlay)
      {
        if ((int) this.maxStateSoundID != 0)
          return;
        this.maxStateSoundID = AkSoundEngine.PostEvent(this.maxStateSoundEvent, this.gameObject);
      }
      else
      {
        if ((int) this.maxStateSoundID == 0)
          return;
        AkSoundEngine.StopPlayingID(this.maxStateSoundID, 100);
        this.maxStateSoundID = 0U;
      }
    }

    /// <summary>
    /// Only the On state animates. Off and Max leave the animator disabled in LateUpdate.
    /// </summary>
    private void UpdateHeartBeat()
    {
      if (this.currentHeartState == QuarryLocatorHeartHUD.HeartState.Off)
        return;
      if (this.currentHeartState == QuarryLocatorHeartHUD.HeartState.On)
      {
        // Converts BPM to seconds per beat, then inverts it to an animator speed: 90 BPM gives a
        // beatStep of about 0.667 s and a multiplier of 1.5, and 60 BPM gives 1.0.
        if (this.currentHeartRate > 0)
          this.beatStep = (float) (1.0 / (double) this.currentHeartRate * 60.0);
        float num = 1f / this.beatStep;
        if (this.debug)
          Debug.Log((object) string.Format("ANIMSPEED: {0}", (object) num));
        this.animator.SetFloat(this.beatMultiplier, num);
      }
    }

    /// <summary>
    /// The label is refreshed on show, so clue or config changes made while hidden appear then.
    /// </summary>
    private void OnShowHideQuarryLocatorMeter(bool show)
    {
      this.canvasGroup.alpha = show ? 1f : 0.0f;
      if (!show)
        return;
      this.UpdateCluesFoundUI();
    }

    /// <summary>
    /// Only the flag matters, because facing is re-read from the main camera's forward in
    /// GetHeartrateForObjectAt.
    /// </summary>
    private void OnUpdatePlayerFaceDirection(float faceDir)
    {
      this.doLocatorUpdate = true;
      if (!this.debug)
        return;
      Debug.Log((object) ("OnUpdatePlayerFaceDirection faceDir: " + (object) faceDir));
    }

    private void OnUpdatePlayerPosition(Vector3 playerPos)
    {
      this.playerLocation = playerPos;
      this.doLocatorUpdate = true;
      if (!this.debug)
        return;
      Debug.Log((object) ("OnUpdatePlayerPosition playerPos: " + playerPos.ToString()));
    }

    /// <summary>
    /// Receiving any id here activates LateUpdate.
    /// </summary>
    private void OnUpdateQuarryPosition(uint setQuarryID, Vector3 quarryPos)
    {
      if ((int) this.quarryID != (int) setQuarryID)
        this.quarryID = setQuarryID;
      this.quarryLocation = quarryPos;
      this.doLocatorUpdate = true;
      if (!this.debug)
        return;
      DebugLog.Log(this, string.Format("Quarry Position changed to: {0}", (object) this.quarryLocation.ToString()));
    }

    private void OnUpdateHunterPosition(uint hunterID, Vector3 hunterPos)
    {
    }

    /// <summary>
    /// Events for other players are ignored.
    /// </summary>
    private void OnCluesUnassigned(uint playerID)
    {
      if ((int) playerID != (int) Singleton<PlayerManager>.Instance.LocalPlayerID)
        return;
      if (this.debug)
        DebugLog.Log(this, string.Format("Clues reset for player: {0}", (object) playerID));
      // This does not set doLocatorUpdate, so the new distance threshold takes effect at the next
      // position or facing event.
      this.SetCluesFound(0);
    }

    private void OnClueFound(uint playerID)
    {
      if ((int) playerID != (int) Singleton<PlayerManager>.Instance.LocalPlayerID)
        return;
      // No upper clamp is applied here; GetMinDistToPlayer caps the count when it is used.
      this.SetCluesFound(this.cluesFound + 1);
      if (!this.debug)
        return;
      DebugLog.Log(this, string.Format("Incremented clues found to: {0}", (object) this.cluesFound, (object) playerID));
    }

    private void OnServerConfigSynced()
    {
      if (this.debug)
        DebugLog.Log(this, "Getting most up-to-date maxclues for local player");
      if (!((Object) Singleton<ServerConfigManager>.Instance != (Object) null))
        return;
      // The on-screen total is not redrawn here and updates on the next show or clue change.
      this.maxClues = Singleton<ServerConfigManager>.Instance.CurrentServerConfig.NumberOfClues;
      if (!this.debug)
        return;
      DebugLog.Log(this, string.Format("maxClues set from serverconfig on client: {0}", (object) this.maxClues));
    }

    private void UpdateTargetHeartForQuarry()
    {
      this.doLocatorUpdate = false;
      // A zero id yields rate 0, which maps to Off.
      if (this.quarryID != 0U)
        this.targetHeartRate = this.GetHeartrateForObjectAt(this.quarryLocation);
      else
        this.targetHeartRate = 0;
      this.targetHeartState = this.GetTargetHeartState((float) this.targetHeartRate);
    }

    /// <summary>
    /// With the defaults 60 and 150, rates of 0 or 59 give Off, 60 to 149 give On, and 150 or more
    /// give Max.
    /// </summary>
    private QuarryLocatorHeartHUD.HeartState GetTargetHeartState(float targetHeartRate)
    {
      if ((double) targetHeartRate < (double) this.minHeartRateBPM)
        return QuarryLocatorHeartHUD.HeartState.Off;
      if ((double) targetHeartRate >= (double) this.minHeartRateBPM && (double) targetHeartRate < (double) this.maxHeartRateBPM)
        return QuarryLocatorHeartHUD.HeartState.On;
      return (double) targetHeartRate >= (double) this.maxHeartRateBPM ? QuarryLocatorHeartHUD.HeartState.Max : QuarryLocatorHeartHUD.HeartState.Off;
    }

    /// <summary>
    /// Uses the state from before this frame's adoption. The comparison relies on the enum order:
    /// only On and Max (and Total) show an icon.
    /// </summary>
    private void UpdateAboveBelow()
    {
      this.aboveIcon.enabled = false;
      this.belowIcon.enabled = false;
      if (this.currentHeartState <= QuarryLocatorHeartHUD.HeartState.Off)
        return;
      // A 2-unit dead zone around the player's height: with the player at y 10, a target at y 7
      // shows the below icon, y 13 shows above, and y 11 shows neither.
      if ((double) this.quarryLocation.y + 2.0 < (double) this.playerLocation.y)
        this.belowIcon.enabled = true;
      else
        this.aboveIcon.enabled = (double) this.quarryLocation.y - 2.0 > (double) this.playerLocation.y;
    }

    private int GetHeartrateForObjectAt(Vector3 objectWorldPos)
    {
      // Both the offset and the camera forward are flattened to the ground plane, so height does
      // not affect the facing angle.
      Vector3 lhs = objectWorldPos - this.playerLocation;
      lhs.y = 0.0f;
      Vector3 forward = Camera.main.transform.forward;
      forward.y = 0.0f;
      Vector3.Normalize(forward);
      float num1 = Vector3.Angle(forward, lhs);
      int heartRateBasedOnDistance = this.GetHeartRateBasedOnDistance(objectWorldPos);
      // Being close enough for the max rate overrides facing, so a near target still reads Max
      // behind the player. Otherwise a target outside the cone returns 0, which maps to Off.
      if ((double) num1 < (double) this.heartFOV / 2.0 || heartRateBasedOnDistance >= this.maxHeartRateBPM)
      {
        if (this.debug)
          Debug.Log((object) string.Format("Angle: {0} pos: {1} dir: {2}", (object) num1, (object) objectWorldPos.ToString(), (object) lhs.ToString()));
        return heartRateBasedOnDistance;
      }
      return 0;
    }

    /// <summary>
    /// Squared distances are compared so the square root is only taken for the interpolated middle
    /// band.
    /// </summary>
    private int GetHeartRateBasedOnDistance(Vector3 objectWorldPos)
    {
      float sqrMagnitude = (objectWorldPos - this.playerLocation).sqrMagnitude;
      if ((double) sqrMagnitude >= (double) this.maxDistanceToOtherPlayer * (double) this.maxDistanceToOtherPlayer)
        return this.minHeartRateBPM;
      float minDistToPlayer = this.GetMinDistToPlayer();
      // The inner threshold depends on clues found, but the interpolation below always spans the
      // all-clues distance to the max distance. With no clues (threshold 26), a target at distance
      // 26 maps to about 133 BPM, and just inside it jumps to 150.
      if ((double) sqrMagnitude < (double) minDistToPlayer * (double) minDistToPlayer)
        return this.maxHeartRateBPM;
      float num1 = Mathf.Sqrt(sqrMagnitude);
      // Example with defaults: at distance 54 the fraction is 1 - (54 - 8) / (100 - 8) = 0.5,
      // which Lerp turns into 105 BPM. Lerp clamps the fraction to 0..1.
      float num2 = (float) (1.0 - ((double) num1 - (double) this.minDistanceToOtherPlayerAllClues) / ((double) this.maxDistanceToOtherPlayer - (double) this.minDistanceToOtherPlayerAllClues));
      int num3 = Mathf.CeilToInt(Mathf.Lerp((float) this.minHeartRateBPM, (float) this.maxHeartRateBPM, num2));
      if (this.debug)
        Debug.Log((object) ("GetHeartRateBasedOnDistance: " + (object) num3 + " Amount Percentage: " + (object) num2));
      return num3;
    }

    /// <summary>
    /// Interpolates the max-rate distance from the no-clue value down to the all-clue value. With 3
    /// max clues and 1 found, the fraction is 2/3, giving 8 + 0.667 * 18 = 20.
    /// </summary>
    private float GetMinDistToPlayer()
    {
      // Avoids dividing by zero when the config has no clues.
      if (this.maxClues == 0)
        return this.minDistanceToOtherPlayerAllClues;
      int num1 = this.cluesFound;
      // Only the upper end is clamped. A negative count set from the console gives a fraction
      // above 1, so -3 of 3 yields 8 + 2 * 18 = 44.
      if (num1 > this.maxClues)
        num1 = this.maxClues;
      float num2 = (float) (this.maxClues - num1) / (float) this.maxClues;
      return this.minDistanceToOtherPlayerAllClues + num2 * (this.minDistanceToOtherPlayerNoClues - this.minDistanceToOtherPlayerAllClues);
    }

    /// <summary>
    /// Returns whether the command succeeded. Any integer is accepted, and the dirty flag makes the
    /// next LateUpdate apply the new threshold.
    /// </summary>
    private bool OnSetCluesFound(string[] args)
    {
      if (args.Length != 1)
      {
        UConsole.LogWarn("set_clues_found expects one argument only.");
        return false;
      }
      int result;
      if (int.TryParse(args[0], out result))
      {
        this.SetCluesFound(result);
        this.doLocatorUpdate = true;
        return true;
      }
      UConsole.LogErr(args[0] + " is not an integer.");
      return false;
    }

    /// <summary>
    /// Always reports failure with a warning.
    /// </summary>
    private bool OnSetFakeQuarryPosition(string[] args)
    {
      UConsole.LogWarn("Only available in the Editor");
      return false;
    }

    private void SetCluesFound(int newVal)
    {
      this.cluesFound = newVal;
      this.UpdateCluesFoundUI();
    }

    private void UpdateCluesFoundUI()
    {
      // Example: 2 of 3 clues with fontSize 40 gives "2<size=30>/3</size>", so the total is drawn
      // at three-quarters size.
      if (!((Object) this.numberOfCluesElement != (Object) null))
        return;
      ((TMP_Text) this.numberOfCluesElement).text = string.Format("{0}<size={1}>/{2}</size>", (object) this.cluesFound, (object) (float) ((double) ((TMP_Text) this.numberOfCluesElement).fontSize * 0.75), (object) this.maxClues);
    }

    private void SetImageAlpha(Image img, float alpha)
    {
      // The Unity bool conversion skips both null and destroyed images.
      if (!(bool) (Object) img)
        return;
      Color color = img.color;
      color.a = alpha;
      img.color = color;
    }

    /// <summary>
    /// Order matters: UpdateAboveBelow compares states with &lt;=. None and Total are never chosen
    /// by GetTargetHeartState.
    /// </summary>
    public enum HeartState
    {
      None,
      Off,
      On,
      Max,
      Total,
    }
  }
}
