/*
 * A flying ability toggled by a console command in debug builds for the local player. Starting it
 * disables the animator monitor and hides the body. For the local player it also switches the
 * collision layer, turns off camera collision, pitch limits and occlusion culling, clears the
 * current interaction and starts a per-frame coroutine. That coroutine copies the camera pose into
 * a child helper object and moves the CharacterController along the camera's forward and right
 * axes. Stopping the ability runs the same Enable method with false, which reverses each change.
 * The console commands are held in static fields, created in Start and unregistered in OnDestroy.
 */
using UnityEngine;
using Opsive.ThirdPersonController;
using System.Collections;
using ProjectX.Player;
using SELDELOR.Utils;
using EventSystem = ProjectX.EventSystem;

namespace ProjectX.Abilities
{
    public class XPlayerFly : CharacterAbility
    {
		/// <summary>
		/// When true, start and stop are written to DebugLog.
		/// </summary>
		public bool debug = false;
		
		/// <summary>
		/// Filled lazily by the Player property on first use.
		/// </summary>
		private XPlayer _player = null;
		private XPlayerInput playerInput;
        private CharacterController characterController;
        private AnimatorMonitor animMonitor;
        private PlayerCharacter playerChar;
        private GameObject camObj;

        /// <summary>
        /// Static, so these commands are shared by every instance of the class; only an instance
        /// whose player is local creates them.
        /// </summary>
        static private CCommand fly;
        static private CCommand flySpeed;
        static private CCommand flyFastSpeed;

        /// <summary>
        /// Handle of the running UpdateFlying coroutine; null while not flying, which stops a
        /// second coroutine from starting.
        /// </summary>
        Coroutine flyingCoroutine = null;

        /// <summary>
        /// Speed
        /// </summary>
        [Tooltip("Fly Speed.")]
        [SerializeField]
        private float speedNormal = 1f;
        /// <summary>
        /// Replaces speedNormal while button 4 is held; both speeds can be changed at runtime
        /// through the console commands.
        /// </summary>
        [Tooltip("Fly Fast Speed.")]
        [SerializeField]
        private float speedFast = 2f;

        /// <summary>
        /// The ability has been constructed.
        /// </summary>
        protected override void Awake()
        {
            // The components are looked up once here; later code checks each one for null before
            // using it.
            base.Awake();

            playerInput = m_GameObject.GetComponentForType<XPlayerInput>();
            characterController = m_GameObject.GetComponentForType<CharacterController>();
            animMonitor = m_GameObject.GetComponentForType<AnimatorMonitor>();
            playerChar = m_GameObject.GetComponentForType<PlayerCharacter>();

            // create camobject to calc cam rotation to world...
            camObj = new GameObject("FlyCamObj");
            // The helper is parented to the character, so it is destroyed with it, and it serves
            // only as a transform whose forward and right follow the camera.
            camObj.transform.parent = transform;
        }
        protected override void Start()
        {
            base.Start();

            // Commands are registered only after base Start has run, once the local-player check
            // in InitialiseConCommands can be made.
            InitialiseConCommands();
        }

        void OnDestroy()
        {
            // Each non-null static command is unregistered, whichever instance created it.
            UnregisterConCommands();
        }

        private XPlayer Player
        {
            get
            {
                // The lookup is retried on every access while no XPlayer is found, so the error is
                // logged on each attempt.
                if (_player == null)
                {
                    _player = m_GameObject.GetComponentForType<XPlayer>();
                    if (_player == null)
                    {
                        Debug.LogErrorFormat(gameObject, "XPlayerFly ability attached to {0} which does NOT have an XPlayer component. XPlayer is required for this ability to work.", name);
                    }
                }

                return _player;
            }
        }

        #region ConCommands

        private void InitialiseConCommands()
        {
            // Release builds and non-local players register nothing, so the static fields stay
            // null for them.
            if (Debug.isDebugBuild)
            {
                if (Player != null && Player.isLocalPlayer)
                {
                    fly = new CCommand("fly", "Toggles fly ability.", "fly", CCommandFlags.None);
                    fly.CommandExecuted += new CommandExecuted(CCFly);

                    flySpeed = new CCommand ("flySpeed", "Sets the speed for flying.", "flySpeed <speed>", CCommandFlags.RequireArgs);
                    flySpeed.CommandExecuted += new CommandExecuted(CCFlySpeed);

                    flyFastSpeed = new CCommand("flyFastSpeed", "Sets the speed for flying fast.", "flyFastSpeed <speed>", CCommandFlags.RequireArgs);
                    flyFastSpeed.CommandExecuted += new CommandExecuted(CCFlyFastSpeed);
                }
            }
        }

        private void UnregisterConCommands()
        {
            if (Debug.isDebugBuild)
            {
                if (fly != null)
                {
                    fly.Unregister();
                }

                if (flySpeed != null)
                {
                    flySpeed.Unregister();
                }

                if (flyFastSpeed != null)
                {
                    flyFastSpeed.Unregister();
                }
            }
        }

        /// <summary>
        /// Toggles the flying ability
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        bool CCFly(string[] args)
        {
            // The toggle follows IsActive, using server-side calls on a host or server and
            // client-side calls otherwise, both with the second argument true. The log line and
            // the true result do not depend on whether the start or stop succeeded.
            if (IsActive)
            {
                if (UnityEngine.Networking.NetworkServer.active)
                {
                    CharacterAbilities.ServerTryStopAbility(this, true);
                }
                else
                {
                    CharacterAbilities.ClientTryStopAbility(this, true);
                }
                UConsole.Log(string.Format("Fly Disabled"));
            }
            else
            {
                if (UnityEngine.Networking.NetworkServer.active)
                {
                    CharacterAbilities.ServerTryStartAbility(this, true);
                }
                else
                {
                    CharacterAbilities.ClientTryStartAbility(this, true);
                }
                UConsole.Log(string.Format("Fly Enabled"));
            }
            return true;
        }
        bool CCFlySpeed(string[] args)
        {
            // Exactly one argument parsed as a float is needed; "flySpeed 3.5" sets speedNormal to
            // 3.5, while a missing, extra or unparsable argument logs an error and returns false.
            if (args.Length == 1)
            {
                float speed = 0;
                if (float.TryParse(args[0], out speed))
                {
                    speedNormal = speed;
                    UConsole.Log(string.Format("Normal Fly Speed Set: {0}", speed));
                    return true;
                }
            }
            UConsole.LogErr("Can't Set Fly Speed");
            return false;
        }
        bool CCFlyFastSpeed(string[] args)
        {
            // Works like CCFlySpeed but sets speedFast.
            if (args.Length == 1)
            {
                float speed = 0;
                if (float.TryParse(args[0], out speed))
                {
                    speedFast = speed;
                    UConsole.Log(string.Format("Fast Fly Speed Set: {0}", speed));
                    return true;
                }
            }
            UConsole.LogErr("Can't Set Fly Fast Speed");
            return false;
        }
        #endregion
        /// <summary>
        /// The ability has started.
        /// </summary>
        protected override void AbilityStarted()
        {
			if ( debug )
				DebugLog.Log( this, "Started" );
            base.AbilityStarted();

			// All the flying setup lives in Enable so that AbilityStopped can undo it with
			// Enable(false).
			Enable( true );
		}

		/// <summary>
		/// The ability has stopped.
		/// </summary>
		protected override void AbilityStopped()
        {
			if ( debug )
				DebugLog.Log( this, "Stopped" );
            base.AbilityStopped();

			// Reverses everything Enable(true) changed and stops the movement coroutine.
			Enable( false );
		}

		/// <summary>
		/// Should the movement ability apply the movement to the character?
		/// </summary>
		/// <returns>True if the movement should be applied.</returns>
		public override bool Move()
        {
			// Returning false means no movement is applied through this ability; flying moves the
			// CharacterController directly from the coroutine.
			return false;
		}

		private void Enable( bool bEnable )
        {
			// Disable mecanim
			if (animMonitor != null)
            {
				// The animator monitor is off while flying and back on afterward.
				animMonitor.enabled = !bEnable;
			}

            // hide body
            if (playerChar != null)
            {
                // The body is hidden while flying; BodyObj must be assigned on PlayerCharacter.
                playerChar.BodyObj.SetActive(!bEnable);
            }

            // Collision, camera, interaction and movement changes apply only to the local player;
            // on other clients only the animator and body visibility change.
            if (Player != null && Player.isLocalPlayer)
            {
                // The argument is inverted, so flying puts the player on layer 2 and stopping sets
                // layer 13.
                EnableAllCollision(!bEnable);

                var playerCamera = Player.gameObject.GetComponentForType<Player.XPlayerCamera>();
                if (playerCamera != null)
                {
                    // Camera collision is disabled, the pitch limit lifted and occlusion culling
                    // turned off while flying, and each is restored when flying stops; missing
                    // camera parts are skipped.
                    if (playerCamera.CameraController != null)
                        playerCamera.CameraController.disableCollision = bEnable;
                    if (playerCamera.FreeFormPlayerCamera != null)
                        playerCamera.FreeFormPlayerCamera.limitPitch = !bEnable;
                    if (playerCamera.PlayerCamera != null)
                        playerCamera.PlayerCamera.useOcclusionCulling = !bEnable;
                }

                if (bEnable)
                {
                    // disable current interaction...
                    EventHandler.ExecuteEvent<string, string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.InteractionChange), null, null);

                    if (flyingCoroutine == null)
                    {
                        flyingCoroutine = StartCoroutine(UpdateFlying());
                    }
                }
                else
                {
                    if (flyingCoroutine != null)
                    {
                        // The handle is cleared so a later Enable(true) can start a new coroutine.
                        StopCoroutine(flyingCoroutine);
                        flyingCoroutine = null;
                    }
                }

			}
		}

		/// <summary>
		/// Change layer to enable/disable all character collision.
		/// </summary>
		/// <param name="bEnable"></param>
		private void EnableAllCollision( bool bEnable )
        {
			if ( Player != null )
            {
				if ( bEnable )
                {
					// Layer 13 is always the one restored, whatever layer the object had before
					// flying began.
					Player.gameObject.layer = 13;
				}
                else
                {
					Player.gameObject.layer = 2;
				}
			}
		}

        private IEnumerator UpdateFlying()
        {
            // Runs every frame until Enable(false) stops it, and moves only on frames where the
            // ability system reports HasControl.
            while (true)
            {
                if (CharacterAbilities != null && CharacterAbilities.HasControl())
                {
                    UpdateFlyingMovement();
                }

                yield return null;
            }
        }

        private void UpdateFlyingMovement()
        {
            // Movement needs the local player with input allowed, plus an enabled
            // CharacterController.
            if (Player != null && Player.isLocalPlayer && Player.InputAllowed)
            {
                if (playerInput != null && characterController != null && characterController.enabled)
                {
                    float horz, vert;
                    // The first out argument is the vertical (forward/back) axis and the second is
                    // the horizontal one.
                    playerInput.GetMovementAxisInput(out vert, out horz);

                    if (Player != null)
                    {
                        if (camObj != null)
                        {
                            var playerCamera = Player.gameObject.GetComponentForType<Player.XPlayerCamera>();
                            if (playerCamera != null && playerCamera.PlayerCamera != null)
                            {
                                // Copying the camera pose means the direction includes pitch, so
                                // pushing forward while looking down also descends.
                                camObj.transform.position = playerCamera.PlayerCamera.transform.position;
                                camObj.transform.rotation = playerCamera.PlayerCamera.transform.rotation;

                                // dir is not normalized; forward plus right input of 1 each gives
                                // length about 1.41, so diagonal flight is faster.
                                Vector3 dir = vert * camObj.transform.forward + horz * camObj.transform.right;
                                // Distance per frame is speed times frame time; speedNormal 1 at
                                // 0.02 s per frame gives 0.02 units, or 1 unit per second.
                                Vector3 moveMent = dir * speedNormal * Time.deltaTime;

                                // if jump/crouch then move up/down
                                if (playerInput.GetButton(19))
                                {
                                    moveMent.y = speedNormal * Time.deltaTime;
                                }
                                else if (playerInput.GetButton(10))
                                {
                                    moveMent.y = -speedNormal * Time.deltaTime;
                                }

                                // if sprint move faster...
                                if (playerInput.GetButton(4))
                                {
                                    moveMent = dir * speedFast * Time.deltaTime;

                                    // if jump/crouch then move up/down
                                    if (playerInput.GetButton(19))
                                    {
                                        moveMent.y = speedFast * Time.deltaTime;
                                    }
                                    else if (playerInput.GetButton(10))
                                    {
                                        moveMent.y = -speedFast * Time.deltaTime;
                                    }
                                }

                                // CharacterController.Move applies the step with collision against
                                // the controller's layer setup.
                                characterController.Move(moveMent);
                            }
                        }
                    }
                }
            }
        }
    }
}
