using UnityEngine;
using ProjectX;
using ProjectX.EventSystem;
using ProjectX.CoreGameLoop;
using ProjectX.Camera;
using UnityEngine.Networking;
using UnityEngine.PostProcessing;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ProjectX.Player
{
	public class XPlayerCamera : NetworkBehaviour 
    {
        [SerializeField, UnityEngine.Tooltip("Distance from player towards camera to position the listener.")]
        public float							listenerDistance	= 1.0f;

        public bool                             debug               = false;

        // LINKS:
        protected UnityEngine.Camera            _playerCamera       = null;
        public UnityEngine.Camera               PlayerCamera
        {
            get { return playerCamera; }
        }
        protected UnityEngine.Camera            playerCamera
        {
            get 
            {
                if (_playerCamera == null)
                {
                    GameObject playerCameraGO = GameObject.Find("ThirdPersonCamera");
                    if (playerCameraGO != null)
                        _playerCamera = playerCameraGO.GetComponent<UnityEngine.Camera>();
                }
                return _playerCamera;
            }
        }

        protected SELDELOR.ThirdPersonCamera.CameraController _cameraController = null;
        public SELDELOR.ThirdPersonCamera.CameraController    CameraController
        {
            get { return cameraController; }
        }
        protected SELDELOR.ThirdPersonCamera.CameraController cameraController
        {
            get 
            {
                if (PlayerCamera != null)
                    _cameraController = PlayerCamera.GetComponent<SELDELOR.ThirdPersonCamera.CameraController>();
                
                return _cameraController;
            }
        }

        protected SELDELOR.ThirdPersonCamera.FreeForm         _freeFormPlayerCamera = null;
        public SELDELOR.ThirdPersonCamera.FreeForm            FreeFormPlayerCamera
        {
            get { return freeFormPlayerCamera; }
        }
        protected SELDELOR.ThirdPersonCamera.FreeForm         freeFormPlayerCamera
        {
            get 
            {
                if (PlayerCamera != null)
                    _freeFormPlayerCamera = PlayerCamera.GetComponent<SELDELOR.ThirdPersonCamera.FreeForm>();

                return _freeFormPlayerCamera;
            }
        }

        protected PostProcessingBehaviour           _postProcessingBehaviour = null;
        public PostProcessingBehaviour              PostProcessingBehaviour
        {
            get { return postProcessingBehaviour; }
        }
        protected PostProcessingBehaviour           postProcessingBehaviour
        {
            get 
            {
                if (PlayerCamera != null)
                    _postProcessingBehaviour = PlayerCamera.GetComponent<PostProcessingBehaviour>();

                return _postProcessingBehaviour;
            }
        }

        protected CameraShake				        _cameraShake = null;
        public CameraShake                        CameraShake
        {
            get { return cameraShake; }
        }
        protected CameraShake                       cameraShake
        {
            get 
            {
                if (PlayerCamera != null)
                    _cameraShake = PlayerCamera.GetComponent<CameraShake>();

                return _cameraShake;
            }
        }

        // VARIABLES:
        [SerializeField] private float          fovIdle = 80.0f;
        [SerializeField] private float          fovWalk = 80.0f;
        [SerializeField] private float          fovFastWalk = 82.0f;
        [SerializeField] private float          fovRun = 85.0f;
        [SerializeField] private float          fovDeath = 100.0f;
        [SerializeField] private float          fovInterpolation = 3.0f;

        [SerializeField] private float			deathPitch = 55.0f;
		[SerializeField] private float			pitchInterpolation = 10.0f;

        [SerializeField] public Vector2		defaultMouseSensitivity = new Vector2(0.75f, 0.5f);
        [SerializeField] public Vector2		defaultControllerSensitivity = new Vector2(0.75f, 0.5f);
        [SerializeField, Tooltip("Test reset, will reset camera to default position behind target (only works in Unity Editor).")]	
														private bool			testReset = false;
        [SerializeField, Tooltip("Offset from height of target for camera to start at when reset.")]	
														private float			startHeightOffset = 0.5f;

        private float							targetFOV;
        private float							currentFOV;

        private bool							deathModeActive = false;
        private bool							mainCamListenerEnabled = true;

        private enum FOVState
        {
            None = 0,
            Increasing = 1,
            Decreasing = 2,
        }

        private FOVState                        fovState = FOVState.None;

        private bool							pitchDataStored = false;
        private float							pitchBeforeDeath;
        private float							minPitchBeforeDeath;
        private float							maxPitchBeforeDeath;
        private bool							updatePitch = false;
        private float							currentPitch = 0.0f;

        // CCOMMANDS:
        CCommand								camera_far_clip;

        // Gameobject to listen to the main camera 
        private UnityEngine.GameObject          playerCamListener = null;

        // FUNCTIONS:
        private void Awake()
        {
            ResetFOV();
        }

        private void OnDestroy()
        {
            UnregisterCCommands();
        }

        private void OnEnable()
        {
            // Register events
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<bool>(gameObject, "OnAllowGameplayInput", AllowGameplayInput);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<bool, bool>(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterCreated), OnCharacterCreated);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.Attacked), OnAttacked);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<KillData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.KillResolved), OnKillResolved);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.OnRespawn), OnRespawn);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<ProjectX.CoreGameLoop.KillData>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.Stun), OnStunned);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<float>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.ShakeScreen), OnShakeScreen);

            Opsive.ThirdPersonController.EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), HandleMovementEvent);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), HandleMovementEvent);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), HandleMovementEvent);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Idle), HandleMovementEvent);

            Opsive.ThirdPersonController.EventHandler.RegisterEvent(Events.GetEventIDString(EventID.QualityLevelChanged), OnQualityLevelChanged);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.MouseSensitivityChanged), OnMouseSensitivityChanged);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.MouseInvertChanged), OnMouseInvertChanged);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<float>(Events.GetEventIDString(EventID.ControllerSensitivityChanged), OnControllerSensitivityChanged);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.ControllerInvertChanged), OnControllerInvertChanged);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<bool>(Events.GetEventIDString(EventID.UseControllerChanged), OnUseControllerLookChanged);

            Opsive.ThirdPersonController.EventHandler.RegisterEvent<bool>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatActive), OnChatActive);
        }

        private void OnDisable()
        {
            // Unregister events
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<bool>(gameObject, "OnAllowGameplayInput", AllowGameplayInput);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<bool, bool>(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterCreated), OnCharacterCreated);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.Attacked), OnAttacked);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<KillData>(EventSystem.Events.GetEventIDString(EventSystem.EventID.KillResolved), OnKillResolved);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.OnRespawn), OnRespawn);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<ProjectX.CoreGameLoop.KillData>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.Stun), OnStunned);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<float>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.ShakeScreen), OnShakeScreen);

            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Walking), HandleMovementEvent);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.FastWalking), HandleMovementEvent);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Running), HandleMovementEvent);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<XPlayer, EnvironmentEvent>(Events.GetEventIDString(EventID.Idle), HandleMovementEvent);

            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(Events.GetEventIDString(EventID.QualityLevelChanged), OnQualityLevelChanged);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.MouseSensitivityChanged), OnMouseSensitivityChanged);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.MouseInvertChanged), OnMouseInvertChanged);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<float>(Events.GetEventIDString(EventID.ControllerSensitivityChanged), OnControllerSensitivityChanged);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.ControllerInvertChanged), OnControllerInvertChanged);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<bool>(Events.GetEventIDString(EventID.UseControllerChanged), OnUseControllerLookChanged);

            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<bool>(gameObject, EventSystem.Events.GetEventIDString(EventSystem.EventID.ChatActive), OnChatActive);
        }

        public override void OnStartLocalPlayer()
        {
            if (debug) { SELDELOR.Utils.DebugLog.Log(this, "OnStartLocalPlayer"); }

            base.OnStartLocalPlayer();
     
            // Init camera
            InitCamera();

            // Register any CCommands we need for this class.
            RegisterCCommands();


            // Restore settings when we start
            SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.UpdateSettings();
        }

        public void ResetFOV()
        {
            currentFOV = fovIdle;
            targetFOV = fovIdle;
        }

        void OnCharacterCreated(bool bChange, bool forceShow)
        {
            if (debug) { SELDELOR.Utils.DebugLog.Log(this, "OnCharacterCreated"); }            
            
            if (isLocalPlayer && !bChange)
            {
                InitCamera();

                pitchDataStored = false;
                updatePitch = false;
                deathModeActive = false;
            }
        }

        private void InitCamera()
        {
            if (CameraController != null)
                ResetTarget();
            else
                Debug.LogError("CameraController Not Found!");

            if (PostProcessingBehaviour != null)
            {
                if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.Low)
                {
                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using Low Post Processing Profile"); }

                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.LowPostProcessingProfile;
                }
                else if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.Medium)
                {
                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.MediumPostProcessingProfile;

                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using Medium Post Processing Profile"); }
                }
                else if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.High)
                {
                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.HighPostProcessingProfile;

                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using High Post Processing Profile"); }
                }
                else if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.Advanced)
                {
                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.AdvancedPostProcessingProfile;

                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using Advanced Post Processing Profile"); }
                }
            }

            InitListener();

            if (FreeFormPlayerCamera != null)
                FreeFormPlayerCamera.cameraEnabled = false;

            Reset();
        }

        private void RegisterCCommands()
        {
        }

        private void UnregisterCCommands()
        {
            if (camera_far_clip != null)
                camera_far_clip.Unregister();
        }

        private void AllowGameplayInput(bool allow)
        {
            if (FreeFormPlayerCamera != null)
                FreeFormPlayerCamera.cameraEnabled = allow;
        }

        public void Reset()
        {
            if (PlayerCamera != null && CameraController != null)
            {
                XPlayer xPlayer = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(gameObject);
                if (xPlayer != null)
                {
                    Vector3 targetPos = xPlayer.transform.position + CameraController.offsetVector;
                    Vector3 desiredPos = targetPos - xPlayer.transform.forward * CameraController.desiredDistance;
                    desiredPos.y += startHeightOffset;

                    PlayerCamera.transform.position = desiredPos;
                    PlayerCamera.transform.LookAt(targetPos);
                }
            }
        }

        void UpdateReset()
        {
        }

        void Update () 
        {
            UpdateFOV();

            UpdatePitch();

            UpdateListener();

            UpdateReset ();
        }

		/// <summary>
		/// Set the target of the camera.
		/// </summary>
		/// <param name="target">The new target camera target.</param>
		public void SetTarget(Transform target)
		{		
            if (CameraController != null)
            {
                _cameraController.SetTarget(target);
            }
		}

		/// <summary>
		/// Set the camera target back to it's original.
		/// </summary>
		public void ResetTarget()
		{
            if (CameraController != null)
            {
                _cameraController.SetTarget(transform);
            }
		}

        void HandleMovementEvent(XPlayer xPlayer, EnvironmentEvent ev)
        {
            // Don't change
            if (deathModeActive)
                return;

            XPlayer localXPlayer = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(gameObject);

            if (isLocalPlayer && localXPlayer != null && xPlayer.PlayerID == localXPlayer.PlayerID)
            {
                switch (ev.EventType)
                {
                    case EnvironmentEventType.PlayerIdle:
                        SetFOV(fovIdle);
                        break;
                    case EnvironmentEventType.PlayerWalking:
                        SetFOV(fovWalk);
                        break;
                    case EnvironmentEventType.PlayerFastWalking:
                        SetFOV(fovFastWalk);
                        break;
                    case EnvironmentEventType.PlayerRunning:
                        SetFOV(fovRun);
                        break;
                }
            }
        }

        void SetFOV(float fov)
        {
            targetFOV = fov;

            if (targetFOV > currentFOV)
            {
                fovState = FOVState.Increasing;

                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("Set Target FOV: {0}, Increasing", targetFOV));
            }
            else if (targetFOV < currentFOV)
            {
                fovState = FOVState.Decreasing;

                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("Set Target FOV: {0}, Decreasing", targetFOV));
            }
            else
            {
                fovState = FOVState.None;
            }
        }

        void UpdateFOV()
        {
            if (isLocalPlayer && fovState != FOVState.None)
            {
                // Update FOV
                currentFOV = Mathf.Lerp(currentFOV, targetFOV, fovInterpolation * Time.deltaTime);

                if(fovState == FOVState.Increasing)
                {
                    // Rounding issues, so allow slight under lerp
                    if (currentFOV >= (targetFOV - 0.01f))
                    {
                        currentFOV = targetFOV;
                        fovState = FOVState.None;

                        if (debug)
                            SELDELOR.Utils.DebugLog.Log(this, string.Format("Finished Increasing FOV: {0}", currentFOV));
                    }
                }
                else if(fovState == FOVState.Decreasing)
                {
                    // Rounding issues, so allow slight over lerp
                    if (currentFOV <= (targetFOV + 0.01f))
                    {
                        currentFOV = targetFOV;
                        fovState = FOVState.None;

                        if (debug)
                            SELDELOR.Utils.DebugLog.Log(this, string.Format("Finished Decreasing FOV: {0}", currentFOV));
                    }
                }

                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("Current FOV: {0}", currentFOV));

                if (playerCamera != null)
                {
                    playerCamera.fieldOfView = currentFOV;
                }
            }
        }

        bool ChangeCameraFarClip(string[] args)
        {
            // No args given
            if (args.Length == 0)
            {
                UConsole.Log("Camera far clip is currently set to " + PlayerCamera.farClipPlane);
                return true;
            }
            else if (args.Length > 1)
            {
                UConsole.LogWarn("Only one argument expected.");
                return false;
            }

            float farClip;
            if (float.TryParse(args[0], out farClip))
            {
                playerCamera.farClipPlane = farClip;
                UConsole.Log("Player camera far clip plane is now " + farClip);
                return true;
            }
            else
            {
                UConsole.LogErr(args[0] + " cannot be converted to a float.");
                return false;
            }
        }

        void OnQualityLevelChanged()
        {
            if (PostProcessingBehaviour != null)
            {
                if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.Low)
                {

                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using Low Post Processing Profile"); }

                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.LowPostProcessingProfile;
                }
                else if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.Medium)
                {
                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.MediumPostProcessingProfile;

                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using Medium Post Processing Profile"); }
                }
                else if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.High)
                {
                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.HighPostProcessingProfile;

                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using High Post Processing Profile"); }
                }
                else if (UserPrefs.GetQualityIndex() == (int)SettingsLevel.Advanced)
                {
                    PostProcessingBehaviour.profile = SELDELOR.Utils.Singleton<SettingsConfigManager>.Instance.AdvancedPostProcessingProfile;

                    if (debug) { SELDELOR.Utils.DebugLog.Log(this, "Camera Using Advanced Post Processing Profile"); }
                }
            }
        }

        void OnMouseSensitivityChanged(float mouseSensitivity)
        {
            if (FreeFormPlayerCamera != null)
            {
                FreeFormPlayerCamera.UpdateDefaultMouseSensitivity(defaultMouseSensitivity);
                FreeFormPlayerCamera.UpdateMouseSensitivity(mouseSensitivity);

                if (debug) { SELDELOR.Utils.DebugLog.Log(this, string.Format("Mouse Sensitivity Changed: {0}", mouseSensitivity)); }
            }
        }

        void OnMouseInvertChanged(bool mouseInvert)
        {
            if (FreeFormPlayerCamera != null)
            {
                FreeFormPlayerCamera.mouseInvertY = mouseInvert;

                if (debug) { SELDELOR.Utils.DebugLog.Log(this, string.Format("Mouse Inverted Changed: {0}", mouseInvert)); }
            }
        }

        void OnControllerSensitivityChanged(float controllerSensitivity)
        {
            if (FreeFormPlayerCamera != null)
            {
                FreeFormPlayerCamera.UpdateDefaultControllerSensitivity(defaultControllerSensitivity);
                FreeFormPlayerCamera.UpdateControllerSensitivity(controllerSensitivity);

                if (debug) { SELDELOR.Utils.DebugLog.Log(this, string.Format("Controller Sensitivity Changed: {0}", controllerSensitivity)); }
            }
        }

        void OnControllerInvertChanged(bool controllerInvert)
        {
            if (FreeFormPlayerCamera != null)
            {
                FreeFormPlayerCamera.controllerInvertY = controllerInvert;

                if (debug) { SELDELOR.Utils.DebugLog.Log(this, string.Format("Controller Inverted Changed: {0}", controllerInvert)); }
            }
        }

        void OnUseControllerLookChanged(bool useController)
        {
            if (FreeFormPlayerCamera != null)
            {
                if (debug) { SELDELOR.Utils.DebugLog.Log(this, string.Format("Use Controller Changed: {0}", useController)); }
            }
        }

		//deathmode funcitons
        void UpdatePitch()
        {
            // Update death mode pitch
            if (updatePitch && deathModeActive)
            {
                if (FreeFormPlayerCamera != null)
                {
                    if (Mathf.Abs(currentPitch - deathPitch) < 0.1f)
                    {
                        currentPitch = deathPitch;
                        updatePitch = false;
                    }
                    else
                    {
                        currentPitch = Mathf.Lerp(currentPitch, deathPitch, pitchInterpolation * Time.deltaTime);
                    }

                    // Apply new pitch
                    SetPitch(currentPitch);

                    // Lock camera
                    FreeFormPlayerCamera.MinPitch = currentPitch;
                    FreeFormPlayerCamera.MaxPitch = currentPitch;
                }
            }
        }

        void SetPitch(float pitch)
        {
            if (FreeFormPlayerCamera != null)
            {
                Vector3 newEuler = FreeFormPlayerCamera.transform.localRotation.eulerAngles;
                newEuler.x = pitch;

                // Correct negative values
                if (newEuler.x < 0.0f)
                    newEuler.x += 360.0f;

                FreeFormPlayerCamera.transform.localRotation = Quaternion.Euler(newEuler);
            }
        }

        public void EnableOffsetTranformUpdate(bool enable)
        {
            if (CameraController != null)
                CameraController.UpdateOffsetTranform = enable;
        }

        void OnAttacked(uint playerID)
        {
            EnableDeathCamera();
        }

        void EnableDeathCamera()
        {
            if (!isLocalPlayer)
                return;

            if (!deathModeActive)
            {
                deathModeActive = true;

                // Only while no winner is shown
                if (SELDELOR.Utils.Singleton<EndGameManager>.Instance != null && !SELDELOR.Utils.Singleton<EndGameManager>.Instance.IsWinnerShown)
                {
                    // Reset FOV
                    SetFOV(fovIdle);
                    currentFOV = fovIdle;

                    if (FreeFormPlayerCamera != null)
                    {
                        // Store current pitch
                        pitchDataStored = true;
                        pitchBeforeDeath = FreeFormPlayerCamera.transform.localRotation.eulerAngles.x;

                        minPitchBeforeDeath = FreeFormPlayerCamera.MinPitch;
                        maxPitchBeforeDeath = FreeFormPlayerCamera.MaxPitch;

                        if (pitchBeforeDeath > 180.0f)
                            pitchBeforeDeath -= 360.0f;

                        updatePitch = true;
                        currentPitch = pitchBeforeDeath;

                        // Invert mouse
                        FreeFormPlayerCamera.mouseInvertX = true;
                    }

                    // Switch to main camera listener
                    EnableMainListener(true);

                    // Hide HUD
			        Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HudHide));   
                }
            }
        }

        void DisableDeathCamera()
        {
            if (!isLocalPlayer)
                return;

            if (deathModeActive)
            {
                deathModeActive = false;

                // Reset FOV
                SetFOV(fovIdle);
                currentFOV = fovIdle;

                if (FreeFormPlayerCamera != null)
                {
                    // Reset old pitch
                    if (pitchDataStored)
                    {
                        pitchDataStored = false;
                        updatePitch = false;

                        FreeFormPlayerCamera.MinPitch = minPitchBeforeDeath;
						FreeFormPlayerCamera.MaxPitch = maxPitchBeforeDeath;
						SetPitch(pitchBeforeDeath);
                    }

                    // Non-invert mouse
                    FreeFormPlayerCamera.mouseInvertX = false;
                }

                // Revert back to main listener
                EnableMainListener(false);
                EnableOffsetTranformUpdate(true);

                // Show Hud
                Opsive.ThirdPersonController.EventHandler.ExecuteEvent(Events.GetEventIDString(EventID.HudShow));
            }
        }

		//death mode event
        void OnKillResolved(KillData killData)
        {
        }

        void OnRespawn()
        {
            DisableDeathCamera();
        }

        void OnStunned(ProjectX.CoreGameLoop.KillData killData)
        {
            DisableDeathCamera();
        } 

        void OnShakeScreen(float shakeDuration)
        {
            if (isLocalPlayer && cameraShake)
            {
                CameraShake.ShakeScreen(shakeDuration);
            }
        }

        void OnChatActive(bool bActive)
        {
            if (FreeFormPlayerCamera != null)
                FreeFormPlayerCamera.cameraEnabled = !bActive;
        }

		// Create and add an empty gameobject with an audio listener to act as the main camera's listener
        private void InitListener()
        {
			if (playerCamListener == null)
			{
				playerCamListener = new GameObject();
				XPlayer xPlayer = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(this.gameObject);
				if (xPlayer != null)
                {
                    playerCamListener.name = xPlayer + "_CamListener";
					playerCamListener.transform.parent = xPlayer.transform;
                }
				playerCamListener.AddComponent<AkAudioListener>();
				
				// disable it on creation, Enable it when entering the deathmode
				EnableMainListener(false);
			}
        }

        // Constantly update the audio listener to match the main camera position and rotation
        private void UpdateListener()
        {
            if (isLocalPlayer && playerCamListener != null && !mainCamListenerEnabled)
            {
                XPlayer xPlayer = Opsive.ThirdPersonController.Utility.GetComponentForType<XPlayer>(gameObject);
                
                if (xPlayer != null && FreeFormPlayerCamera != null && CameraController != null)
                {
                    Vector3 mainCamPos = FreeFormPlayerCamera.transform.position;
                    Vector3 targetPos = xPlayer.transform.position + CameraController.offsetVector;

                    if (playerCamListener != null)
                    {
                        Vector3 distVec = mainCamPos - targetPos;
                        float dist = distVec.sqrMagnitude;

                        if (dist > listenerDistance * listenerDistance)
                        {
                            Vector3 listenerPos = targetPos + distVec.normalized * listenerDistance;
                            playerCamListener.transform.position = listenerPos;
                        }
                        else
                        {
                            playerCamListener.transform.position = mainCamPos;
                        }

                        playerCamListener.transform.rotation = FreeFormPlayerCamera.transform.rotation;
                    }
                }
            } 
        }

        public void EnableMainListener(bool bEnable)
        {
            if (PlayerCamera != null)
            {
				AkAudioListener cachedMainCamListener = Opsive.ThirdPersonController.Utility.GetComponentForType<AkAudioListener>(PlayerCamera.gameObject);
                if (cachedMainCamListener != null)
                {
                    cachedMainCamListener.enabled = bEnable;
                    mainCamListenerEnabled = bEnable;

                    if(playerCamListener != null)
                        playerCamListener.gameObject.SetActive(!bEnable);
                }
            }
        }

	#region UNet

        private void UNetVersion()
        {
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            return false;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
        }

	#endregion // UNet
    }
}
