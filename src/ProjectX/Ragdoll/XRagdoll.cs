/*
 * Networked corpse base class: the server fills it in through ServerSetupRagdoll, and three
 * SyncVars (source net ID, killer ID, humiliation flag) carry that setup to clients. On clients
 * the source-ID hook marks the ragdoll ready and registers it with ProjectXRagdollManager. The
 * killer and humiliation hooks then forward their values to the attached XClientRagdoll, but only
 * once it is ready and attached. SetClientRagdoll attaches that client object and re-applies
 * humiliation and the death camera. StopRagdoll resets the state so the object can be reused, and
 * on the server it also withdraws its corpse event and raises RagdollRemoved.
 */
using UnityEngine;
using ProjectX.EventSystem;
using ProjectX.Characters;
using UnityEngine.Networking;
using ProjectX.Player;
using Opsive.ThirdPersonController;
using ProjectX.Abilities;
using SELDELOR.Utils;
using SELDELOR.AI;

namespace ProjectX.Ragdoll
{
    public abstract class XRagdoll : NetworkBehaviour
    {
        /// <summary>
        /// Static, so one value controls logging for every ragdoll; BasicDebug exposes it as an
        /// instance property for the debug toggle.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Counts ongoing interactions with this ragdoll; CanBeRemoved reports false while it is
        /// above zero. It is not synced.
        /// </summary>
        private int     interactors = 0;

        /// <summary>
        /// The server writes this in ServerSetupRagdoll; on clients the hook stores the incoming
        /// value and marks the ragdoll ready.
        /// </summary>
        [SyncVar(hook="OnSourceNetIDChanged")]
        private uint    sourceNetID = 0;

        [SyncVar(hook="OnChangeKillerID")]
        private uint    killerID = 0;

        [SyncVar(hook="OnChangeCanHumiliate")]
        private bool    canHumiliate = false;
           
        private XClientRagdoll  clientRagdoll = null;
        /// <summary>
        /// Set by ServerSetupRagdoll and cleared by StopRagdoll, so it tells whether this instance
        /// currently represents a corpse.
        /// </summary>
        private bool            ragdollIsUsed = false;
        /// <summary>
        /// Gates ClientSetKiller, ClientEnableHumiliate and GetPositionObj. The server sets it in
        /// ServerSetupRagdoll, clients set it in the source-ID hook, and StopRagdoll clears it.
        /// </summary>
        private bool            isReady = false;

        public uint SourceNetID 
        {
            get{ return sourceNetID; }
        }

        public uint KillerID
        {
            get{ return killerID; }
        }

        public bool CanHumiliate
        {
            get{ return canHumiliate; }
        }

        public bool RagdollIsUsed
        {
            get{ return ragdollIsUsed; }
        }

        public bool IsReady
        {
            get{ return isReady; }
        }

        protected abstract void SetGameObjectName(CharacterType characterType, uint sourceNetID);
        protected abstract void FinishSetupRagdoll(GameObject sourceCharacterGO);

        public bool BasicDebug
        {
            get { return debug; }
            set { debug = value; }
        }

        public override void OnStartClient()
        {           
            if(debug)
                DebugLog.Log(this, "OnStartClient");

            base.OnStartClient();
        }

        void Start()
        {
            // The toggle binds to BasicDebug by name, so flipping "debug_rag" switches the shared
            // static flag for all ragdolls.
            DebugManager.Instance.RegisterToggle("debug_rag", this, "BasicDebug");

            if(ProjectXRagdollManager.Instance != null)
            {
                gameObject.transform.SetParent(ProjectXRagdollManager.Instance.transform);
            }
        }

        protected virtual void OnDestroy()
        {
            DebugManager.Instance.RemoveToggle("debug_rag", this, "BasicDebug");

            // Only clients report removal to the manager, matching the client-only
            // ClientHookRagdoll registration in OnSourceNetIDChanged.
            if(!isServer && ProjectXRagdollManager.Instance != null)
            {
                ProjectXRagdollManager.Instance.ClientHookRagdollRemoved(this);
            }
        }

        public void IncrementInteractors()
        {
            if(debug)
                DebugLog.Log(this, "IncrementInteractors");
            
            interactors ++;
        }

        public void DecrementInteractors()
        {
            if(debug)
                DebugLog.Log(this, "DecrementInteractors");

            // The floor at zero absorbs extra stops: one increment followed by two decrements
            // leaves 0, not -1.
            interactors--;
            if(interactors < 0)
            {
                interactors = 0;
            }
        }

        private bool CanBeRemoved()
        {
            if(interactors > 0)
            {
                //don't remove ragdoll if interactors is not zero
                return false;
            }
            return true;
        }

        /// <summary>
        /// Must run on the server. It marks the ragdoll ready, validates humiliation, writes the
        /// SyncVars, then lets the subclass finish and name the object.
        /// </summary>
        [Server]
        public void ServerSetupRagdoll(XClientRagdoll clientRagdoll, GameObject sourceCharacterGO, CharacterType characterType, uint killerID, bool canHumiliate, uint sourceNetID)
        {               
            if(debug) DebugLog.Log(this, string.Format("ServerSetupRagdoll: source {0}, killer {1}, canHumiliate {2}, sourceNetID {3}", sourceCharacterGO.name, killerID, canHumiliate, sourceNetID));

            ragdollIsUsed = true;
            isReady = true;

            // check to see if this Ragdoll can be humiliated
            if(canHumiliate)
            {
                // Humiliation is downgraded rather than trusted: if canHumiliate is true but no
                // player has the given killer ID, or the killer lacks an enabled XHumiliate, false
                // is what gets synced.
                XPlayer killerPlayer = PlayerManager.Instance.GetPlayerByNetId(killerID);
                if(killerPlayer == null)
                {
                    canHumiliate = false;
                }
                else
                {
                    XHumiliate humiAbility = Utility.GetComponentForType<XHumiliate>(killerPlayer.gameObject);
                    if(humiAbility == null || !humiAbility.enabled)
                    {
                        canHumiliate = false;
                    }
                }
            }

            // clientRagdoll and the flags are assigned before the forced calls below, since
            // ClientSetKiller and ClientEnableHumiliate read them and require isReady, which was
            // set above.
            this.clientRagdoll  = clientRagdoll;
            this.sourceNetID    = sourceNetID;
            this.killerID       = killerID;
            this.canHumiliate   = canHumiliate;

            // if no client is running here, the sync var hooks won't be called, so we will force the ragdoll to be configured anyhow
            if(!NetworkClient.active)
            {
                ClientSetKiller(killerID);
                ClientEnableHumiliate(canHumiliate);
            }

            // The subclass hook runs after the fields are set, so it can rely on them, and naming
            // follows it.
            FinishSetupRagdoll(sourceCharacterGO);

            SetGameObjectName(characterType, sourceNetID);

            // The corpse event is how the ragdoll gets noticed; without the component the ragdoll
            // is only logged as unnoticeable.
            EnvironmentEventGenerator eventGen = Utility.GetComponentForType<EnvironmentEventGenerator>(gameObject);
            if(eventGen)
            {
                eventGen.StartGeneratingEvent(EnvironmentEventType.Corpse, null);
            }
            else
            {
                Debug.LogWarningFormat(gameObject, "XRagdoll::ServerSetupRagdoll - ragdoll {0} does not have an EnvironmentEventGenerator component. Will not be noticed.", gameObject.name);
            }
        }

        public virtual void StopRagdoll()
        {
            if(debug)
                DebugLog.Log(this, "Stop Ragdoll");

            // Resets the interactor count and both flags so the object can be set up again; later
            // ClientSetKiller and ClientEnableHumiliate calls do nothing until it is ready.
            interactors = 0;
            isReady = false;
            ragdollIsUsed = false;

            // stop environment events generation
            if(NetworkServer.active)
            {
                // Server-only cleanup: stop the corpse event and let guards resume looking at this
                // object.
                EnvironmentEventGenerator eventGen = Utility.GetComponentForType<EnvironmentEventGenerator>(gameObject);
                if(eventGen)
                {
                    eventGen.StopGeneratingEvent(EnvironmentEventType.Corpse);
                }
                
                // tell the guards to resume looking for this object
                if(GuardManager.Instance != null)
                {
                    GuardManager.Instance.StopIgnoringObject(gameObject);
                }
                  
                // Other listeners learn of the removal through a global event that passes this
                // ragdoll's GameObject.
                EventHandler.ExecuteEvent<GameObject>(Events.GetEventIDString(EventID.RagdollRemoved), gameObject);
            }
        }

        [ClientRpc]
        protected void RpcStopRagdoll()
        {
            // On a host, isServer is true, so the reset is left to the server-side instance's own
            // StopRagdoll call.
            if(!isServer)
            {
                StopRagdoll();
            }
        }
        
        void OnSourceNetIDChanged(uint newSourceNetID)
        {
            if(debug) DebugLog.Log(this, string.Format("OnSourceNetIDChanged: {0}", newSourceNetID));

            // The hook stores the value itself before marking the ragdoll ready, so later hooks
            // and SetClientRagdoll find it usable.
            this.sourceNetID = newSourceNetID;
            this.isReady = true;

            if(!isServer)
            {
                // Registration happens on pure clients only; the server tracks the ragdoll through
                // its own setup.
                ProjectXRagdollManager.Instance.ClientHookRagdoll(this);
            }
        }

        protected void UpdateCameraTarget(XPlayer player)
        {
            // Only the local player's camera is retargeted. The position object comes from
            // GetPositionObj, and the offset transform update is turned off.
            if(player.isLocalPlayer)
            {
                XPlayerCamera playerCamera = Utility.GetComponentForType<XPlayerCamera>(player.gameObject);
                if(playerCamera != null)
                {
                    playerCamera.SetTarget(GetPositionObj());
                    playerCamera.EnableOffsetTranformUpdate(false);
                }
            }
        }

        void OnChangeKillerID(uint newKillerID)
        {
            if(debug) DebugLog.Log(this, string.Format("OnChangeKillerID: {0}", newKillerID));

            // The field is stored before ClientSetKiller so that later ClientEnableHumiliate calls
            // compare the new killer ID.
            this.killerID = newKillerID;

            ClientSetKiller(killerID);
        }

        [Client]
        void OnChangeCanHumiliate(bool newCanHumiliate)
        {
            if(debug) DebugLog.Log(this, string.Format("OnChangeCanHumiliate: {0}", newCanHumiliate));

            // Stored before forwarding, so SetClientRagdoll can replay the flag if the client
            // ragdoll attaches later.
            this.canHumiliate = newCanHumiliate;

            ClientEnableHumiliate(newCanHumiliate);
        }

        void ClientSetKiller(uint killerID)
        {
            // If the ragdoll is not ready or not attached, the killer ID is dropped. It only gets
            // through through a later hook or ServerSetupRagdoll.
            if(IsReady)
            {
                if(clientRagdoll != null)
                {           
                    clientRagdoll.KillerNetID = killerID;
                }
                else
                {
                    if(debug) DebugLog.LogWarning(this, "ClientSetKiller - Client Ragdoll Not Found!");
                }
            }
            else
            {
                if(debug) DebugLog.LogWarning(this, string.Format("ClientSetKiller - Client Ragdoll Not Ready!"));
            }
        }

        void ClientEnableHumiliate(bool bEnable)
        {
            if(IsReady)
            {
                // Humiliation is offered only to the killer: on any other client the client
                // ragdoll is told false whatever bEnable is.
                if(clientRagdoll != null)
                {             
                    // check the killerId, if it is the local player
                    if(killerID == PlayerManager.Instance.LocalPlayerID)
                    {
                        if(debug) DebugLog.Log(this, string.Format("ClientEnableHumiliate - Enabling Humiliate for Client Ragdoll - Enable: {0}", bEnable));
                        clientRagdoll.EnableHumiliate(bEnable, killerID, sourceNetID);
                    }
                    else
                    {
                        if(debug) DebugLog.Log(this, string.Format("ClientEnableHumiliate - Killer is not Local Player - Disabling Humiliate for Client Ragdoll"));
                        clientRagdoll.EnableHumiliate(false, killerID, sourceNetID);
                    }
                }
                else
                {
                    if(debug) DebugLog.LogWarning(this, "ClientEnableHumiliate - Client Ragdoll Not Found!");
                }
            }
            else
            {
                if(debug) DebugLog.LogWarning(this, string.Format("ClientEnableHumiliate - Client Ragdoll Not Ready!"));
            }
        }

        public Transform GetPositionObj()
        {
            if(debug) Debug.LogFormat(gameObject, "XRagdoll - GetPositionObj - Is Ready: {0}", IsReady);
            
            // Falls back to this object's own transform when the ragdoll is not ready or has no
            // client ragdoll, so callers always get a Transform.
            if(IsReady)
            {
                if(clientRagdoll != null)
                {
                    if(debug) Debug.LogFormat(gameObject, "XRagdoll - GetPositionObj - Client Ragdoll is OK");
                    return clientRagdoll.GetPositionObj();
                }
                else
                {
                    if(debug) Debug.LogFormat(gameObject, "XRagdoll - GetPositionObj - Client Ragdoll is NULL!");
                }
            }
            return this.transform;
        }

        public void EnableHumiliate(bool bEnable)
        {
            if(debug) Debug.LogFormat(gameObject, "XRagdoll - EnableHumiliate - Enable: {0}", bEnable);

            // Only sets the SyncVar. On the server, clients receive it through
            // OnChangeCanHumiliate, and no local forwarding happens here.
            this.canHumiliate = bEnable;
        }

        public void SetClientRagdoll(XClientRagdoll clRagdoll)
        {
            if(debug) Debug.LogFormat(gameObject, "XRagdoll - SetClientRagdoll - Can Humiliate: {0}", canHumiliate);

            clientRagdoll = clRagdoll;

            // Replays the current humiliation flag, since the hook may have fired before a client
            // ragdoll existed to receive it.
            ClientEnableHumiliate(canHumiliate);

            // On a pure client whose own character died, the death camera is moved onto the
            // ragdoll. This needs IsReady; otherwise an error is logged.
            if(!isServer && clientRagdoll != null && sourceNetID == ProjectX.Player.PlayerManager.Instance.LocalPlayerID)
            {
                if(IsReady)
                {
                    XPlayer player = PlayerManager.Instance.GetLocalPlayer();
                    UpdateCameraTarget(player);
                }
                else
                {
                    Debug.LogErrorFormat(gameObject, "XRagdoll::SetClientRagdoll - can't set camera target for death camera (IsReady = {0}", IsReady);
                }
                
            }

        }
    }
}
