/*
 * Builds and runs the local, non-networked body left when a character dies. Create spawns the
 * character's model, reskins it, copies the source's pose by bone name, places it where the source
 * stood, enables its physics, may push it with the killing weapon's force, hides the source and
 * pairs with the manager's networked ragdoll of the same SourceNetID. Update waits until every
 * tracked rigidbody sleeps, then freezes the body, shows the interaction object and raises
 * RagdollAvailable. Once RagdollDuration seconds have passed since Create, it stops the paired
 * ragdoll and raises ClientRagdollRemoved so the manager destroys it.
 */
using UnityEngine;
using System.Collections.Generic;
using Opsive.ThirdPersonController;
using SELDELOR.Utils;
using ProjectX.Characters;
using ProjectX.EventSystem;
using ProjectX.Weapons;
using ProjectX.Interactions;

namespace ProjectX.Ragdoll
{
    public class XClientRagdoll : MonoBehaviour
    {
        /// <summary>
        /// Static switches shared by all client ragdolls; debugUpdate adds per-frame logs only when
        /// debug is also on, while debugBodyTransforms and debugPose work on their own.
        /// </summary>
        public static bool debug = false;
        public static bool debugUpdate = false;
        public static bool debugBodyTransforms = false;
        public static bool debugPose = false;

        /// <summary>
        /// EnableHumiliate writes its fields and then refreshes its highlight renderers; if it is
        /// unassigned, humiliation changes only toggle the indicator.
        /// </summary>
        [Tooltip("Reference to the interactable component for this Ragdoll.")]
        [SerializeField]
        private RagdollInteractable ragdollInteractable;

        /// <summary>
        /// Moved above the position object and activated once the ragdoll settles; nothing is moved
        /// if it is unassigned.
        /// </summary>
        [Tooltip("Reference to the child interaction GameObject")]
        [SerializeField]
        private GameObject interactionGameObject;

        /// <summary>
        /// Shown or hidden together with the humiliation state by EnableHumiliate.
        /// </summary>
        [Tooltip("Reference to the child Indicator GameObject")]
        [SerializeField]
        private GameObject indicatorGameObject;

        /// <summary>
        /// Matched by exact name among this object's descendants, first match in hierarchy order;
        /// if none matches, the ragdoll's own transform is used.
        /// </summary>
        [Tooltip("The name of the GameObject on the character that we want to use for position check.")]
        [SerializeField]
        private string positionObjName = "Hips";

        /// <summary>
        /// Added in world axes to the position object's position; a Hips at (2, 0.3, 4) puts the
        /// interaction object at (2, 0.55, 4).
        /// </summary>
        [Tooltip("Offset to position interaction.")]
        [SerializeField]
        private Vector3 interactionOffsetPos = new Vector3(0, 0.25f, 0);

        /// <summary>
        /// The instantiated character model, a child of this object; it stays null if the character
        /// prefab lookup fails, and then no pose, physics or force is set up.
        /// </summary>
        protected GameObject characterGameObject;

        /// <summary>
        /// Name-to-transform map of the model's hierarchy, filled by PopulateBodyTransforms and
        /// used by CopyPose to match bones between the source and the copy.
        /// </summary>
        private Dictionary<string, Transform> bodyTransforms = new Dictionary<string, Transform>();
        /// <summary>
        /// Built lazily by InitRagdollCollidersBodies from the model's colliders. A rigidbody is
        /// tracked only if it sits on the same GameObject as a tracked collider, so bodies without
        /// colliders are never frozen, pushed or checked for sleep.
        /// </summary>
        private List<Collider> m_Colliders;
        private List<Rigidbody> m_Rigidbodies;

        /// <summary>
        /// Time.time recorded by Create; UpdateRemoval treats 0 as not started, so an instance on
        /// which Create never ran never times out.
        /// </summary>
        private float ragdollCreationTime = 0.0f;
        /// <summary>
        /// Becomes true once, on the first frame in which every tracked rigidbody sleeps, and never
        /// reverts.
        /// </summary>
        private bool ragdollIsSettled = false;
        public bool RagdollIsSettled { get { return ragdollIsSettled; } }

        /// <summary>
        /// Network ID of the dead character; the manager pairs client and networked ragdolls by
        /// this value.
        /// </summary>
        private uint sourceNetID;
        public uint SourceNetID { get { return sourceNetID; } }

        /// <summary>
        /// Set from outside through KillerNetID; OnHumiliationStopped acts only on events that
        /// carry this ID.
        /// </summary>
        private uint killerNetID;
        public uint KillerNetID { get { return killerNetID; } set { killerNetID = value; } }

        /// <summary>
        /// Cache filled on the first GetPositionObj call.
        /// </summary>
        private Transform positionObjTransform = null;
        public Transform PositionObjTransform { get { return positionObjTransform; } }

        public static bool ToggleDebug { get { return debug; } set { debug = value; } }
        internal RagdollInteractable ClientRagdollInteractable { get { return ragdollInteractable; } }

        //================================================================================================================================
        ///
        /// <summary>
        /// Start
        /// </summary>
        ///
        //================================================================================================================================
        private void Start()
        {
            // Set parent
            gameObject.transform.SetParent(ProjectXRagdollManager.Instance.transform);
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// OnDestroy
        /// </summary>
        ///
        //================================================================================================================================
        private void OnDestroy()
        {
            // Pairs with the registration in Create, so a destroyed ragdoll no longer receives
            // HumiliationStopped.
            EventHandler.UnregisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStopped), OnHumiliationStopped);
        }

        //================================================================================================================================
        /// <summary>
        /// Create
        /// </summary>
        public void Create(CharacterType character, int skinIdx, GameObject sourceCharacterGO, uint sourceNetID, WeaponType weaponType)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("Create - Character Type: {0} for id:{1}", character.ToString(), SourceNetID));
            }

            // Stored before anything else because SetClientRagdoll at the end of Create looks up
            // the networked ragdoll by this ID.
            this.sourceNetID = sourceNetID;

            // If no character prefab exists, this returns early, leaving characterGameObject null.
            // The force step that follows is then skipped.
            CreateRagdollCharacter(character, skinIdx, sourceCharacterGO, weaponType);

            // Hide Source
            EventHandler.ExecuteEvent(sourceCharacterGO, Events.GetEventIDString(EventID.Hide));

            // apply force
            if (characterGameObject != null)
            {
                // Runs after CreateRagdollCharacter has made the bodies non-kinematic, so the push
                // actually moves them.
                ApplyForceFromWeapon(weaponType);
            }

            // start timer
            ragdollCreationTime = Time.time;

            // Registered only after the pose is built. HumiliationStopped carries the humiliating
            // player's ID, and only that killer's ragdolls switch humiliation off.
            EventHandler.RegisterEvent<uint>(Events.GetEventIDString(EventID.HumiliationStopped), OnHumiliationStopped);

            // set Ragdoll on manager
            ProjectXRagdollManager.Instance.SetClientRagdoll(this);
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// CreateRagdollCharacter
        /// </summary>
        /// <param name="character"></param>
        /// <param name="sourceCharacterGO"></param>
        /// 
        //================================================================================================================================
        private void CreateRagdollCharacter(CharacterType character, int skinIdx, GameObject sourceCharacterGO, WeaponType weaponType)
        {
            if(debug)
            {
                DebugLog.Log(this, string.Format("CreateRagdollCharacter - Character Type: {0} for id:{1}", character.ToString(), SourceNetID));
            }

            // On failure this logs and returns with characterGameObject still null.
            GameObject characterPrefab = Singleton<CharacterManager>.Instance.GetCharacterObject(character);

            if (characterPrefab == null)
            {
                Debug.LogErrorFormat("XPlayerRagdoll::CreateRagdollCharacter - Could not get a Character Object for CharacterType {0}", character.ToString());
                return;
            }

             // Spawned at the origin and moved to the source's place only after the pose copy.
             GameObject newCharacterGO = GameObject.Instantiate(characterPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            Singleton<CharacterManager>.Instance.ReplaceCharacterSkin(newCharacterGO, character, skinIdx);
            characterGameObject = newCharacterGO;

            // Parented under this object, so destroying the client ragdoll also destroys the
            // model.
            characterGameObject.transform.SetParent(transform);

            // populate the body transform list
            PopulateBodyTransforms();

            // Copy Pose
            CopyPose(sourceCharacterGO);

            // The root's world position and rotation are set after CopyPose, so they override
            // anything the copy wrote to the root while the bones keep their copied local pose.
            // Physics is enabled only after this, so the body starts falling from the dead
            // character's stance.
            characterGameObject.transform.position = sourceCharacterGO.transform.position;
            characterGameObject.transform.rotation = sourceCharacterGO.transform.rotation;

            // Enable Colliders and Rigidbodies
            SetRagdollCollidersBodies(true);
        }

        //================================================================================================================================
        /// <summary>
        /// PopulateBodyTransforms
        /// </summary>
        private void PopulateBodyTransforms()
        {
            if(debug)
            {
                DebugLog.Log(this, "PopulateBodyTransforms");
            }

            // Cleared so that a repeat call rebuilds the map from the current model.
            bodyTransforms.Clear();

            // Includes the model root but not inactive children, in hierarchy order; for duplicate
            // names the first transform reached is kept and later ones are skipped.
            Transform[] transforms = characterGameObject.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; i++)
            {
                if (!bodyTransforms.ContainsKey(transforms[i].name))
                {
                    bodyTransforms.Add(transforms[i].name, transforms[i]);
                }
                else if(debugBodyTransforms)
                {
                    DebugLog.LogError(this, string.Format("PopulateBodyTransforms - Duplicate Body Transform Name Found: {0}", transforms[i].name));
                }
            }
        }

        //================================================================================================================================
        /// <summary>
        /// CopyPose
        /// </summary>
        /// <param name="source"></param>
        private void CopyPose(GameObject source)
        {
            // A null source leaves the model in its prefab pose.
            if(source == null)
            {
                return;
            }

            // Each source transform whose name exists in bodyTransforms gives its local position
            // and rotation to the copy; source names without a counterpart are skipped.
            Transform[] transforms = source.GetComponentsInChildren<Transform>();
            for(int i = 0; i < transforms.Length; i++)
            {
                Transform copyTransform;
                if(bodyTransforms.TryGetValue(transforms[i].name, out copyTransform))
                {
                    if(debugPose)
                    {
                        DebugLog.Log(this, string.Format("CopyPose - Found Matching Transform: {0}", transforms[i].name));
                    }

                    // Local values are copied, so the copy matches the source only where both
                    // hierarchies share the same parent-child layout.
                    copyTransform.localPosition = transforms[i].localPosition;
                    copyTransform.localRotation = transforms[i].localRotation;
                }
                else if(debug)
                {
                    DebugLog.LogWarning(this, string.Format("CopyPose - Matching Transform Not Found!: {0}", transforms[i].name));
                }
            }
        }

        //================================================================================================================================
        /// <summary>
        /// SetRagdollCollidersBodies
        /// </summary>
        private void SetRagdollCollidersBodies(bool enable)
        {
            if(debug)
            {
                DebugLog.Log(this, string.Format("SetRagdollCollidersBodies - Enable: {0}", enable));
            }

            // The lists are built on first use from the current model and reused on later calls.
            if (m_Colliders == null || m_Rigidbodies == null)
            {
                InitRagdollCollidersBodies();
            }

            if(m_Colliders != null)
            {
                for (int i = 0; i < m_Colliders.Count; i++)
                {
                    if (m_Colliders[i] != null)
                    {
                        // Enabling makes colliders solid; disabling turns them into triggers.
                        m_Colliders[i].isTrigger = !enable;
                    }
                }
            }

            // Enabled bodies fall under gravity without constraints; disabled ones are kinematic,
            // fully constrained and ignore collisions. Continuous dynamic detection and
            // interpolation are set in both cases.
            for (int i = 0; i < m_Rigidbodies.Count; i++)
            {
                if (m_Rigidbodies[i] != null)
                {
                    m_Rigidbodies[i].useGravity = enable;
                    m_Rigidbodies[i].isKinematic = !enable;
                    m_Rigidbodies[i].constraints = enable ? RigidbodyConstraints.None : RigidbodyConstraints.FreezeAll;
                    m_Rigidbodies[i].collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                    m_Rigidbodies[i].interpolation = RigidbodyInterpolation.Interpolate;
                    m_Rigidbodies[i].detectCollisions = enable;
                }
            }
        }

        //================================================================================================================================
        /// <summary>
        /// InitRagdollCollidersBodies
        /// </summary>
        private void InitRagdollCollidersBodies()
        {
            if(debug)
            {
                DebugLog.Log(this, "InitRagdollCollidersBodies");
            }

            m_Colliders = new List<Collider>();
            m_Rigidbodies = new List<Rigidbody>();

            // Includes inactive children, so colliders on disabled parts are considered too.
            Collider[] colliders = characterGameObject.GetComponentsInChildren<Collider>(true);
            Collider characterCollider = null;

            // The character's movement collider, either the controller's capsule or a
            // CharacterController, is excluded below, so only the remaining colliders form the
            // ragdoll.
            RigidbodyCharacterController rigidBodyCharController = characterGameObject.GetComponent<RigidbodyCharacterController>();
            if (rigidBodyCharController != null)
            {
                characterCollider = rigidBodyCharController.CapsuleCollider;
            }
            else
            {
                characterCollider = characterGameObject.GetComponent<CharacterController>();
            }

            for (int i = 0; i < colliders.Length; ++i)
            {
                // don't store the root collider or the character collider
                if (colliders[i].gameObject == this.gameObject || colliders[i] == characterCollider)
                {
                    continue;
                }

                // skip disabled layers... these were probably colliders used for blocking
                if (colliders[i].gameObject.layer == 16)
                {
                    // Colliders already on layer 16 keep their layer and are not tracked, so they
                    // get no rigidbody handling here.
                    continue;
                }

                // set the layer of all the ragdoll pieces so they don't interact with the world
                colliders[i].gameObject.layer = 9;

                // keep track of all the colliders that are used by the ragdoll
                m_Colliders.Add(colliders[i]);
                // Looked up on the collider's own GameObject only.
                Rigidbody rb = colliders[i].GetComponent<Rigidbody>();
                if (rb != null)
                {
                    m_Rigidbodies.Add(rb);
                }
            }

            // With no rigidbodies, IsSleeping returns true on the first Update, so the ragdoll
            // settles and freezes at once.
            if (m_Rigidbodies.Count == 0)
            {
                Debug.LogError("No Ragdoll Found!");
            }

        }

        //================================================================================================================================
        /// <summary>
        /// ApplyForceFromWeapon
        /// </summary>
        /// <param name="weaponType"></param>
        private void ApplyForceFromWeapon(WeaponType weaponType)
        {
            // WeaponSet.None, or a set whose ragdoll force is disabled, means no push at all.
            WeaponSet weaponSet = Singleton<WeaponManager>.Instance.GetWeaponSet(weaponType);

            if (weaponSet != WeaponSet.None && !Singleton<WeaponManager>.Instance.IsRagdollForceDisabled(weaponSet))
            {
                float force = Singleton<WeaponManager>.Instance.GetRagdollForce(weaponSet);

                Vector3 conditionalLocalPos = Singleton<WeaponManager>.Instance.GetRagdollForcePosition(weaponSet);

                List<string> names = Singleton<WeaponManager>.Instance.GetRagdollForceRigidBodyNames(weaponSet);

                bool allRigidBodies = Singleton<WeaponManager>.Instance.IsRagdollForceForAllRigidbodies(weaponSet);

                // Pushes opposite to the model's facing; with force 500 and the model facing +Z,
                // dir is (0, 0, -500).
                Vector3 dir = force * -characterGameObject.transform.forward;

                // convert conditional local pos to a world position to use
                Vector3 force_position = characterGameObject.transform.position + conditionalLocalPos;

                // The point is the model position plus the offset as given; with the model at (10,
                // 0, 5) and an offset of (0, 1, 0), force is applied at (10, 1, 5).
                ApplyForceAtPosition(dir, force_position, names, allRigidBodies);
            }

        }

        //================================================================================================================================
        /// <summary>
        /// ApplyForceAtPosition
        /// </summary>
        private void ApplyForceAtPosition(Vector3 force, Vector3 position, List<string> rigidBodyNames, bool allRigidBodies)
        {
            if(debug)
            {
                DebugLog.Log(this, string.Format("ApplyForceAtPosition - Force: {0}, Pos: {1}, All RBs: {2}", force.ToString(), position.ToString(), allRigidBodies));
            }

            // Each selected body gets the same force vector, so selecting five bodies applies five
            // times the force of one; the manager's RagdollForceMode decides how Unity interprets
            // it.
            for (int i = 0; i < m_Rigidbodies.Count; ++i)
            {
                // A body is selected when its name is in the list or when allRigidBodies is set.
                if (m_Rigidbodies[i] != null && (rigidBodyNames.Contains(m_Rigidbodies[i].name) || allRigidBodies))
                {
                    if (debug)
                    {
                        DebugLog.Log(this, string.Format("ApplyForceAtPosition - RB: {0}, Force: {1}, Pos: {2}", m_Rigidbodies[i].name, force.ToString(), position.ToString()));
                    }

                    m_Rigidbodies[i].AddForceAtPosition(force, position, ProjectXRagdollManager.Instance.RagdollForceMode);
                }
            }
        }

        //================================================================================================================================
        /// <summary>
        /// Update
        /// </summary>
        private void Update()
        {
            // Settling is checked before removal, so a ragdoll whose time runs out on the frame it
            // settles still freezes and raises RagdollAvailable before it is stopped.
            UpdateSleeping();
            UpdateRemoval();
        }

        //================================================================================================================================
        /// <summary>
        /// UpdateSleeping
        /// if the ragdoll has not settled, then we need to check if it is sleeping
        /// if it is sleeping then we can setup the interactable component
        /// </summary>
        private void UpdateSleeping()
        {
            // Once settled, the sleep check no longer runs.
            if (!ragdollIsSettled)
            {
                if(IsSleeping())
                {
                    RagdollSettled();
                }
            }
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// IsSleeping
        /// With any luck the ragdoll will be settled
        /// so we can then switch it to be in peace
        /// </summary>
        ///
        //================================================================================================================================
        private bool IsSleeping()
        {
            // Missing or destroyed bodies are ignored, and a single awake body is enough to wait
            // another frame; a null list counts as asleep.
            if (m_Rigidbodies != null)
            {
                for (int i = 0; i < m_Rigidbodies.Count; i++)
                {
                    if (m_Rigidbodies[i])
                    {
                        if (!m_Rigidbodies[i].IsSleeping())
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// RagdollSettled
        /// </summary>
        ///
        //================================================================================================================================
        private void RagdollSettled()
        {
            if (debug)
            {
                DebugLog.Log(this, "Update - Ragdoll has settled");
            }

            // Set first; UpdateSleeping does not call back here after this.
            ragdollIsSettled = true;

            // Freeze the Ragdoll
            Freeze();

            // setup the interactable
            SetupInteractable();
        }

        //================================================================================================================================
        /// <summary>
        /// Freeze Ragdoll in Place
        /// </summary>
        private void Freeze()
        {
            if (m_Rigidbodies == null)
            {
                return;
            }

            // Only kinematic state and constraints change; colliders and collision detection stay
            // as set up, so the frozen body still takes part in collisions.
            for (int i = 0; i < m_Rigidbodies.Count; ++i)
            {
                if (m_Rigidbodies[i] != null)
                {
                    m_Rigidbodies[i].isKinematic = true;
                    m_Rigidbodies[i].constraints = RigidbodyConstraints.FreezeAll;
                }
            }
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// Update Removal of this Ragdoll
        /// </summary>
        ///
        //================================================================================================================================
        private void UpdateRemoval()
        {
            // Zero means Create has not started the timer.
            if (ragdollCreationTime > 0.0f)
            {
                if (debug && debugUpdate)
                {
                    DebugLog.Log(this, string.Format("UpdateRemoval - ragdollCreationTime: {0}, Cur Time: {1}", ragdollCreationTime, Time.time));
                }

                // Created at 40 with a 15 second duration: at 55.0 nothing happens, and the first
                // frame after 55 stops the ragdoll.
                if (Time.time > ragdollCreationTime + ProjectXRagdollManager.Instance.RagdollDuration)
                {
                    StopClientRagdoll();
                }
            }
        }

        //================================================================================================================================
        /// <summary>
        /// StopClientRagdoll
        /// </summary>
        internal void StopClientRagdoll()
        {
            // get the ragdoll in order to find managed ragdolls and make them obey
            // this is done because server in a listen server will remove rigid bodies on
            // the Ragdoll and so Context Sequences will never be completed
            XRagdoll ragdoll = ProjectXRagdollManager.Instance.GetRagdoll(this);
            // Found by SourceNetID through the manager, so the networked half is stopped together
            // with this one. Afterwards ClientRagdollRemoved makes the manager drop this object
            // from its list and destroy it at the end of the frame.
            if (ragdoll != null)
            {
                if (debug)
                {
                    DebugLog.Log(this, string.Format("UpdateRemoval - removingRagdoll for id:{0}", SourceNetID));
                }

                ragdoll.StopRagdoll();
            }
            else if (debug)
            {
                DebugLog.Log(this, string.Format("UpdateRemoval - failed to find Ragdoll for id:{0}", SourceNetID));
            }

            // inform manager to remove
            EventHandler.ExecuteEvent<XClientRagdoll>(Events.GetEventIDString(EventID.ClientRagdollRemoved), this);
        }

        //================================================================================================================================
        /// <summary>
        /// GetPositionObj
        /// </summary>
        public Transform GetPositionObj()
        {
            if(debug && debugUpdate)
            {
                Debug.LogFormat(gameObject, "XClientRagdoll - GetPositionObj");
            }

            // Searched only once: whether the name is found or the root is used as the fallback,
            // the result is cached and returned by every later call.
            if (positionObjTransform == null)
            {
                positionObjTransform = this.transform;

                // Includes inactive children, so the position object is found even while hidden.
                Transform[] transforms = GetComponentsInChildren<Transform>(true);
                for (int i = 0; i < transforms.Length; ++i)
                {
                    // skip root so we don't get stuck in loop
                    if (transforms[i].gameObject == this.gameObject)
                    {
                        // The root is already the fallback, so only descendants are compared by
                        // name.
                        continue;
                    }

                    if (transforms[i].name == positionObjName)
                    {
                        positionObjTransform = transforms[i];

                        if (debug && debugUpdate)
                        {
                            Debug.LogFormat(gameObject, "XClientRagdoll - GetPositionObj - Position Obj Found: {0}", positionObjName);
                        }
                        break;
                    }
                }
            }

            if (debug && debugUpdate && positionObjTransform != null)
            {
                Debug.LogFormat(gameObject, "XClientRagdoll - GetPositionObj - Position Obj: {0}", positionObjTransform);
            }

            return positionObjTransform;
        }

        //================================================================================================================================
        ///
        /// <summary>
        /// SetupInteractable
        /// </summary>
        ///
        //================================================================================================================================
        private void SetupInteractable()
        {
            if(debug)
            {
                DebugLog.Log(this, "SetupInteractable");
            }

            // Without an interaction object, only the RagdollAvailable event below is raised.
            if (interactionGameObject != null)
            {
                // Fills positionObjTransform, which the next lines read.
                GetPositionObj();

                if (positionObjTransform != null)
                {
                    interactionGameObject.transform.position = positionObjTransform.position + interactionOffsetPos;
                }

                // Activated only after the body has settled and frozen, so interaction begins on a
                // body that no longer moves.
                interactionGameObject.gameObject.SetActive(true);
            }
            
            // Send out that we are ready to go into 3rd Person
            EventHandler.ExecuteEvent<GameObject>(Events.GetEventIDString(EventID.RagdollAvailable), gameObject);
        }

        //================================================================================================================================
        /// <summary>
        /// EnableHumiliate
        /// </summary>
        /// <param name="enable"></param>
        public void EnableHumiliate(bool enable, uint killerID, uint sourceID)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("EnableHumiliate - enable {0}, killerID {1}, deceasedID {2}", enable, killerID, sourceID));
            }

            // set to humiliate
            if(ragdollInteractable != null)
            {
                // These assign the interactable's sync vars.
                ragdollInteractable.canHumiliate = enable;
                ragdollInteractable.killerID = killerID;
                ragdollInteractable.sourceID = sourceID;

                // Refreshed after all three fields are set, so the highlight reflects the new
                // state.
                ragdollInteractable.SetHighlightRenderers();
            }

            if(indicatorGameObject != null)
            {
                // The indicator follows the enable flag whether or not an interactable is
                // assigned.
                indicatorGameObject.SetActive(enable);
            }
        }

        //================================================================================================================================
        /// <summary>
        /// OnHumiliationStopped
        /// </summary>
        private void OnHumiliationStopped(uint playerID)
        {
            // Events from other players are ignored; on a match, humiliation is turned off and the
            // stored killer and source IDs are passed through unchanged.
            if (playerID != killerNetID)
                return;

            // disable humiliate
            EnableHumiliate(false, killerNetID, sourceNetID);
        }
    } // END OF CLASS
} // END OF NAMESPACE
