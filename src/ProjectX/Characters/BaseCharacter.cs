/*
 * Keeps a networked character's body type and skin in step between server and clients, building
 * the body through CharacterManager. A client asks for a change with ClientChangeCharacter, which
 * sends a command. The server stores the values in SyncVars only when it is not also a client,
 * then broadcasts RPCs that rebuild the body and apply the skin on clients. A joining client
 * builds from the synced values in OnStartClient, and the SyncVar hooks rebuild remote, non-host
 * copies. Each build caches the skinned mesh renderers, refreshes highlight renderers, strips
 * physics components and schedules a one-frame-delayed animator rebind and pose reset.
 */
using UnityEngine;
using UnityEngine.Networking;

using System.Collections;

using Opsive.ThirdPersonController;

using SELDELOR.Utils;

using ProjectX.Interactions;
using ProjectX.EventSystem;

namespace ProjectX.Characters
{
    public class BaseCharacter : NetworkBehaviour
    {
        /// <summary>
        /// When the server changes this value, clients call OnCharacterTypeChanged with the new
        /// value. With a UNET hook, the field is not assigned automatically, so the hook assigns it
        /// itself.
        /// </summary>
        [SyncVar(hook = "OnCharacterTypeChanged")]
        protected CharacterType characterType;
        public CharacterType CharacterType { get { return characterType; } }

        [SyncVar(hook = "OnCharacterSkinChanged")]
        protected int skinIdx;
        public int SkinIdx { get { return skinIdx; } }

        /// <summary>
        /// Holds the result of the last CharacterManager.CreateCharacter call. OnStartClient checks
        /// it so it doesn't build a body twice.
        /// </summary>
        protected bool createdCharacter;

        /// <summary>
        /// Only assigned through the BodyObj setter. ResetBody, SetBodySMRs and
        /// ClearPhysicsComponents do nothing while it is null.
        /// </summary>
        protected GameObject bodyObj;
        public GameObject BodyObj { get { return bodyObj; } set { bodyObj = value; } }

        /// <summary>
        /// Starts true and changes only in Enable. CmdChangeCharacter sends its negation as
        /// forceShow, so clients show the new body when this copy is visible.
        /// </summary>
        private bool _isHidden = true;
        public bool IsHidden { get { return _isHidden; } }

        /// <summary>
        /// Null until SetBodySMRs first runs with a body. After that, it keeps the previous array
        /// if bodyObj is null.
        /// </summary>
        private SkinnedMeshRenderer[] bodySMRs;
        public SkinnedMeshRenderer[] GetBodySMRs { get { return bodySMRs; } }
        
        public bool debug;
        
        // Server Functions
        #region Server Functions

        [Server]
        public void SetCharacterType(CharacterType type)
        {
            // Assigning a SyncVar on the server replicates it to clients, where
            // OnCharacterTypeChanged runs.
            characterType = type;
        }

        [Server]
        public void SetCharacterSkin(int newSkinIdx)
        {
            // Replicates to clients, where OnCharacterSkinChanged runs.
            skinIdx = newSkinIdx;
        }

        #endregion

        // Client Functions
        #region Client Functions

        public override void OnStartClient()
        {
            base.OnStartClient();

            if (debug)
            {
                DebugLog.Log(this, string.Format("OnStartClient: {0}", name));
            }
            // Don't do any actions if we're a host, this should have already been set up by ServerChangeCharacter
            if (!createdCharacter && !NetworkServer.active && characterType > CharacterType.None && characterType < CharacterType.Total)
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("OnStartClient - Creating Character On Client - Type {0}", characterType.ToString()));
                }

                // Initial SyncVar state arrives without calling hooks, so a pure client builds the
                // body here from the synced type. The range check rejects None, Total and anything
                // outside them.
                ClientCreateCharacter(characterType);

                // Only types ordered before Guard_Male get a skin applied here. Guard_Male and
                // later types keep whatever CreateCharacter produced.
                if (characterType > CharacterType.None && characterType < CharacterType.Guard_Male)
                {
                    ClientUpdateCharacterSkin(skinIdx);
                }
            }
        }

        private void Start()
        {
            // Does nothing if no body exists yet at Start.
            ResetBody();
        }

        [Command]
        protected void CmdChangeCharacter(CharacterType charType, int skinIdx)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("CmdChangeCharacter: Type: {0}, Skin: {1}, IsHidden: {2}", charType.ToString(), skinIdx, IsHidden));
            }

            // Types at or below None, or at or above Total, are dropped without broadcasting
            // anything.
            if (charType <= CharacterType.None || charType >= CharacterType.Total)
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, string.Format("CmdChangeCharacter - Ignoring unknown character type {0}", charType.ToString()));
                }
                return;
            }

            // Don't run this already on above local customized bodies since they're hidden from the server
            if(!NetworkClient.active)
            {
                // Runs only when no local client is active, such as on a dedicated server. On a
                // host the SyncVars are left unchanged and the RPCs alone carry the change.
                SetCharacterType(charType);
                SetCharacterSkin(skinIdx);
            }

            if (debug && !IsHidden)
            {
                DebugLog.LogWarning(this, "CmdChangeCharacter - Forcing Character to be Shown!!");
            }
            // The body is rebuilt before the skin is sent. ClientCreateCharacter builds with the
            // stored skinIdx, and RpcChangeSkin then replaces that skin.
            RpcChangeCharacter(charType, !IsHidden);
            RpcChangeSkin(skinIdx);
        }

        [Command]
        protected void CmdChangeCharacterSkin(int skinIdx)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("CmdChangeCharacterSkin: Skin: {0}", skinIdx));
            }

            // Don't run this already on above local customized bodies since they're hidden from the server
            if (!NetworkClient.active)
            {
                // The same dedicated-server-only rule as in CmdChangeCharacter applies here.
                SetCharacterSkin(skinIdx);
            }
            RpcChangeSkin(skinIdx);
        }

        [Server]
        public virtual void ServerChangeCharacter(CharacterType charType, int skin) 
        {
            characterType = charType;
            skinIdx = skin;

            // Fields are set first because CreateCharacter reads characterType and skinIdx from
            // them.
            createdCharacter = CharacterManager.Instance.CreateCharacter(characterType, skinIdx, gameObject, true);
            SetBodySMRs();

            CharacterInteractable charInteractable = gameObject.GetComponentForType<CharacterInteractable>();
            if (charInteractable != null)
            {
                // Discards the interactable's cached materials before SetHighlightRenderers
                // collects renderers again from the new body.
                charInteractable.DestroyCachedMaterials();
            }

            SetHighlightRenderers();
            // Removes colliders, joints and rigidbodies from the new body. Destroy is deferred to
            // the end of the frame, so they are gone before DelayedResetBody runs on the next
            // frame.
            ClearPhysicsComponents();
            ResetBody();
        }

        [ClientRpc]
        protected void RpcChangeCharacter(CharacterType charType, bool forceShow)
        {
            if (debug && forceShow)
            {
                DebugLog.LogWarning(this, "RpcChangeCharacter - Forcing Character to be Shown!!");
            }
            // forceShow is passed through to CreateCharacter. bChange is true because this
            // replaces an existing character.
            ClientCreateCharacter(charType, true, forceShow);
        }

        [ClientRpc]
        protected void RpcChangeSkin(int skinIdx)
        {
            ClientUpdateCharacterSkin(skinIdx);
        }


        [Client]
        public void ClientChangeCharacter(CharacterType charType, int skinIdx)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("ClientChangeCharacter - Type: {0}, Skin: {1}", charType.ToString(), skinIdx));
            }

            // The change goes through the server; nothing is built locally until the RPCs arrive.
            CmdChangeCharacter(charType, skinIdx);
        }

        [Client]
        private void OnCharacterTypeChanged(CharacterType newCharacterType)
        {
            // Skips the rebuild when the incoming value equals the current one.
            if (characterType != newCharacterType)
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("OnCharacterTypeChanged - New Type: {0}", newCharacterType.ToString()));
                }

                characterType = newCharacterType;

                // The host and the local player's copy skip the rebuild here. They are handled by
                // ServerChangeCharacter or the RPCs.
                if (!NetworkServer.active && !isLocalPlayer)
                {
                    ClientCreateCharacter(characterType, true);
                }

            }
        }

        /// <summary>
        /// As a ClientCallback, this returns without effect on a server with no active client.
        /// </summary>
        [ClientCallback]
        protected void ClientCreateCharacter(CharacterType setCharacterType, bool bChange = false, bool forceShow = false)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("ClientCreateCharacter - Type: {0}, Change: {1}, Force Show: {2}", setCharacterType.ToString(), bChange, forceShow));
            }

            characterType = setCharacterType;
            // Builds with the current skinIdx field. A later skin change is applied separately by
            // ClientUpdateCharacterSkin.
            createdCharacter = CharacterManager.Instance.CreateCharacter(characterType, skinIdx, gameObject, bChange, false, false, forceShow);
            SetBodySMRs();

            CharacterInteractable charInteractable =  gameObject.GetComponentForType<CharacterInteractable>();
            if (charInteractable != null)
            {
                charInteractable.DestroyCachedMaterials();
            }
            SetHighlightRenderers();
            ClearPhysicsComponents();
            ResetBody();
        }

        [Client]
        private void OnCharacterSkinChanged(int newSkinIdx)
        {
            skinIdx = newSkinIdx;

            // The same host and local-player exclusion as in OnCharacterTypeChanged applies here.
            if (!NetworkServer.active && !isLocalPlayer)
            {
                ClientUpdateCharacterSkin(skinIdx);
            }
            
        }

        [ClientCallback]
        protected void ClientUpdateCharacterSkin(int newSkinIdx)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("ClientUpdateCharacterSkin: {0}", newSkinIdx));
            }

            skinIdx = newSkinIdx;

            // Only records the index and asks CharacterManager to swap the skin. The body itself
            // is not rebuilt.
            CharacterManager.Instance.ReplaceCharacterSkin(gameObject, skinIdx);
        }


        /// <summary>
        /// Reset root bone and rebinds animator when things get out of sorts.
        /// </summary>
        public void ResetBody()
        {
            // The check is made now and again after the delay, because the body can be destroyed
            // during the frame in between.
            if (bodyObj)
            {
                StartCoroutine(DelayedResetBody());
            }
        }

        /// <summary>
        /// Waits one frame, then rebinds the Animator, zeroes the body's local position and
        /// rotation, and raises the CharacterReset event.
        /// </summary>
        IEnumerator DelayedResetBody()
        {
            // can't reset until the next frame
            yield return null;

            if (bodyObj)
            {
                Animator anim = gameObject.GetComponentForType<Animator>();
                if (anim)
                {
                    anim.Rebind();
                }
                else
                {
                    Debug.LogErrorFormat("No animator? {0}, {1}", gameObject.name, bodyObj.name);
                }

                bodyObj.transform.localPosition = Vector3.zero;
                bodyObj.transform.localRotation = Quaternion.identity;

                EventHandler.ExecuteEvent(gameObject, Events.GetEventIDString(EventID.CharacterReset));
            }
            else
            {
                Debug.LogErrorFormat(gameObject, "BaseCharacter::DelayedResetBody - bodyObj was null on {0}!", this.name);
            }
        }

        #endregion

        public void Enable(bool bEnable)
        {
            if (debug)
            {
                DebugLog.NetLog(this, string.Format("Enable: {0}", bEnable));
            }

            if (BodyObj != null)
            {
                BodyObj.SetActive(bEnable);
            }
            // The hidden flag changes even when there is no body to toggle.
            _isHidden = !bEnable;
        }

        protected void SetBodySMRs()
        {
            if (bodyObj)
            {
                // Passing true includes renderers on inactive children, so hidden parts can still
                // be toggled later.
                bodySMRs = bodyObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            }
        }

        protected void SetHighlightRenderers()
        {
            CharacterInteractable charInteractable = gameObject.GetComponentForType<CharacterInteractable>();
            if (charInteractable != null)
            {
                charInteractable.SetHighlightRenderers();
            }
        }

        /// <summary>
        /// For Ragdoll'ed Characters we need to clear all the colliders, joints, RigidBodies
        /// </summary>
        private void ClearPhysicsComponents()
        {
            if (bodyObj)
            {
                Collider[] cols = bodyObj.GetComponentsInChildren<Collider>();
                for (int i = 0; i < cols.Length; ++i)
                {
                    Destroy(cols[i]);
                }

                Joint[] joints = bodyObj.GetComponentsInChildren<Joint>();
                for (int i = 0; i < joints.Length; ++i)
                {
                    Destroy(joints[i]);
                }

                Rigidbody[] rbs = bodyObj.GetComponentsInChildren<Rigidbody>();
                for (int i = 0; i < rbs.Length; ++i)
                {
                    Destroy(rbs[i]);
                }
            }
        }

        public void EnableBodySMRs(bool bEnable)
        {
            // Skips entries that have been destroyed since SetBodySMRs cached the array. Does
            // nothing if no body was ever cached.
            SkinnedMeshRenderer[] SMRs = GetBodySMRs;
            if (SMRs != null)
            {
                for (int i = 0; i < SMRs.Length; ++i)
                {
                    if (SMRs[i] != null)
                    {
                        SMRs[i].enabled = bEnable;
                    }
                }
            }
        }
    }
}
