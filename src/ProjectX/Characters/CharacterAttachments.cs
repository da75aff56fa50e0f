/*
 * Builds, shows, hides and tears down the meshes held in a character's hands. The left and right
 * hands each keep their own set of mesh holders, a current attachment type and a visibility flag.
 * Requests arrive in three ways: through events registered on the character's GameObject, through
 * string-named entry points that map a name to an attachment type, or, on a debug build for the
 * local player, through console commands. All of them lead into ChangeAttachment or
 * ShowAttachment. ChangeAttachment asks the CharacterManager singleton for a source object and its
 * hand, and CreateAttachment then replaces that hand's meshes with one new holder per
 * SkinnedMeshRenderer found in the source. Show and Hide act only on the holders the hand has at
 * that moment, so a hand shows nothing until a change has created meshes for it.
 */
namespace ProjectX.Characters
{
    using SELDELOR;
    using SELDELOR.Utils;
    using Opsive.ThirdPersonController;
    using ProjectX;
    using ProjectX.EventSystem;
    using ProjectX.Utils;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using EventHandler = Opsive.ThirdPersonController.EventHandler;

    public class CharacterAttachments : MonoBehaviour
    {
        /// <summary>
        /// When set, most steps write trace lines through DebugLog; it changes no behaviour.
        /// </summary>
        public bool debug;
        /// <summary>
        /// Awake sets both parent and skeleton to this component's own GameObject. New holders are
        /// parented under it, and it is passed to MeshObject.SetMesh as the skeleton.
        /// </summary>
        private UnityEngine.GameObject parent;
        private UnityEngine.GameObject skeleton;
        /// <summary>
        /// Per-hand bookkeeping. The MeshObject components and the GameObjects that hold them sit
        /// in parallel lists, so DestroyAttachment can remove both the mesh objects and their
        /// holders.
        /// </summary>
        private List<MeshObject> leftHandAttachmentMeshes = new List<MeshObject>();
        private List<GameObject> leftHandAttachmentMeshObjects = new List<GameObject>();
        private List<MeshObject> rightHandAttachmentMeshes = new List<MeshObject>();
        private List<GameObject> rightHandAttachmentMeshObjects = new List<GameObject>();
        /// <summary>
        /// The last attachment type created for each hand. It is reset to None when that hand is
        /// destroyed or when the game ends.
        /// </summary>
        private CharacterAttachmentType currentLeftHandAttachmentType = CharacterAttachmentType.None;
        private CharacterAttachmentType currentRightHandAttachmentType = CharacterAttachmentType.None;
        /// <summary>
        /// Show sets these flags, and Hide and DestroyAttachment clear them; creating an attachment
        /// never sets them.
        /// </summary>
        private bool isLeftHandVisible = false;
        private bool isRightHandVisible = false;
        /// <summary>
        /// A name-to-type lookup shared by every instance, built lazily on first use by
        /// GetAttachmentType.
        /// </summary>
        private static Dictionary<string, CharacterAttachmentType> strToAttachmentConversionDict;
        /// <summary>
        /// The console commands are static and shared across instances. Each InitialiseConCommands
        /// call on a local player replaces the stored commands, and any instance's OnDestroy
        /// unregisters whatever is stored here.
        /// </summary>
        private static CCommand attachment_change;
        private static CCommand attachment_right_show;
        private static CCommand attachment_right_hide;
        private static CCommand attachment_left_show;
        private static CCommand attachment_left_hide;

        /// <summary>
        /// Three listeners are scoped to this GameObject; GameEnd is registered globally. OnDestroy
        /// removes each one with the same event id and handler method.
        /// </summary>
        private void Awake()
        {
            this.parent = base.gameObject;
            this.skeleton = base.gameObject;
            EventHandler.RegisterEvent<bool>(base.gameObject, Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterDestroyed), new Action<bool>(this.OnCharacterDestroyed));
            EventHandler.RegisterEvent<CharacterAttachmentType>(base.gameObject, Events.GetEventIDString(ProjectX.EventSystem.EventID.AttachmentChange), new Action<CharacterAttachmentType>(this.OnAttachmentChange));
            EventHandler.RegisterEvent<bool, CharacterAttachmentHand>(base.gameObject, Events.GetEventIDString(ProjectX.EventSystem.EventID.AttachmentShow), new Action<bool, CharacterAttachmentHand>(this.OnAttachmentShow));
            EventHandler.RegisterEvent(Events.GetEventIDString(ProjectX.EventSystem.EventID.GameEnd), new Action(this.OnGameEnd));
        }

        /// <summary>
        /// Console handler. It expects exactly one non-empty argument and compares it,
        /// case-sensitively, with each enum name in turn. An argument equal to a member name
        /// changes the attachment and returns true; zero or two arguments, an empty string or an
        /// unknown name return false and change nothing.
        /// </summary>
        private bool CCChangeAttachment(string[] args)
        {
            if (args.Length == 1)
            {
                string str = args[0];
                if (str != string.Empty)
                {
                    Array values = Enum.GetValues(typeof(CharacterAttachmentType));
                    for (int i = 0; i < values.Length; i++)
                    {
                        CharacterAttachmentType attachmentType = (CharacterAttachmentType) values.GetValue(i);
                        if (str.Equals(attachmentType.ToString()))
                        {
                            this.ChangeAttachment(attachmentType);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The show and hide console handlers ignore their arguments and always report success.
        /// </summary>
        private bool CCHideLeftAttachment(string[] args)
        {
            this.ShowAttachment(false, CharacterAttachmentHand.Left);
            return true;
        }

        private bool CCHideRightAttachment(string[] args)
        {
            this.ShowAttachment(false, CharacterAttachmentHand.Right);
            return true;
        }

        private bool CCShowLeftAttachment(string[] args)
        {
            this.ShowAttachment(true, CharacterAttachmentHand.Left);
            return true;
        }

        private bool CCShowRightAttachment(string[] args)
        {
            this.ShowAttachment(true, CharacterAttachmentHand.Right);
            return true;
        }

        /// <summary>
        /// Creates the meshes for attachmentType on whichever hand the CharacterManager assigns to
        /// it. The old meshes on that hand are destroyed first, which also clears its visibility
        /// flag, so a caller that wants the hand visible follows with Show, as AnimAttachmentShow
        /// does.
        /// </summary>
        public void ChangeAttachment(CharacterAttachmentType attachmentType)
        {
            if (this.debug)
            {
                DebugLog.Log(this, "ChangeAttachment - Attachment Type: " + attachmentType.ToString());
            }
            CharacterAttachmentHand right = CharacterAttachmentHand.None;
            // The hand comes back through the out parameter together with the source object.
            GameObject attachmentObject = Singleton<CharacterManager>.Instance.GetAttachmentObject(attachmentType, out right);
            // A null object or a hand of None leaves the current meshes and the stored type
            // untouched.
            if ((attachmentObject != null) && (right != CharacterAttachmentHand.None))
            {
                this.CreateAttachment(attachmentObject, right);
                if (right == CharacterAttachmentHand.Left)
                {
                    this.currentLeftHandAttachmentType = attachmentType;
                }
                else
                {
                    this.currentRightHandAttachmentType = attachmentType;
                }
            }
        }

        /// <summary>
        /// The name is turned into a type, and only real types (not None or Total) with an assigned
        /// hand go further. Showing always recreates the meshes before calling Show, even when the
        /// same type is already attached. Hiding hides the hand the type maps to, whatever is on it
        /// at the time.
        /// </summary>
        private void AnimAttachmentShow(string attachmentName, bool bShow)
        {
            CharacterAttachmentType attachmentType = GetAttachmentType(attachmentName);
            if ((attachmentType != CharacterAttachmentType.None) && (attachmentType != CharacterAttachmentType.Total))
            {
                CharacterAttachmentHand attachmentHand = Singleton<CharacterManager>.Instance.GetAttachmentHand(attachmentType);
                if (attachmentHand != CharacterAttachmentHand.None)
                {
                    if (this.debug)
                    {
                        DebugLog.Log(this, "AnimAttachmentShow - Name: " + attachmentName + ", Show: " + bShow.ToString() + ", Hand: " + attachmentHand.ToString());
                    }
                    if (bShow)
                    {
                        this.ChangeAttachment(attachmentType);
                        this.Show(attachmentHand);
                    }
                    else
                    {
                        this.Hide(attachmentHand);
                    }
                }
            }
        }

        /// <summary>
        /// Turns a type name into its enum value using an exact, case-sensitive match. An unknown
        /// string yields None, the same result as the name "None" itself; a null string throws from
        /// TryGetValue.
        /// </summary>
        public static CharacterAttachmentType GetAttachmentType(string attachmentString)
        {
            CharacterAttachmentType foundType;
            if (strToAttachmentConversionDict == null)
            {
                // The first caller fills the static map with every enum name, None and Total
                // included. The capacity argument only sets the initial size.
                strToAttachmentConversionDict = new Dictionary<string, CharacterAttachmentType>(9);
                foreach (CharacterAttachmentType type in Enum.GetValues(typeof(CharacterAttachmentType)))
                {
                    strToAttachmentConversionDict.Add(type.ToString(), type);
                }
            }
            if (strToAttachmentConversionDict.TryGetValue(attachmentString, out foundType))
            {
                return foundType;
            }
            return CharacterAttachmentType.None;
        }

        /// <summary>
        /// A thin dispatcher used by the AttachmentShow event and the console commands. A hand of
        /// None passes through Show and Hide with no effect.
        /// </summary>
        public void ShowAttachment(bool bShow, CharacterAttachmentHand hand)
        {
            if (this.debug)
            {
                DebugLog.Log(this, "Show Attachment: " + bShow.ToString());
            }
            if (bShow)
            {
                this.Show(hand);
            }
            else
            {
                this.Hide(hand);
            }
        }

        /// <summary>
        /// Replaces a hand's attachment from a source object. The hand is cleared first, even when
        /// the source is null or has no SkinnedMeshRenderer, so a failed create leaves that hand
        /// empty.
        /// </summary>
        private void CreateAttachment(GameObject bundleGameObj, CharacterAttachmentHand hand)
        {
            this.DestroyAttachment(hand);
            if (bundleGameObj != null)
            {
                // The true argument includes renderers on inactive children, so disabled parts of
                // the source still produce holders.
                SkinnedMeshRenderer[] componentsInChildren = bundleGameObj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
                if (componentsInChildren.Length > 0)
                {
                    if (this.debug)
                    {
                        DebugLog.Log(this, "CreateAttachment - Found SMRs: " + componentsInChildren.Length.ToString());
                    }
                    for (int i = 0; i < componentsInChildren.Length; i++)
                    {
                        if (this.debug)
                        {
                            DebugLog.Log(this, "Found SMR, Creating Attachment, SMR: " + componentsInChildren[i].name);
                        }
                        // Each renderer gets a 1-based id; three renderers get ids 1, 2 and 3.
                        this.CreateAttachment(componentsInChildren[i], i + 1, hand);
                    }
                }
                else if (this.debug)
                {
                    DebugLog.LogWarning(this, "No SMRs Found!");
                }
            }
        }

        /// <summary>
        /// Creates one holder under the character at its local origin with no rotation, then hands
        /// the source renderer to a new MeshObject bound to this character's skeleton. Holder and
        /// component go into the Left or Right lists; for any other hand they are created but
        /// tracked in neither list.
        /// </summary>
        private void CreateAttachment(SkinnedMeshRenderer sourceSMR, int smrId, CharacterAttachmentHand hand)
        {
            GameObject obj2 = new GameObject("Attachment");
            obj2.transform.SetParent(this.parent.transform);
            obj2.transform.localPosition = Vector3.zero;
            obj2.transform.localRotation = Quaternion.identity;
            // Layer 2 is set on both the holder and the MeshObject's own mesh GameObject.
            obj2.layer = 2;
            if (hand == CharacterAttachmentHand.Left)
            {
                this.leftHandAttachmentMeshObjects.Add(obj2);
            }
            else if (hand == CharacterAttachmentHand.Right)
            {
                this.rightHandAttachmentMeshObjects.Add(obj2);
            }
            MeshObject item = obj2.AddComponent<MeshObject>();
            item.SetMesh(sourceSMR, obj2, "AttachmentMesh", this.skeleton);
            item.MeshObjGO.layer = 2;
            if (hand == CharacterAttachmentHand.Left)
            {
                this.leftHandAttachmentMeshes.Add(item);
            }
            else if (hand == CharacterAttachmentHand.Right)
            {
                this.rightHandAttachmentMeshes.Add(item);
            }
        }

        /// <summary>
        /// Destroys every mesh object and holder for one hand, then clears its lists, resets its
        /// type to None and clears its visibility flag. Entries that are already destroyed are
        /// skipped by the null checks. Any hand other than Left, None included, takes the
        /// right-hand branch.
        /// </summary>
        public void DestroyAttachment(CharacterAttachmentHand hand)
        {
            if (this.debug)
            {
                DebugLog.Log(this, "Destroy Attachment");
            }
            if (hand == CharacterAttachmentHand.Left)
            {
                foreach (MeshObject obj2 in this.leftHandAttachmentMeshes)
                {
                    if (obj2 != null)
                    {
                        // Each MeshObject's separate mesh GameObject is destroyed here; the
                        // holders are destroyed in the next loop.
                        UnityEngine.Object.Destroy(obj2.GetMeshObj());
                    }
                }
                this.leftHandAttachmentMeshes.Clear();
                foreach (GameObject obj3 in this.leftHandAttachmentMeshObjects)
                {
                    if (obj3 != null)
                    {
                        UnityEngine.Object.Destroy(obj3);
                    }
                }
                this.leftHandAttachmentMeshObjects.Clear();
                this.currentLeftHandAttachmentType = CharacterAttachmentType.None;
                this.isLeftHandVisible = false;
            }
            else
            {
                // Same teardown as the left branch, applied to the right-hand lists and state.
                foreach (MeshObject obj4 in this.rightHandAttachmentMeshes)
                {
                    if (obj4 != null)
                    {
                        UnityEngine.Object.Destroy(obj4.GetMeshObj());
                    }
                }
                this.rightHandAttachmentMeshes.Clear();
                foreach (GameObject obj5 in this.rightHandAttachmentMeshObjects)
                {
                    if (obj5 != null)
                    {
                        UnityEngine.Object.Destroy(obj5);
                    }
                }
                this.rightHandAttachmentMeshObjects.Clear();
                this.currentRightHandAttachmentType = CharacterAttachmentType.None;
                this.isRightHandVisible = false;
            }
        }

        /// <summary>
        /// Registers the console commands only on a development build and only when this
        /// GameObject's XActor is the local player; other actors and release builds register
        /// nothing. Start calls it, so it runs after this component's Awake.
        /// </summary>
        private void InitialiseConCommands()
        {
            XActor componentForType = Opsive.ThirdPersonController.Utility.GetComponentForType<XActor>(base.gameObject);
            if ((Debug.isDebugBuild && (componentForType != null)) && componentForType.isLocalPlayer)
            {
                attachment_change = new CCommand("attachment_change", "Changes attachment for local player", "attachment_change <attachment_type> e.g. attachment_change BeerMug", CCommandFlags.RequireArgs);
                attachment_change.CommandExecuted += new CommandExecuted(this.CCChangeAttachment);
                attachment_right_show = new CCommand("attachment_right_show", "Shows local player right hand attachment", "attachment_right_show e.g. attachment_right_show", CCommandFlags.None);
                attachment_right_show.CommandExecuted += new CommandExecuted(this.CCShowRightAttachment);
                attachment_left_show = new CCommand("attachment_left_show", "Shows local player left hand attachment", "attachment_left_show e.g. attachment_left_show", CCommandFlags.None);
                attachment_left_show.CommandExecuted += new CommandExecuted(this.CCShowLeftAttachment);
                attachment_right_hide = new CCommand("attachment_right_hide", "Hides local player right hand attachment", "attachment_right_hide e.g. attachment_right_hide", CCommandFlags.None);
                attachment_right_hide.CommandExecuted += new CommandExecuted(this.CCHideRightAttachment);
                attachment_left_hide = new CCommand("attachment_left_hide", "Hides local player left hand attachment", "attachment_left_hide e.g. attachment_left_hide", CCommandFlags.None);
                attachment_left_hide.CommandExecuted += new CommandExecuted(this.CCHideLeftAttachment);
            }
        }

        /// <summary>
        /// Forwards to AnimAttachmentShow with the show flag set to false.
        /// </summary>
        private void OnAnimAttachmentHide(string attachmentName)
        {
            if (this.debug)
            {
                DebugLog.Log(this, "OnAnimAttachmentHide: " + attachmentName);
            }
            this.AnimAttachmentShow(attachmentName, false);
        }

        /// <summary>
        /// Forwards to AnimAttachmentShow with the show flag set to true, so the named type is
        /// created fresh and then shown on its hand.
        /// </summary>
        private void OnAnimAttachmentShow(string attachmentName)
        {
            if (this.debug)
            {
                DebugLog.Log(this, "OnAnimAttachmentShow: " + attachmentName);
            }
            this.AnimAttachmentShow(attachmentName, true);
        }

        private void OnAttachmentChange(CharacterAttachmentType attachmentType)
        {
            this.ChangeAttachment(attachmentType);
        }

        private void OnAttachmentShow(bool bShow, CharacterAttachmentHand hand)
        {
            this.ShowAttachment(bShow, hand);
        }

        /// <summary>
        /// Only a true flag clears both hands; false leaves the attachments in place.
        /// </summary>
        private void OnCharacterDestroyed(bool bChange)
        {
            if (bChange)
            {
                this.DestroyAttachment(CharacterAttachmentHand.Left);
                this.DestroyAttachment(CharacterAttachmentHand.Right);
            }
        }

        /// <summary>
        /// Mirrors Awake, so neither the handlers on this GameObject nor the global GameEnd
        /// listener outlive the component. It also unregisters the static console commands.
        /// </summary>
        private void OnDestroy()
        {
            this.UnregisterConCommands();
            EventHandler.UnregisterEvent<bool>(base.gameObject, Events.GetEventIDString(ProjectX.EventSystem.EventID.CharacterDestroyed), new Action<bool>(this.OnCharacterDestroyed));
            EventHandler.UnregisterEvent<CharacterAttachmentType>(base.gameObject, Events.GetEventIDString(ProjectX.EventSystem.EventID.AttachmentChange), new Action<CharacterAttachmentType>(this.OnAttachmentChange));
            EventHandler.UnregisterEvent<bool, CharacterAttachmentHand>(base.gameObject, Events.GetEventIDString(ProjectX.EventSystem.EventID.AttachmentShow), new Action<bool, CharacterAttachmentHand>(this.OnAttachmentShow));
            EventHandler.UnregisterEvent(Events.GetEventIDString(ProjectX.EventSystem.EventID.GameEnd), new Action(this.OnGameEnd));
        }

        /// <summary>
        /// Shows each live mesh on one hand and marks the hand visible. The flag is set even when
        /// the hand has no meshes; None does nothing.
        /// </summary>
        public void Show(CharacterAttachmentHand hand)
        {
            if (hand == CharacterAttachmentHand.Left)
            {
                foreach (MeshObject obj2 in this.leftHandAttachmentMeshes)
                {
                    if (obj2 != null)
                    {
                        obj2.Show();
                    }
                }
                this.isLeftHandVisible = true;
            }
            else if (hand == CharacterAttachmentHand.Right)
            {
                foreach (MeshObject obj3 in this.rightHandAttachmentMeshes)
                {
                    if (obj3 != null)
                    {
                        obj3.Show();
                    }
                }
                this.isRightHandVisible = true;
            }
        }

        /// <summary>
        /// The counterpart of Show, with the same null skipping and handling of None.
        /// </summary>
        public void Hide(CharacterAttachmentHand hand)
        {
            if (hand == CharacterAttachmentHand.Left)
            {
                foreach (MeshObject obj2 in this.leftHandAttachmentMeshes)
                {
                    if (obj2 != null)
                    {
                        obj2.Hide();
                    }
                }
                this.isLeftHandVisible = false;
            }
            else if (hand == CharacterAttachmentHand.Right)
            {
                foreach (MeshObject obj3 in this.rightHandAttachmentMeshes)
                {
                    if (obj3 != null)
                    {
                        obj3.Hide();
                    }
                }
                this.isRightHandVisible = false;
            }
        }

        /// <summary>
        /// Only the stored types are reset; the meshes and visibility flags stay as they are.
        /// </summary>
        private void OnGameEnd()
        {
            this.currentLeftHandAttachmentType = CharacterAttachmentType.None;
            this.currentRightHandAttachmentType = CharacterAttachmentType.None;
        }

        private void Start()
        {
            this.InitialiseConCommands();
        }

        /// <summary>
        /// Unregisters only on a debug build, the only place the commands can exist. The null
        /// checks cover commands that were never created, as on actors that are not the local
        /// player.
        /// </summary>
        private void UnregisterConCommands()
        {
            if (Debug.isDebugBuild)
            {
                if (attachment_change != null)
                {
                    attachment_change.Unregister();
                }
                if (attachment_left_show != null)
                {
                    attachment_left_show.Unregister();
                }
                if (attachment_right_show != null)
                {
                    attachment_right_show.Unregister();
                }
                if (attachment_left_hide != null)
                {
                    attachment_left_hide.Unregister();
                }
                if (attachment_right_hide != null)
                {
                    attachment_right_hide.Unregister();
                }
            }
        }

        /// <summary>
        /// Read-only views of the per-hand state. ChangeAttachment sets the types, Show and Hide
        /// set the flags, and DestroyAttachment and OnGameEnd reset them.
        /// </summary>
        public CharacterAttachmentType CurrentLeftHandAttachmentType
        {
            get
            {
                return this.currentLeftHandAttachmentType;
            }
        }

        public CharacterAttachmentType CurrentRightHandAttachmentType
        {
            get
            {
                return this.currentRightHandAttachmentType;
            }
        }

        public bool IsLeftHandVisible
        {
            get
            {
                return this.isLeftHandVisible;
            }
        }

        public bool IsRightHandVisible
        {
            get
            {
                return this.isRightHandVisible;
            }
        }
    }
}
