/*
 * Manages a networked player's weapons. It keeps one chosen weapon type per weapon set, builds the
 * visible weapon and tracks which type and set are equipped. Building a weapon takes the prefab
 * that WeaponManager returns and instantiates a temporary copy. Each SkinnedMeshRenderer in that
 * copy is rebuilt as a MeshObject under `parent`, bound to `skeleton`, and then the copy is
 * destroyed. Type, set and visibility are SyncVars written on the server; other clients rebuild
 * their copy through the type hook. Debug console commands and quick-change keys on the local
 * player go to the server by Command and come back to every client by ClientRpc.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

namespace ProjectX.Weapons
{
    // PlayerWeapons
    // - A place to look after a player's weapons
    public class PlayerWeapons : UnityEngine.Networking.NetworkBehaviour
    {
        /// <summary>
        /// When true, most steps write trace messages to the log; it has no effect on behaviour.
        /// </summary>
        public bool debug = false;

        /// <summary>
        /// Equipped by CreateStartWeapon when a character reset has no remembered weapon to
        /// recreate; None means nothing is equipped.
        /// </summary>
        [SerializeField]
        [Tooltip("Used to give a specific weapon to player by default.")]
        WeaponType startWeapon;

        /// <summary>
        /// When true, ChangeWeapon shows new meshes even if the caller did not ask to show them.
        /// </summary>
        [SerializeField]
        [Tooltip("Used to show weapon after it is created.")]
        bool showOnCreate;

        /// <summary>
        /// Read every frame by Update; the weapon_quick_change console command flips it at runtime.
        /// </summary>
        [Tooltip("Used to allow quick weapon changes via defined keys.")]
        [SerializeField]
        bool allowQuickWeaponChange;
        /// <summary>
        /// These five keys are only polled in debug builds on the local player, each mapping to one
        /// WeaponSet.
        /// </summary>
        [SerializeField]
        KeyCode quickWeaponKeyBludgeon;
        [SerializeField]
        KeyCode quickWeaponKeyShooting;
        [SerializeField]
        KeyCode quickWeaponKeySlashing;
        [SerializeField]
        KeyCode quickWeaponKeyStabbing;
        [SerializeField]
        KeyCode quickWeaponKeyFistycuffs;

        /// <summary>
        /// MeshObject components of the weapon now built, used to show and hide it; DestroyWeapon
        /// destroys their mesh objects and clears the list.
        /// </summary>
        List<ProjectX.Utils.MeshObject> weaponMeshes = new List<ProjectX.Utils.MeshObject>();
        /// <summary>
        /// Holder GameObjects named "Weapon", one per copied renderer, kept so DestroyWeapon can
        /// remove them all.
        /// </summary>
        List<GameObject> weaponMeshObjects = new List<GameObject>();
        /// <summary>
        /// Weapon type chosen for each WeaponSet; filled by InitWeaponLoadouts in Awake, so later
        /// writes only replace existing keys and never add new ones.
        /// </summary>
        Dictionary<WeaponSet, WeaponType> weaponLoadOuts = new Dictionary<WeaponSet, WeaponType>();
        /// <summary>
        /// Both default to this GameObject in Awake; parent receives the weapon holders and
        /// skeleton is the bone rig the meshes are bound to.
        /// </summary>
        GameObject parent, skeleton;

        /// <summary>
        /// Clients receive the server's value through OnCurrentWeaponTypeChanged, which rebuilds
        /// the weapon on non-server clients.
        /// </summary>
        [SyncVar(hook = "OnCurrentWeaponTypeChanged")]
        WeaponType currentWeaponType = WeaponType.None;

        /// <summary>
        /// Written by ChangeWeapon, pickups, RFK changes and game end; this class never clears it
        /// in DestroyWeapon.
        /// </summary>
        [SyncVar]
        WeaponSet currentWeaponSet = WeaponSet.None;

        /// <summary>
        /// Mirrors whether the meshes were last shown; ToggleWeapon relies on it to decide which
        /// way to flip.
        /// </summary>
        [SyncVar]
        bool isVisible = false;

        #region Properties

        // CurrentWeaponType
        public WeaponType CurrentWeaponType
        {
            // Returns this instance's copy of the synced type, which on a client can briefly
            // differ from the server until a sync or command arrives.
            get
            {
                return currentWeaponType;
            }
        }

        // CurrentWeaponSet
        public WeaponSet CurrentWeaponSet
        {
            get
            {
                return currentWeaponSet;
            }
        }

        // IsVisible
        public bool IsVisible
        {
            get
            {
                return this.isVisible;
            }
        }

        // HasWeapon
        public bool HasWeapon
        {
            get
            {
                // True for any type other than None.
                return currentWeaponType != WeaponType.None ? true : false;
            }
        }

        #endregion

        #region ConCommands

        /// <summary>
        /// Console commands are static, so one set is shared by all PlayerWeapons instances; only
        /// the local player's instance creates them.
        /// </summary>
        static CCommand weapon_change;

        static CCommand weapon_toggle;

        static CCommand weapon_loadout;

        static CCommand weapon_info;

        static CCommand weapon_quick_change;

        #endregion

        /// <summary>
        /// Weapon type remembered by OnCharacterDestroyed so the next OnCharacterReset can rebuild
        /// it; None means no recreate is pending.
        /// </summary>
        WeaponType recreateWeaponType = WeaponType.None;

        #region Awake

        // Awake
        private void Awake()
        {
            // Defaults so CreateWeapon has valid targets before SetParent or SetSkeleton are
            // called.
            parent = gameObject;
            skeleton = gameObject;

            // Events
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterReset), OnCharacterReset);
            // The first three events are registered on this GameObject only, so they fire for this
            // character alone.
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<bool>(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterDestroyed), OnCharacterDestroyed);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<WeaponSet>(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PickupWeaponComplete), OnPickupWeapon);
            // The remaining four are global events, raised for every player, so each handler
            // filters by player ID where it matters.
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint, List<WeaponSet>>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.RFKChanged), OnRFKChanged);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.GameEnd), OnGameEnd);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PlayerReadyToInitStats), PlayerReadyToInitStats);
            Opsive.ThirdPersonController.EventHandler.RegisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PlayerReadyToJoinGameInProgress), OnPlayerReadyToJoinGameInProgress);

            // Initialise player weapon loadouts
            InitWeaponLoadouts();
        }

        #endregion

        /// <summary>
        /// Runs only on the owning client, which is why console commands exist only for the local
        /// player.
        /// </summary>
        public override void OnStartLocalPlayer()
        {
            base.OnStartLocalPlayer();

            InitialiseConCommands();
        }

        /// <summary>
        /// Each registration made in Awake is removed here, so a destroyed object no longer
        /// receives events.
        /// </summary>
        void OnDestroy()
        {
            UnregisterConCommands();

            // Events
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterReset), OnCharacterReset);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<bool>(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterDestroyed), OnCharacterDestroyed);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<WeaponSet>(gameObject, ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PickupWeaponComplete), OnPickupWeapon);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint, List<WeaponSet>>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.RFKChanged), OnRFKChanged);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.GameEnd), OnGameEnd);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PlayerReadyToInitStats), PlayerReadyToInitStats);
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PlayerReadyToJoinGameInProgress), OnPlayerReadyToJoinGameInProgress);
        }

        /// <summary>
        /// Unity calls this when the networked object is destroyed on a client.
        /// </summary>
        public override void OnNetworkDestroy()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PlayerReadyToJoinGameInProgress), OnPlayerReadyToJoinGameInProgress);
        }

        /// <summary>
        /// Quick-change keys are polled every frame only while the flag is on;
        /// UpdateQuickWeaponChange applies its own debug-build and local-player checks.
        /// </summary>
        private void Update()
        {
            if (allowQuickWeaponChange)
            {
                UpdateQuickWeaponChange();
            }
        }

        #region Character Reset / Destroyed

        // OnCharacterReset
        void OnCharacterReset()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("OnCharacterReset: {0}", recreateWeaponType.ToString()));
            }

            // A pending recreate takes priority over the start weapon.
            if (recreateWeaponType != WeaponType.None)
            {
                // The coroutine gets its own copy of the type, so clearing the field right after
                // does not affect it and stops a second reset from recreating again.
                StartCoroutine(RecreateWeaponCR(recreateWeaponType));
                recreateWeaponType = WeaponType.None;
            }
            else
            {
                // With nothing remembered, falls back to startWeapon, which does nothing when
                // startWeapon is None.
                CreateStartWeapon();
            }
        }

        // RecreateWeaponCR
        IEnumerator RecreateWeaponCR(WeaponType weaponType)
        {
            // Waits until the end of the frame, so the rest of the reset finishes before the old
            // meshes are torn down and rebuilt.
            yield return new WaitForEndOfFrame();

            if (debug)
            {
                UnityEngine.Debug.LogFormat(gameObject, "PlayerWeapon::RecreateWeaponCR - {0} should be recreating a {1}", name, weaponType.ToString());
            }

            // Destroy the existing weapon
            DestroyWeapon();

            // The rebuilt weapon stays hidden unless an attack is running, so a reset in mid-swing
            // keeps the weapon on screen.
            bool show = false;

            // Are you attacking?
            ProjectX.Abilities.XPlayerAttack attackAbility = Opsive.ThirdPersonController.Utility.GetComponentForType<ProjectX.Abilities.XPlayerAttack>(gameObject);
            // The attack ability may be absent; a null result leaves show false.
            if ((attackAbility != null) && attackAbility.IsActive)
            {
                if (debug)
                {
                    UnityEngine.Debug.LogFormat(gameObject, "PlayerWeapon::RecreateWeaponCR - {0} should also be showing {1} as attack is active!", name, weaponType.ToString());
                }
                show = true;
            }

            // Change weapon to Type
            ChangeWeapon(weaponType, show);
        }

        // OnCharacterDestroyed
        void OnCharacterDestroyed(bool bChange)
        {
            // Only a destroy flagged as a change remembers the weapon; a plain destroy clears
            // nothing and leaves any earlier remembered type in place.
            if (bChange)
            {
                // The meshes are only hidden here, not destroyed; RecreateWeaponCR destroys and
                // rebuilds them after the reset.
                recreateWeaponType = CurrentWeaponType;

                if (debug)
                {
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("Character being destroyed, should recreate: {0}", recreateWeaponType.ToString()));
                }

                // Ensure weapon is hidden when the character is destroyed
                Hide();
            }
        }


        // CreateStartWeapon
        public void CreateStartWeapon()
        {
            // Goes through the [Client] path, so it only takes effect on an active client,
            // including a host.
            if (startWeapon != WeaponType.None)
            {
                if (debug)
                {
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("Create Start Weapon: {0}", startWeapon.ToString()));
                }

                ClientChangeWeapon(startWeapon);
            }
            else if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Create Start Weapon - did nothing because start weapon is None"));
            }
        }

        #endregion

        #region ConCommands

        // InitialiseConCommands
        void InitialiseConCommands()
        {
            // Commands are created only in debug builds and only for the local player; other
            // instances leave the static fields untouched.
            if (Debug.isDebugBuild)
            {
                if (isLocalPlayer)
                {
                    // Change Weapon
                    weapon_change = new CCommand("weapon_change", "Changes weapon for local player", "weapon_change <weapon_type> e.g. weapon_change Knife", CCommandFlags.RequireArgs);
                    // CCChangeWeapon accepts either a WeaponType name or a WeaponSet name as its
                    // single argument.
                    weapon_change.CommandExecuted += CCChangeWeapon;

                    // Toggle
                    weapon_toggle = new CCommand("weapon_toggle", "Hides / shows local player weapon", "weapon_toggle e.g. weapon_toggle", CCommandFlags.None);
                    weapon_toggle.CommandExecuted += CCToggleWeapon;

                    // Weapon Loadout
                    weapon_loadout = new CCommand("weapon_loadout", "Sets weapon loadout for local player", "weapon_loadout <weapon_set> <weapon_type> e.g. weapon_loadout Bludgeon BaseballBat", CCommandFlags.RequireArgs);
                    weapon_loadout.CommandExecuted += CCWeaponLoadout;

                    // Weapon Info
                    weapon_info = new CCommand("weapon_info", "Prints out info about current weapon for local player", "weapon_info e.g. weapon_info", CCommandFlags.None);
                    weapon_info.CommandExecuted += CCWeaponInfo;

                    // Weapon Quick Change
                    weapon_quick_change = new CCommand("weapon_quick_change", "Toggle Quick Change Weapon for local player", "weapon_quick_change", CCommandFlags.RequireArgs);
                    weapon_quick_change.CommandExecuted += CCToggleQuickChangeWeapon;
                }
            }
        }

        // UnregisterConCommands
        void UnregisterConCommands()
        {
            // Each field is null-checked because non-local instances and release builds never
            // create them.
            if (Debug.isDebugBuild)
            {
                if (weapon_change != null)
                {
                    weapon_change.Unregister();
                }

                if (weapon_toggle != null)
                {
                    weapon_toggle.Unregister();
                }

                if (weapon_loadout != null)
                {
                    weapon_loadout.Unregister();
                }

                if (weapon_info != null)
                {
                    weapon_info.Unregister();
                }

                if (weapon_quick_change != null)
                {
                    weapon_quick_change.Unregister();
                }
            }
        }


        // CCChangeWeapon
        bool CCChangeWeapon(string[] args)
        {
            // Needs exactly one argument; any other count, an empty string or a name matching no
            // enum value returns false.
            if (args.Length == 1)
            {
                string newWeaponType = args[0];
                if (newWeaponType != string.Empty)
                {
                    // Matching is exact and case-sensitive against enum names; WeaponType is tried
                    // first, so a name present in both enums is taken as a type, not a set.
                    foreach (WeaponType type in System.Enum.GetValues(typeof(WeaponType)))
                    {
                        if (newWeaponType.Equals(type.ToString()))
                        {
                            CmdChangeWeapon(type);
                            return true;
                        }
                    }

                    // A set name picks the type stored in that set's loadout on the server, for
                    // example "Bludgeon" equips whatever type is stored for Bludgeon.
                    foreach (WeaponSet set in System.Enum.GetValues(typeof(WeaponSet)))
                    {
                        if (newWeaponType.Equals(set.ToString()))
                        {
                            CmdChangeWeaponSet(set);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        // CCToggleWeapon
        bool CCToggleWeapon(string[] args)
        {
            CmdToggleWeapon();

            return true;
        }

        // CCWeaponLoadout
        bool CCWeaponLoadout(string[] args)
        {
            // Needs exactly two arguments, a set name then a type name; if either fails to match,
            // false is returned.
            if (args.Length == 2)
            {
                string weaponSetType = args[0];
                if (weaponSetType != string.Empty)
                {
                    foreach (WeaponSet weaponSet in System.Enum.GetValues(typeof(WeaponSet)))
                    {
                        if (weaponSetType.Equals(weaponSet.ToString()))
                        {
                            string weaponType = args[1];
                            foreach (WeaponType type in System.Enum.GetValues(typeof(WeaponType)))
                            {
                                if (weaponType.Equals(type.ToString()))
                                {
                                    // Sends the pair to the server, which relays it to every
                                    // client's loadout table.
                                    CmdWeaponLoadout(weaponSet, type);
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        // CCWeaponInfo
        bool CCWeaponInfo(string[] args)
        {
            CmdWeaponInfo();

            return true;
        }

        //CCToggleQuickChangeWeapon
        bool CCToggleQuickChangeWeapon(string[] args)
        {
            // Only flips the flag on this instance; the key handling itself still requires a debug
            // build and the local player.
            allowQuickWeaponChange = !allowQuickWeaponChange;
            return true;
        }

        #region Server Commands

        /// <summary>
        /// Runs on the server and only relays, so every client, host included, applies the change
        /// in RpcChangeWeapon.
        /// </summary>
        [Command]
        void CmdChangeWeapon(WeaponType weaponType)
        {
            RpcChangeWeapon(weaponType);
        }

        [ClientRpc]
        void RpcChangeWeapon(WeaponType weaponType)
        {
            ClientChangeWeapon(weaponType);
        }

        /// <summary>
        /// ChangeWeapon runs on each client receiving the RPC; on the local player it also sends
        /// CmdSetCurrentWeapon so the server's synced values match.
        /// </summary>
        [Client]
        public void ClientChangeWeapon(WeaponType weaponType)
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Client Change Weapon: {0}", weaponType.ToString()));
            }

            // This will happen on the server and the clients for us
            ChangeWeapon(weaponType);
        }

        /// <summary>
        /// Runs on the server, which looks up the loadout and changes weapon there; clients follow
        /// through the currentWeaponType hook.
        /// </summary>
        [Command]
        void CmdChangeWeaponSet(WeaponSet weaponSet)
        {
            ChangeWeaponSet(weaponSet);
        }

        /// <summary>
        /// Toggle is relayed to all clients, each flipping visibility from its own isVisible value.
        /// </summary>
        [Command]
        void CmdToggleWeapon()
        {
            RpcToggleWeapon();
        }

        [ClientRpc]
        void RpcToggleWeapon()
        {
            ClientToggleWeapon();
        }

        [Client]
        public void ClientToggleWeapon()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Toggle Weapon"));
            }

            ToggleWeapon();
        }

        /// <summary>
        /// Console loadout changes reach every client's table through RpcWeaponLoadout and
        /// ClientWeaponLoadout.
        /// </summary>
        [Command]
        void CmdWeaponLoadout(WeaponSet weaponSet, WeaponType weaponType)
        {
            RpcWeaponLoadout(weaponSet, weaponType);
        }

        [ClientRpc]
        void RpcWeaponLoadout(WeaponSet weaponSet, WeaponType weaponType)
        {
            ClientWeaponLoadout(weaponSet, weaponType);
        }

        [Client]
        public void ClientWeaponLoadout(WeaponSet weaponSet, WeaponType weaponType)
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Set Weapon Loadout: {0}, Type: {1}", weaponSet.ToString(), weaponType.ToString()));
            }

            // Only replaces a set already in the table, and writes the type without the
            // disabled-weapon check that SetWeaponLoadout applies.
            if (weaponLoadOuts.ContainsKey(weaponSet))
            {
                weaponLoadOuts[weaponSet] = weaponType;
            }
        }

        // Command weapon info
        [Command]
        void CmdWeaponInfo()
        {
            // The info is printed on every client via the RPC, reading each client's own synced
            // values.
            RpcWeaponInfo();
        }

        [ClientRpc]
        void RpcWeaponInfo()
        {
            ClientWeaponInfo();
        }

        [Client]
        public void ClientWeaponInfo()
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Weapon Info"));
            }

            UConsole.Log("Current Weapon Info:");
            UConsole.Log(string.Format(" Weapon Type: {0}", CurrentWeaponType.ToString()));
            UConsole.Log(string.Format(" Weapon Set: {0}", CurrentWeaponSet.ToString()));
            // Kill range, animation lengths and hands all come from WeaponManager for the current
            // type.
            UConsole.Log(string.Format(" Kill Range: {0}", SELDELOR.Utils.Singleton<WeaponManager>.Instance.GetKillRange(CurrentWeaponType)));
            UConsole.Log(string.Format(" Attack Anim Length: {0}", SELDELOR.Utils.Singleton<WeaponManager>.Instance.GetAttackAnimLenth(CurrentWeaponType)));
            UConsole.Log(string.Format(" Death Anim Length: {0}", SELDELOR.Utils.Singleton<WeaponManager>.Instance.GetDeathAnimLenth(CurrentWeaponType)));
            UConsole.Log(string.Format(" Hands: {0}", SELDELOR.Utils.Singleton<WeaponManager>.Instance.GetHands(CurrentWeaponType).ToString()));
        }


        #endregion

        #endregion

        #region Set / Create / Destroy Weapon

        // SetParent
        public void SetParent(GameObject parentObj)
        {
            // Only affects weapons built after this call; existing holders stay where they are.
            parent = parentObj;
        }

        // SetSkeleton
        public void SetSkeleton(GameObject skeletonObj)
        {
            // Only affects meshes bound after this call; existing meshes keep the old skeleton.
            skeleton = skeletonObj;
        }

        // CreateWeapon
        void CreateWeapon(GameObject bundleGameObj)
        {
            // Destroy any previous weapons
            DestroyWeapon();

            // Create a temporary copy
            GameObject weaponTempGO = GameObject.Instantiate(bundleGameObj) as GameObject;
            // The copy exists only to read its renderers and is destroyed at the end of this
            // method.
            if (weaponTempGO != null)
            {
                // Passing true includes inactive children, so disabled parts of the prefab are
                // copied too.
                SkinnedMeshRenderer[] weaponMeshes = weaponTempGO.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                if (weaponMeshes.Length > 0)
                {
                    if (debug)
                    {
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("CreateWeapon - Found SMRs: {0}", weaponMeshes.Length));
                    }

                    // Each renderer gets a 1-based index, so a prefab with three renderers
                    // produces indices 1, 2 and 3.
                    int cnt = 1;
                    foreach (SkinnedMeshRenderer smr in weaponMeshes)
                    {
                        if (debug)
                        {
                            SELDELOR.Utils.DebugLog.Log(this, string.Format("Found SMR, Creating Weapon, SMR: {0}", smr.name));
                        }

                        CreateWeapon(smr, cnt);
                        cnt++;
                    }
                }

                // Destroy takes effect later in the frame, after the copies have already been made
                // from its renderers.
                Destroy(weaponTempGO);
            }
        }

        // CreateWeapon
        void CreateWeapon(SkinnedMeshRenderer sourceSMR, int smrId)
        {
            // The holder is reset to zero local position and rotation, so it sits exactly at the
            // parent's origin.
            GameObject weaponPartGO = new GameObject("Weapon");
            weaponPartGO.transform.SetParent(parent.transform);
            weaponPartGO.transform.localPosition = Vector3.zero;
            weaponPartGO.transform.localRotation = Quaternion.identity;
            weaponPartGO.layer = 14;

            // Add it to the mesh objects so we can remove at the end
            weaponMeshObjects.Add(weaponPartGO);

            // Create Mesh Object - this is essentially a SMR for a child object
            ProjectX.Utils.MeshObject meshObject = weaponPartGO.AddComponent<ProjectX.Utils.MeshObject>();
            // SetMesh builds the mesh object from the source renderer and binds it to the
            // skeleton; the next line puts that object on the holder's layer too.
            meshObject.SetMesh(sourceSMR, weaponPartGO, "WeaponMesh", skeleton);
            meshObject.MeshObjGO.layer = 14;

            // Add it to the collection so we can hide / show het
            weaponMeshes.Add(meshObject);
        }

        #endregion

        #region Change / Destroy / Toggle Weapon

        // ChangeWeapon
        public void ChangeWeapon(WeaponType weaponType, bool bShow = false)
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("ChangeWeapon - Weapon Type: {0}", weaponType.ToString()));
            }

            // Get the weapon from the weapon manager first - we can then update the SMRs
            GameObject weaponObj = SELDELOR.Utils.Singleton<WeaponManager>.Instance.GetWeaponObject(weaponType);
            // If the manager has no object for the type, nothing changes: the old weapon and the
            // synced values are kept.
            if (weaponObj != null)
            {
                // CreateWeapon destroys the previous weapon first, which also resets
                // currentWeaponType and isVisible before they are set again below.
                CreateWeapon(weaponObj);

                // Update Weapon Type network variable
                currentWeaponType = weaponType;

                // Update Weapon Category
                currentWeaponSet = SELDELOR.Utils.Singleton<WeaponManager>.Instance.WeaponData[weaponType].WeaponSet;

                // If we are the local player, send it to the Server via a CMD
                if (isLocalPlayer)
                {
                    // A SyncVar written on a client changes only the local copy, so the owning
                    // client sends its values to the server with a Command.
                    CmdSetCurrentWeapon(currentWeaponType, currentWeaponSet);
                }

                // Show / Hide
                foreach (ProjectX.Utils.MeshObject meshObject in weaponMeshes)
                {
                    // With bShow false and showOnCreate false every part is hidden; this method
                    // does not update isVisible.
                    if (meshObject != null)
                    {
                        // Show if the bool is set
                        if (bShow || showOnCreate)
                        {
                            meshObject.Show();
                        }
                        // Otherwise hide
                        else
                        {
                            meshObject.Hide();
                        }
                    }
                }
            }
        }

        // ChangeWeaponSet
        [Server]
        public void ChangeWeaponSet(WeaponSet weaponSet)
        {
            // Uses the stored loadout for the set; a set still mapped to None is passed straight
            // to ChangeWeapon.
            ChangeWeapon(GetWeaponLoadout(weaponSet));
        }

        // DestroyWeapon
        public void DestroyWeapon()
        {
            // Clears both lists, so the next weapon built starts from an empty set of parts.
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Destroy Weapon"));
            }

            // Remove MeshObjects
            foreach (ProjectX.Utils.MeshObject meshObject in weaponMeshes)
            {
                if (meshObject != null)
                {
                    Destroy(meshObject.GetMeshObj());
                }
            }
            // Each MeshObject's mesh object is destroyed separately before the holders, since it
            // may not sit under the holder.
            weaponMeshes.Clear();

            // Remove GameObjects
            foreach (GameObject meshObject in weaponMeshObjects)
            {
                if (meshObject != null)
                {
                    Destroy(meshObject);
                }
            }
            // Destroyed objects are skipped by the null checks in later loops, since Unity treats
            // them as null.
            weaponMeshObjects.Clear();

            // Reset Network Stuff
            currentWeaponType = WeaponType.None;
            // Resets type and visibility but leaves currentWeaponSet unchanged.
            isVisible = false;
        }

        // ToggleWeapon
        public void ToggleWeapon()
        {
            // Show / Hide
            foreach (ProjectX.Utils.MeshObject meshObject in weaponMeshes)
            {
                // Each part follows isVisible: visible becomes hidden and hidden becomes shown;
                // with no parts only the flag flips.
                if (meshObject != null)
                {
                    // Show if the bool is set
                    if (IsVisible)
                    {
                        meshObject.Hide();
                    }
                    // Otherwise hide
                    else
                    {
                        meshObject.Show();
                    }
                }
            }

            // Reset Network Stuff
            isVisible = !isVisible;
        }

        // Show
        public void Show()
        {
            // Show / Hide
            foreach (ProjectX.Utils.MeshObject meshObject in weaponMeshes)
            {
                // Shows every built part; isVisible becomes true even when no weapon is built.
                if (meshObject != null)
                {
                    meshObject.Show();
                }
            }

            // Reset Network Stuff
            isVisible = true;
        }

        // Hide
        public void Hide()
        {
            // Show / Hide
            foreach (ProjectX.Utils.MeshObject meshObject in weaponMeshes)
            {
                // Hides every built part; isVisible becomes false even when no weapon is built.
                if (meshObject != null)
                {
                    meshObject.Hide();
                }
            }

            // Reset Network Stuff
            isVisible = false;
        }

        // CmdSetCurrentWeapon
        [Command]
        void CmdSetCurrentWeapon(WeaponType weaponType, WeaponSet weaponSet)
        {
            // Update Weapon Type network variable
            currentWeaponType = weaponType;

            // Update Weapon Category
            currentWeaponSet = weaponSet;
        }

        #endregion

        #region Weapon Pickups

        // OnPickupWeapon
        void OnPickupWeapon(WeaponSet weaponSet)
        {
            // Raised on this character's GameObject; the server handles the pickup directly and a
            // client forwards it by Command.
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("OnPickupWeapon: {0}", weaponSet.ToString()));
            }

            // On a host isServer is true, so the pickup runs directly without a Command.
            if (isServer)
            {
                ServerPickupWeapon(weaponSet);
            }
            else
            {
                CmdPickupWeapon(weaponSet);
            }
        }

        // CmdPickupWeapon
        [Command]
        void CmdPickupWeapon(WeaponSet weaponSet)
        {
            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("CmdPickupWeapon: {0}", weaponSet.ToString()));
            }

            ServerPickupWeapon(weaponSet);
        }

        // ServerPickupWeapon
        [Server]
        void ServerPickupWeapon(WeaponSet weaponSet)
        {
            // The set is written before the lookup, so it stays set even if ChangeWeapon finds no
            // object for the loadout type.
            currentWeaponSet = weaponSet;

            // Change to Weapon Type of Set
            ChangeWeapon(GetWeaponLoadout(currentWeaponSet));

            if (debug)
            {
                SELDELOR.Utils.DebugLog.Log(this, string.Format("[SERVER] Pickup Weapon - Set: {0}, Type: {1}", currentWeaponSet.ToString(), currentWeaponType.ToString()));
            }
        }

        #endregion

        #region Weapon Loadouts / Sets

        // OnRFKChanged
        [ServerCallback]
        void OnRFKChanged(uint playerID, List<WeaponSet> newRFK)
        {
            // Is the player ours?
            ProjectX.Player.XPlayer localPlayer = Opsive.ThirdPersonController.Utility.GetComponentForType<ProjectX.Player.XPlayer>(gameObject);
            // Global event for all players: handled only by the instance whose XPlayer has the
            // matching ID, and only on the server because of ServerCallback.
            if ((localPlayer == null) || (playerID != localPlayer.PlayerID))
            {
                return;
            }

            // If no weapon set is equipped, change to one that's in the RFK list and that the player already has (i.e. Fistycuffs at first)
            if (currentWeaponSet == WeaponSet.None)
            {
                // Select Weapon to change to
                int rewardCost = -1;
                // The loop picks the set with the lowest reward; -1 marks that nothing has been
                // picked yet.
                WeaponSet changeWeaponSet = WeaponSet.None;
                // Example: sets Fistycuffs with reward 0 and Bludgeon with reward 5 give
                // Fistycuffs; on a tie the earlier set in the list wins, because the check is
                // strict.
                for (int i = 0; i < newRFK.Count; i++)
                {
                    // See which weapon set equips and player has the lowest RFK
                    WeaponSet weaponSet = newRFK[i];
                    // None and Total are not real sets, so they are skipped.
                    if ((weaponSet != WeaponSet.None) && (weaponSet != WeaponSet.Total))
                    {
                        // Retrieve Reward from Server
                        int rfk = ProjectX.CoreGameLoop.RewardManager.Instance.GetRewardForWeapon(playerID, weaponSet);
                        if ((rewardCost == -1) || (rfk < rewardCost))
                        {
                            // Select this for now, but might be overridden by another lower RFK weapon
                            rewardCost = rfk;
                            changeWeaponSet = weaponSet;
                        }
                    }
                }

                if (debug)
                {
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("OnRFKChanged - Lowest RFK Weapon Set: {0}", changeWeaponSet.ToString()));
                }

                // Change to Weapon Type of Set
                if ((rewardCost != -1) && (changeWeaponSet != WeaponSet.None))
                {
                    // The set is updated even if ChangeWeapon then finds no weapon object for the
                    // loadout type.
                    currentWeaponSet = changeWeaponSet;

                    ChangeWeapon(GetWeaponLoadout(currentWeaponSet));

                    if (debug)
                    {
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("Setting Initial Weapon: {0}, Type: {1}, RFK: {2}, Player ID: {3}", currentWeaponSet.ToString(), currentWeaponType.ToString(), rewardCost, playerID));
                    }
                }
                else
                {
                    // Reached with an empty list or one holding only None and Total.
                    SELDELOR.Utils.DebugLog.LogError(this, string.Format("Can't Set Initial Weapon!"));
                }
            }
        }

        /// <summary>
        /// Clears the synced state on the server; clients receive None through the hook, which
        /// destroys their weapon.
        /// </summary>
        [ServerCallback]
        void OnGameEnd()
        {
            // Reset here as this will get called when we disconnect too
            currentWeaponSet = WeaponSet.None;
            currentWeaponType = WeaponType.None;
        }

        // InitWeaponLoadouts
        void InitWeaponLoadouts()
        {
            // Keys are the integers 0 to count minus one cast to WeaponSet; a set whose value is
            // outside that range gets no entry.
            for (int i = 0; i < System.Enum.GetValues(typeof(WeaponSet)).Length; i++)
            {
                // With five enum values, for example, keys 0 to 4 are added, each set to None.
                WeaponSet weaponSet = (WeaponSet)i;
                weaponLoadOuts.Add(weaponSet, WeaponType.None);
            }
        }

        // GetWeaponLoadout
        [Server]
        public WeaponType GetWeaponLoadout(WeaponSet weaponSet)
        {
            // A set missing from the table gives None rather than an exception.
            if (weaponLoadOuts.ContainsKey(weaponSet))
            {
                return weaponLoadOuts[weaponSet];
            }

            return WeaponType.None;
        }

        // SetWeaponLoadout
        [Server]
        public void SetWeaponLoadout(WeaponSet weaponSet, WeaponType weaponType)
        {
            // Sets missing from the table are ignored without a warning.
            if (weaponLoadOuts.ContainsKey(weaponSet))
            {
                // Set Weapon Type loadout as long as it's not disabled
                if (SELDELOR.Utils.Singleton<WeaponManager>.Instance.IsWeaponDisabled(weaponType))
                {
                    SELDELOR.Utils.DebugLog.LogWarning(this, string.Format("SetWeaponLoadout - Weapon Disabled - Set: {0}, Type: {1}", weaponSet, weaponType));
                }
                else
                {
                    // Only the table changes here; the equipped weapon changes when a pickup, set
                    // change or RFK change next reads the loadout.
                    weaponLoadOuts[weaponSet] = weaponType;

                    if (debug)
                    {
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("SetWeaponLoadout - Set: {0}, Type: {1}", weaponSet, weaponType));
                    }
                }
            }
        }

        #endregion

        #region Server / Client Updates

        // OnCurrentWeaponTypeChanged
        void OnCurrentWeaponTypeChanged(WeaponType newWeaponType)
        {
            // The server already built its weapon in ChangeWeapon, so only pure clients rebuild
            // here.
            if (!isServer)
            {
                // In UNET the hooked field is not assigned before the hook runs, so
                // currentWeaponType still holds this client's value, which a client may already
                // have set itself in ChangeWeapon.
                if (currentWeaponType == newWeaponType)
                {
                    if (debug)
                    {
                        UnityEngine.Debug.LogFormat(gameObject, "PlayerWeapons::OnCurrentWeaponTypeChanged - {0}'s weapon was already a {1}.", name, newWeaponType.ToString());
                    }
                    return; // No need to update if type is the same
                }

                // ClientUpdateWeapon assigns the field itself, through ChangeWeapon or directly
                // for None.
                ClientUpdateWeapon(newWeaponType);
            }
            // Send event to update the UI if needed
            if (isLocalPlayer)
            {
                Opsive.ThirdPersonController.EventHandler.ExecuteEvent<WeaponType>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.LocalPlayerWeaponChanged), newWeaponType);
            }
        }

        /// <summary>
        /// Always destroys the current meshes first; a non-None type is rebuilt through
        /// ClientChangeWeapon.
        /// </summary>
        [Client]
        void ClientUpdateWeapon(WeaponType newWeaponType)
        {
            // Errors here on Network Server Quit or on Game End when it tries to destroy the AssetBundle that is no longer there
            DestroyWeapon();

            // If ChangeWeapon finds no object for the type, the field stays None after
            // DestroyWeapon.
            if (newWeaponType != WeaponType.None)
            {
                ClientChangeWeapon(newWeaponType);
            }
            else
            {
                // For None nothing is built, so the field must be assigned here to accept the
                // synced value.
                currentWeaponType = newWeaponType;
            }
        }

        // PlayerReadyToInitStats
        void PlayerReadyToInitStats(uint playerID)
        {
            // Only update if we have a weapon
            if (currentWeaponType != WeaponType.None)
            {
                // Is our player ready and this one? (this is called for all players)
                ProjectX.Player.XPlayer player = Opsive.ThirdPersonController.Utility.GetComponentForType<ProjectX.Player.XPlayer>(gameObject);
                // Global event raised for every player; only the instance whose player ID matches
                // acts on it.
                if ((player != null) && (playerID == player.PlayerID))
                {
                    // We found who we're looking for don't need to keep checking - also stops more than 1 update happening
                    Opsive.ThirdPersonController.EventHandler.UnregisterEvent<uint>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.PlayerReadyToInitStats), PlayerReadyToInitStats);

                    // Call the Server to update the HUD with our new weapon when we are ready
                    RpcUpdateWeaponHUD();
                }
            }
        }

        #endregion

        #region New Player Joining / Changing Weapon

        // OnPlayerReadyToJoinGameInProgress
        [Server]
        void OnPlayerReadyToJoinGameInProgress(uint playerID)
        {
            // The server relays the join to all clients, where each instance decides whether it
            // must rebuild.
            RpcPlayerReadyToJoinGameInProgressed(playerID);
        }

        // RpcPlayerReadyToJoinGameInProgressed
        [ClientRpc]
        void RpcPlayerReadyToJoinGameInProgressed(uint playerID)
        {
            // Ignore on server
            if (NetworkServer.active)
            {
                // The host already has correct meshes, since it builds weapons directly.
                return;
            }

            // Is this non-local player the one that's just joined?
            ProjectX.Player.XPlayer localPlayer = SELDELOR.Utils.Singleton<ProjectX.Player.PlayerManager>.Instance.GetLocalPlayer();
            if (localPlayer != null)
            {
                // If the netID player is not the local player but the playerID is, this is a non-local player. If the player to be joined is the local player we can just tell this person who is already in the game what their weapon is
                if ((netId.Value == playerID) && (localPlayer.PlayerID != playerID))
                {
                    // This object belongs to the player who just joined and this client was
                    // already playing, so it rebuilds that player's weapon from the synced type.
                    ClientInitWeapon();
                }
                // If the netID player is the local player and the playerID is not, this is the local player. We need to tell them what the other player's weapon is
                else if ((netId.Value != playerID) && (localPlayer.PlayerID == playerID))
                {
                    // This client is the one that just joined and this object belongs to an
                    // existing player, so it rebuilds that player's weapon.
                    ClientInitWeapon();
                }
            }
        }

        // ClientInitWeapon
        [Client]
        void ClientInitWeapon()
        {
            // Does nothing on a host or when the synced type is None.
            if (!NetworkServer.active && (CurrentWeaponType != WeaponType.None))
            {
                ClientUpdateWeapon(CurrentWeaponType);
            }
        }

        // RpcUpdateWeaponHUD
        [ClientRpc]
        void RpcUpdateWeaponHUD()
        {
            // Only the owning client raises the HUD event, using its own synced type.
            if (isLocalPlayer)
            {
                Opsive.ThirdPersonController.EventHandler.ExecuteEvent<WeaponType>(ProjectX.EventSystem.Events.GetEventIDString(ProjectX.EventSystem.EventID.LocalPlayerWeaponChanged), currentWeaponType);
            }
        }

        #endregion

        #region Quick Change Weapon

        // UpdateQuickWeapon
        void UpdateQuickWeaponChange()
        {
            // Only one key is handled per frame; the else-if order gives Bludgeon priority, then
            // Shooting, Slashing, Stabbing and Fistycuffs.
            if (Debug.isDebugBuild)
            {
                if (isLocalPlayer)
                {
                    if (Input.GetKeyDown(quickWeaponKeyBludgeon))
                    {
                        CmdChangeWeaponSet(WeaponSet.Bludgeon);
                    }
                    else if (Input.GetKeyDown(quickWeaponKeyShooting))
                    {
                        CmdChangeWeaponSet(WeaponSet.Shooting);
                    }
                    else if (Input.GetKeyDown(quickWeaponKeySlashing))
                    {
                        CmdChangeWeaponSet(WeaponSet.Slashing);
                    }
                    else if (Input.GetKeyDown(quickWeaponKeyStabbing))
                    {
                        CmdChangeWeaponSet(WeaponSet.Stabbing);
                    }
                    else if (Input.GetKeyDown(quickWeaponKeyFistycuffs))
                    {
                        CmdChangeWeaponSet(WeaponSet.Fistycuffs);
                    }
                }
            }
        }

        #endregion
    }
}
