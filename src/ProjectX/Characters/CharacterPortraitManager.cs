/*
 * Shows characters as portrait images. Each PortraitIndex slot owns one RenderTexture, Camera and
 * hook GameObject, held in parallel arrays indexed by the enum's int value. Init checks the
 * serialized arrays and position data once in Awake, and only if every check passes does it set
 * setupCorrectly, which almost every method checks before indexing those arrays.
 * SetupPortraitCamera places the slot's hook from the position data plus an optional per-character
 * offset, asks CharacterManager to build the character under a new container, then enables the
 * slot's camera with a rotation chosen by portrait type. FinishedUsingCharacterPortrait, or a
 * Single-mode scene load, destroys the characters and turns cameras off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ProjectX.Utils;
using SELDELOR.Utils;
using SELDELOR.Anim;

namespace ProjectX.Characters {
    using Camera = UnityEngine.Camera;
    public class CharacterPortraitManager : Singleton<CharacterPortraitManager> {

        /// <summary>
        /// Each value names one portrait slot. Its int value indexes renderTextures, cameras,
        /// characterHooks and characterReferences, and Init requires each array to have exactly as
        /// many entries as this enum has names, which is currently one.
        /// </summary>
        public enum PortraitIndex {
            LocalPlayer
        }

        /// <summary>
        /// The int value is used as a list index into positionData.portraitPositions for the hook
        /// position. The camera rotation is instead found by matching each entry's portraitType
        /// field, so both lookups land on the same entry only when the list is ordered by value.
        /// </summary>
        public enum PortraitType {
            FullBody = 0,
            HeadAndShoulders = 1
        }

        /// <summary>
        /// Records what one slot is currently showing. Clear resets the type to None, and
        /// SetupPortraitCamera compares against that type to choose between a skin swap and a full
        /// rebuild.
        /// </summary>
        public class CharacterReference {
            public GameObject characterObject;
            public CharacterType characterType;

            public CharacterReference() { }

            public void Clear() {
                characterObject = null;
                characterType   = CharacterType.None;
            }
        }

        /// <summary>
        /// renderTextures, cameras and characterHooks are parallel arrays with one entry per
        /// PortraitIndex. Init refuses setup if any of them is null, has the wrong length or holds
        /// a null entry.
        /// </summary>
        [SerializeField] private RenderTexture[] renderTextures;
        [SerializeField] private Camera[] cameras;
        [SerializeField] private GameObject[] characterHooks;
        /// <summary>
        /// Must hold exactly one portraitPositions entry per PortraitType and a non-null
        /// characterOffsets list, or Init leaves the manager unusable.
        /// </summary>
        [SerializeField] private CharacterPortraitPositionData positionData;

        /// <summary>
        /// Allocated only by a successful Init, with one reference object per slot, so it stays
        /// null when setup fails.
        /// </summary>
        private CharacterReference[] characterReferences;

        /// <summary>
        /// Becomes true only at the end of Init after every check has passed, and nothing sets it
        /// back to false.
        /// </summary>
        private bool setupCorrectly;

        // ConCommands
        private static CCommand debug_changeportrait;

        /// <summary>
        /// DontDestroyOnLoad keeps this manager alive across scenes. That is why it listens to
        /// sceneLoaded: to drop portraits that belonged to the old scene.
        /// </summary>
        private void Awake() {
            DontDestroyOnLoad(this);
            Init();
            SceneManager.sceneLoaded += OnSceneLoaded;
            InitialiseConCommands();
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            UnregisterConCommands();
        }

        private void InitialiseConCommands() {
            // The console command is created and registered only in debug builds; RequireArgs is
            // passed so it is not run without arguments.
            if (Debug.isDebugBuild) {
                debug_changeportrait = new CCommand("debug_changeportrait", "Sets the given portrait in the CharacterPortraitManager to display a character with the given values", "debug_changeportrait <PortraitIndex> <CharacterType> <PortraitType>", CCommandFlags.RequireArgs);
                debug_changeportrait.CommandExecuted += CCChangePortrait;
            }
        }

        private void UnregisterConCommands() {
            // The null check also covers the case where InitialiseConCommands never created the
            // command.
            if (Debug.isDebugBuild && debug_changeportrait != null) {
                debug_changeportrait.Unregister();
            }
        }

        /// <summary>
        /// Parses the three arguments in order and returns false at the first one that fails,
        /// logging which one. On success it builds the portrait with skin index 0 and returns true.
        /// </summary>
        private bool CCChangePortrait(string[] args) {
            if (args.Length != 3) {
                UConsole.LogErr("Exactly 3 arguments must be given.");
                return false;
            }

            PortraitIndex index;
            CharacterType characterType;
            PortraitType portraitType;

            try {
                // Enum.Parse accepts a name or a number, so the IsDefined check is needed. For
                // example, "LocalPlayer" or "0" give LocalPlayer, "1" parses to an undefined value
                // that IsDefined rejects, and "Foo" throws and is caught below.
                index = (PortraitIndex) System.Enum.Parse(typeof(PortraitIndex), args[0]);
                if (!System.Enum.IsDefined(typeof(PortraitIndex), index)) {
                    UConsole.LogErr("Portrait index given is not within the bounds of PortraitIndex.");
                    return false;
                }
            } catch {
                UConsole.LogErr("Failed to parse the first argument as a PortraitIndex.");
                return false;
            }

            try {
                characterType = (CharacterType) System.Enum.Parse(typeof(CharacterType), args[1]);
                if (!System.Enum.IsDefined(typeof(CharacterType), characterType)) {
                    UConsole.LogErr("Character type given is not within the bounds of CharacterType.");
                    return false;
                }
            } catch {
                UConsole.LogErr("Failed to parse the second argument as a CharacterType.");
                return false;
            }

            try {
                portraitType = (PortraitType) System.Enum.Parse(typeof(PortraitType), args[2]);
                if (!System.Enum.IsDefined(typeof(PortraitType), portraitType)) {
                    UConsole.LogErr("Portrait type given is not within the bounds of portraitType.");
                    return false;
                }
            } catch {
                UConsole.LogErr("Failed to parse the third argument as a portraitType.");
                return false;
            }

            UConsole.Log("CharacterPortraitManager - setting up new portrait with values given.");
            // The command has no skin argument, so skin index 0 is always used here.
            SetupPortraitCamera(index, characterType, 0, portraitType);
            return true;
        }

        private void Init() {
            // The slot count comes from the enum itself, so adding a PortraitIndex value raises
            // the required length of all three arrays.
            int numberOfPortraits = System.Enum.GetNames(typeof(PortraitIndex)).Length;
            // Ensure the component is setup correctly
            if (renderTextures == null || characterHooks == null || cameras == null) {
                DebugLog.LogError(this, "CharacterPortraitManager - renderTextures, cameras, or characterHooks array is null.");
                return;
            }

            // An exact match is required, so extra entries fail setup just as missing ones do.
            if (renderTextures.Length != numberOfPortraits || characterHooks.Length != numberOfPortraits || cameras.Length != numberOfPortraits) {
                DebugLog.LogError(this, "CharacterPortraitManager - RenderTextures, Cameras, or hook points not setup correctly; not enough for the number of different portraits (requires " + numberOfPortraits + ").");
                return;
            }

            foreach (RenderTexture texture in renderTextures) {
                if (texture == null) {
                    DebugLog.LogError(this, "CharacterPortraitManager - renderTextures contains null entries.");
                    return;
                }
            }

            foreach (GameObject hookPos in characterHooks) {
                if (hookPos == null) {
                    DebugLog.LogError(this, "CharacterPortraitManager - characterHooks contains null entries.");
                    return;
                }
            }

            foreach (Camera camera in cameras) {
                if (camera == null) {
                    DebugLog.LogError(this, "CharacterPortraitManager - cameras contains null entries.");
                    return;
                }
            }

            if (positionData == null) {
                DebugLog.LogError(this, "CharacterPortraitManager - positionData is null.");
                return;
            }

            // The count must equal the number of PortraitType values (two) because
            // SetupPortraitCamera indexes this list directly by (int)portraitType.
            if (positionData.portraitPositions == null || positionData.portraitPositions.Count != System.Enum.GetValues(typeof(PortraitType)).Length) {
                DebugLog.LogError(this, "CharacterPortraitManager - portraitPositions data is null or not correct; cannot setup manager.");
                return;
            }

            if (positionData.characterOffsets == null) {
                DebugLog.LogError(this, "CharacterPortraitManager - characterOffsets data is null; cannot setup manager.");
                return;
            }

            // Allocated only after every check passes, so a failed Init leaves characterReferences
            // null.
            characterReferences = new CharacterReference[numberOfPortraits];
            for (int i = 0; i < numberOfPortraits; i++) {
                characterReferences[i] = new CharacterReference();
            }

            setupCorrectly = true;

            // This must come after setupCorrectly is set, because TurnOffAllCameras checks the
            // flag and would otherwise only log an error.
            TurnOffAllCameras();
        }

        /// <summary>
        /// Only Single loads clear the portraits; Additive loads keep whatever is currently shown.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode sceneMode) {
            if (sceneMode == LoadSceneMode.Single) {
                StopShowingCharacters();
            }
        }

        internal void StopShowingCharacters() {
            ClearAllCharacters();
            TurnOffAllCameras();
        }

        /// <summary>
        /// Returns the texture a slot's camera renders into, or null with an error logged if setup
        /// failed or the index is undefined.
        /// </summary>
        public RenderTexture GetRenderTexture(PortraitIndex index) {
            if (setupCorrectly) {
                if (System.Enum.IsDefined(typeof(PortraitIndex), index)) {
                    return renderTextures[(int)index];
                } else {
                    DebugLog.LogError(this, "CharacterPortraitManager - Given PortraitIndex (" + (int)index + ") is not valid; cannot get RenderTexture.");
                    return null;
                }
            } else {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot get RenderTexture.");
                return null;
            }
        }

        /// <summary>
        /// Takes a raw int and bounds-checks it itself, so it never throws, even when setup failed.
        /// A destroyed Unity object compares equal to null, so a destroyed character also reports
        /// false.
        /// </summary>
        internal bool CharacterExists(int index) {
            if (characterReferences == null) {
                return false;
            }

            if (index < 0 || index >= characterReferences.Length) {
                return false;
            }

            if (characterReferences[index] == null) {
                return false;
            }

            return characterReferences[index].characterObject != null;
        }

        /// <summary>
        /// Validates the setup flag and all three enums before touching the arrays. It then reuses,
        /// rebuilds or creates the slot's character, positions its hook and enables the slot's
        /// camera.
        /// </summary>
        public void SetupPortraitCamera(PortraitIndex index, CharacterType characterType, int skinIdx, PortraitType portraitType) {
            // Ensure the component is setup correctly
            if (!setupCorrectly) {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot setup character portrait.");
                return;
            }

            // Check given params
            if (!System.Enum.IsDefined(typeof(PortraitIndex), index)) {
                DebugLog.LogError(this, "CharacterPortraitManager - Given PortraitIndex (" + (int)index + ") is not valid; cannot setup character portrait.");
                return;
            }

            if (!System.Enum.IsDefined(typeof(CharacterType), characterType)) {
                DebugLog.LogError(this, "CharacterPortraitManager - Given CharacterType (" + (int)characterType + ") is not valid; cannot setup character portrait.");
                return;
            }

            if (!System.Enum.IsDefined(typeof(PortraitType), portraitType)) {
                DebugLog.LogError(this, "CharacterPortraitManager - Given PortraitType (" + (int)portraitType + ") is not valid; cannot setup character portrait.");
                return;
            }

            // Check if the character in this index is already setup
            if (characterReferences[(int)index] != null) {
                // When the type is unchanged, only the skin on the existing object is replaced.
                // The hook position, camera state and rotation are left exactly as they were.
                if (characterReferences[(int)index].characterType == characterType) { // If we are wanting the same type, then just swap out the skin
                    CharacterManager.Instance.ReplaceCharacterSkin(characterReferences[(int)index].characterObject, characterType, skinIdx);
                    return;
                }

                // Otherwise destroy the old character to create a new one
                ClearCharacter(index);
            }

            // Set up the camera's initial position based on the hook position and an character offset if it exists
            Vector3 hookPos = positionData.portraitPositions[(int)portraitType].hookPosition;
            // Only the first offset entry for this character type is used. For example, a
            // hookPosition of (0,1,2) with an offset of (0,0.5,0) gives (0,1.5,2); with no
            // matching entry the base position is kept.
            int charTypeDataIdx = positionData.characterOffsets.FindIndex(x => x.characterType == characterType);
            if (charTypeDataIdx >= 0) {
                hookPos += positionData.characterOffsets[charTypeDataIdx].offsetPosition;
            }

            characterHooks[(int)index].transform.localPosition = hookPos;

            // Setup a container for the character
            characterReferences[(int)index].characterObject = new GameObject("Character");
            characterReferences[(int)index].characterObject.transform.SetParent(characterHooks[(int)index].transform);
            characterReferences[(int)index].characterType = characterType;
            characterReferences[(int)index].characterObject.ResetLocalTransform();

            // Create the character object within the container
            CharacterManager.Instance.CreateCharacter(characterType, skinIdx, characterReferences[(int)index].characterObject, false, true, false, false);

            // Turn on the camera to show the rendered image
            SetCameraEnabled(cameras[(int)index], true, portraitType);

            // The AnimRef component found among the container's children is taken as the created
            // model. Its whole hierarchy is moved to the "Player" layer.
            AnimRef animRef = characterReferences[(int)index].characterObject.GetComponentInChildren<AnimRef>();
            if (animRef == null) {
                DebugLog.LogError(this, "CharacterPortraitManager - Could not get a reference to the created character; cannot edit, nor remove the created character.");
                return;
            }

            animRef.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Player"));
            animRef.gameObject.ResetLocalTransform();
        }

        /// <summary>
        /// Ends one slot's use by destroying its character and disabling its camera; the
        /// RenderTexture itself is kept.
        /// </summary>
        public void FinishedUsingCharacterPortrait(PortraitIndex index) {
            // Ensure the component is setup correctly
            if (!setupCorrectly) {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot finish using a character portrait.");
                return;
            }

            // Check given params
            if (!System.Enum.IsDefined(typeof(PortraitIndex), index)) {
                DebugLog.LogError(this, "CharacterPortraitManager - Given PortraitIndex (" + (int)index + ") is not valid; cannot finish using a character portrait.");
                return;
            }

            ClearCharacter(index);
            SetCameraEnabled(cameras[(int)index], false);
        }

        /// <summary>
        /// Iterates the defined enum values rather than the array length, so each slot is cleared
        /// exactly once.
        /// </summary>
        private void ClearAllCharacters() {
            // Ensure the component is setup correctly
            if (!setupCorrectly) {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot clear all character portraits.");
                return;
            }

            PortraitIndex[] allIndices = (PortraitIndex[])System.Enum.GetValues(typeof(PortraitIndex));
            foreach (PortraitIndex index in allIndices) {
                ClearCharacter(index);
            }
        }

        /// <summary>
        /// Object.Destroy only takes effect at the end of the frame, but Clear drops the reference
        /// at once, so the slot is treated as empty immediately.
        /// </summary>
        private void ClearCharacter(PortraitIndex index) {
            // Ensure the component is setup correctly
            if (!setupCorrectly) {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot clear character portrait.");
                return;
            }

            if (characterReferences[(int)index] != null) {
                Object.Destroy(characterReferences[(int)index].characterObject);
                characterReferences[(int)index].Clear();
            }
        }

        private void TurnOffAllCameras() {
            // Ensure the component is setup correctly
            if (!setupCorrectly) {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot turn off all cameras.");
                return;
            }

            foreach (Camera cam in cameras) {
                SetCameraEnabled(cam, false);
            }
        }

        /// <summary>
        /// Enables or disables a camera by slot. portraitType only matters when enabling, where it
        /// chooses the camera rotation.
        /// </summary>
        private void SetCameraEnabled(PortraitIndex index, bool setEnabled, PortraitType portraitType = PortraitType.FullBody) {
            // Ensure the component is setup correctly
            if (!setupCorrectly) {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot set camera enabled state.");
                return;
            }

            // Check given params
            if (!System.Enum.IsDefined(typeof(PortraitIndex), index)) {
                DebugLog.LogError(this, "CharacterPortraitManager - Given PortraitIndex (" + (int)index + ") is not valid; cannot set camera enabled state.");
                return;
            }

            SetCameraEnabled(cameras[(int)index], setEnabled, portraitType);
        }

        private void SetCameraEnabled(Camera camera, bool setEnabled, PortraitType portraitType = PortraitType.FullBody) {
            // Ensure the component is setup correctly
            if (!setupCorrectly) {
                DebugLog.LogError(this, "CharacterPortraitManager - Not setup correctly; cannot set camera enabled state.");
                return;
            }

            if (camera != null) {
                camera.enabled = setEnabled;
                if (setEnabled) {
                    // The rotation is looked up by each entry's portraitType field and applied as
                    // Euler angles; a value of (10,180,0), for example, becomes
                    // Quaternion.Euler(10,180,0). If no entry matches, the camera keeps its
                    // previous rotation.
                    int index = positionData.portraitPositions.FindIndex(x => x.portraitType == portraitType);
                    if (index >= 0) {
                        camera.transform.rotation = Quaternion.Euler(positionData.portraitPositions[index].cameraRotation);
                    }
                }
            } else {
                DebugLog.LogError(this, "CharacterPortraitManager - Given camera is null; cannot set camera enabled state.");
            }
        }
    }
}
