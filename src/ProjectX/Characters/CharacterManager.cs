namespace ProjectX.Characters
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using Opsive.ThirdPersonController;
    using Weapons;
    #if STEAM_SDK
    using BG.Steam.ThirdParty.Steamworks;
    #endif

    public class CharacterManager : SELDELOR.Utils.Singleton<CharacterManager>
    {
        public bool debug = false;        
        [Tooltip("Reference to Scriptable Object containing all data for Characters in game.")]
        [SerializeField]
        private CharactersData charactersData;
        [SerializeField]
        private RuntimeAnimatorController PlayerAnimControllerMale;
        [SerializeField]
        private RuntimeAnimatorController PlayerAnimControllerMaleSmall;
        [SerializeField]
        private RuntimeAnimatorController PlayerAnimControllerFemale;
        [SerializeField]
        private RuntimeAnimatorController PlayerAnimControllerFemaleSkirt;
        [SerializeField]
        private RuntimeAnimatorController GuardAnimControllerMale;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerAdmiral;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerAssassin;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerBrute;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerDodger;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerDoxy;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerDuchess;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerPrince;
        [SerializeField]
        private RuntimeAnimatorController UIAnimControllerTracker;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerAdmiral;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerAssassin;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerBrute;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerDodger;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerDoxy;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerDuchess;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerPrince;
        [SerializeField]
        private RuntimeAnimatorController EndGameAnimControllerTracker;
        [SerializeField]
        private GameObject guardNPCPrefab;
        [SerializeField]
        private GameObject npcPrefab;
        [SerializeField]
        private GameObject botPrefab;
        [SerializeField]
        private bool allSkinsUnlocked;

        private Dictionary<CharacterType, GameObject> characterObjects = new Dictionary<CharacterType, GameObject>();
        private Dictionary<CharacterAttachmentType, GameObject> attachmentObjects = new Dictionary<CharacterAttachmentType, GameObject>();
        private Dictionary<CharacterType, CharacterSkins> characterSkins = new Dictionary<CharacterType, CharacterSkins>();
        private int numCharactersToLoad = 0;
        private int numCharactersLoaded = 0;
        private int numAttachmentsToLoad = 0;
        private int numAttachmentsLoaded = 0;
        private int numMaterialsToLoad = 0;
        private int numMaterialsLoaded = 0;
        private static string AssetBundleID = "BG.AssetBundles/Characters/Windows/";

        // Console Commands
        private static CCommand char_loading_debug;
        private static CCommand unlock_all_skins;


        //
        // Private Instance Variables
        //
        private bool loadedCharacters = false;
        private bool loadedAttachments = false;
        private bool loadedMaterials = false;
        private CharacterType randomMenuCharacterType = CharacterType.None;
        private int randomMenuCharacterSkin = 0;


        //
        // Properties
        //
        public GameObject GuardNPCPrefab
        {
            get
            {
                return this.guardNPCPrefab;
            }
        }
        public GameObject NPCPrefab
        {
            get
            {
                return this.npcPrefab;
            }
        }
        public GameObject BotPrefab
        {
            get
            {
                return this.botPrefab;
            }
        }
        public bool AllSkinsUnlocked
        {
            get
            {
                return this.allSkinsUnlocked;
            }
        }
        public bool LoadedCharacters
        {
            get
            {
                return this.loadedCharacters;
            }
        }
        public bool LoadedAttachments
        {
            get
            {
                return this.loadedAttachments;
            }
        }
        public bool LoadedMaterials
        {
            get
            {
                return this.loadedMaterials;
            }
        }
        public CharacterType RandomMenuCharacterType
        {
            get
            {
                return this.randomMenuCharacterType;
            }
            set
            {
                this.randomMenuCharacterType = value;
            }
        }
        public int RandomMenuCharacterSkin
        {
            get
            {
                return this.randomMenuCharacterSkin;
            }
            set
            {
                this.randomMenuCharacterSkin = value;
            }
        }

        //
        // MonoBehaviour Methods
        //
        protected void Awake()
        {
            DontDestroyOnLoad(this);

            EventHandler.RegisterEvent<string, string, System.Type>(EventSystem.Events.GetEventIDString(EventSystem.EventID.AssetBundleLoaded), OnAssetBundleLoaded);
            EventHandler.RegisterEvent<string, string>(EventSystem.Events.GetEventIDString(EventSystem.EventID.ManifestAssetBundleLoaded), OnManifestAssetBundleLoaded);
        }

        private void Start()
        {
            Initialise();
        }

        private void Initialise()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "CharacterManager - Init");

            // Asset Bundle Manager - setup access to the assets
            InitializeSourceURL();

            SELDELOR.Tools.AssetBundles.AssetBundleManager.AddManifestToLoad(AssetBundleID);
            SELDELOR.Tools.AssetBundles.AssetBundleManager.LoadNextManifest();
        }

        private void InitializeSourceURL()
        {
            string assetBundleDirectory = "/" + AssetBundleID;

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("AB Path: {0}", assetBundleDirectory));

            // Set source URL for AssetBundles
            SELDELOR.Tools.AssetBundles.AssetBundleManager.SetSourceAssetBundleDirectory(assetBundleDirectory, AssetBundleID);
        }

        private string GetCharacterAssetBundle(CharacterType characterType)
        {
            string assetBundleName = string.Empty;

            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (data.CharacterType == characterType)
                {
                    assetBundleName = data.AssetBundleName;
                    break;
                }
            }

            if (string.IsNullOrEmpty(assetBundleName))
            {
                Debug.LogErrorFormat("Character Asset Bundle Not Found for Character: {0}", characterType.ToString());
            }

            return assetBundleName;
        }

        private string GetCharacterAssetName(CharacterType characterType)
        {
            string assetName = string.Empty;

            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (data.CharacterType == characterType)
                {
                    assetName = data.AssetName;
                    break;
                }
            }

            if (string.IsNullOrEmpty(assetName))
            {
                Debug.LogErrorFormat("Character Asset Name Not Found for Character: {0}", characterType.ToString());
            }

            return assetName;
        }

        private void OnManifestAssetBundleLoaded(string assetBundleName, string assetBundleID)
        {
            if (assetBundleID.Equals(AssetBundleID))
            {
                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, "CharacterManager - Loaded Characters Manifest");

                LoadCharacters();
            }
        }

        private void OnAssetBundleLoaded(string assetBundleName, string assetBundleID, System.Type assetBundleType)
        {
            if (assetBundleID.Equals(AssetBundleID))
            {
                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("CharacterManager - Loaded Characters AB - Name: {0}, ID: {1}, Type: {2}", assetBundleName, assetBundleID, assetBundleType));
            }
        }

        private void LoadCharacter(CharacterType charType, string characterAssetBundle, string characterAssetName)
        {
            if(debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Loading Character: {0}, name: {1}" , charType.ToString(), characterAssetName));

            StartCoroutine(LoadCharacterAsync(charType, characterAssetBundle, characterAssetName));
        }

        private IEnumerator LoadCharacterAsync(CharacterType charType, string assetBundleName, string assetName)
        {
            float sTime = Time.realtimeSinceStartup;

            var request = SELDELOR.Tools.AssetBundles.AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject), AssetBundleID);
            if (request == null)
            {
                yield break;
            }

            yield return StartCoroutine(request);

            GameObject assetObj = request.GetAsset<GameObject>();
            if (assetObj != null)
            {
                if (!characterObjects.ContainsKey(charType))
                {
	                characterObjects.Add(charType, assetObj);
                } 
                else
                {
                    Debug.LogErrorFormat("Character Already Added: {0}", charType);
                }
            }

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("{0} {1} loaded successfully in {2} seconds", assetName, assetObj == null ? " was not" : " was", (Time.realtimeSinceStartup - sTime)));

            numCharactersLoaded++;

            if (debug)
                Debug.LogFormat("numCharactersToLoad = {0} : numCharactersLoaded val = {1}", numCharactersToLoad, numCharactersLoaded);

            if (numCharactersLoaded == numCharactersToLoad)
            {
                CharactersLoaded();
            }

        }

        private void LoadCharacters()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "Loading Characters ...");

            StartCoroutine(LoadCharactersAsync(0.1f));
        }

        private void CharactersLoaded()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "All characters loaded");
            LoadCharacterMaterials();
        }

        private IEnumerator LoadCharactersAsync(float waitTime)
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharactersAsync - Waiting for {0} secs ...", waitTime));

            yield return new WaitForSeconds(waitTime);

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "LoadCharactersAsync - Done");

            numCharactersToLoad = 0;

            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (!data.Disabled)
                {
                    numCharactersToLoad++;
                }
            }

            if (debug)
                Debug.LogFormat("numCharactersToLoad = {0}", numCharactersToLoad);

            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (!data.Disabled)
                {
                    LoadCharacter(data.CharacterType, data.AssetBundleName, data.AssetName);
                }
            }
        }


        public GameObject GetCharacterObject(CharacterType characterType)
        {
            if (characterObjects.ContainsKey(characterType))
            {
                return characterObjects[characterType];
            }
            else
            {
                Debug.LogErrorFormat("Character Object Not Found: {0}", characterType.ToString());
                return null;
            }
        }

        public GameObject GetRandomPlayerCharacterObject(out CharacterType characterType)
        {
            characterType = GetRandomCharacterType();
            return GetCharacterObject(characterType);
        }

        public CharacterType GetRandomCharacterType()
        {
            List<CharacterType> availableCharTypes = GetAvailableCharacterTypes();

            int index = Random.Range(0, availableCharTypes.Count);

            return availableCharTypes[index];
        }

        public List<CharacterType> GetAvailableCharacterTypes()
        {
            List<CharacterType> availableCharTypes = new List<CharacterType>();

            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (!data.Disabled && !data.IsNPC)
                {
                    availableCharTypes.Add(data.CharacterType);
                }
            }

            return availableCharTypes;
        }

        public bool CreateRandomPlayerCharacter(GameObject playerObj, out CharacterType characterType, out int skinIdx)
        {
            GameObject playerBodyPrefab = GetRandomPlayerCharacterObject(out characterType);
            skinIdx = GetRandomCharacterSkin(characterType);

            if (playerBodyPrefab == null)
            {
                Debug.LogErrorFormat("Failed to get random player body prefab.");
                return false;
            }

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Creating Random Character: {0} for Player: {1}", characterType.ToString(), playerObj.name));
            return CreateCharacter(characterType, skinIdx, playerObj, playerBodyPrefab);
        }

        public bool CreateCharacter(CharacterType characterType, int skinIdx, GameObject characterObj,
            bool bChange = false, bool isLobbyCharacter = false, bool isEndGameCharacter = false, bool forceShow = false)
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Creating Character - Type: {0} for Player: {1}, Force Show: {2}", characterType.ToString(), characterObj.name, forceShow));

            GameObject playerBodyPrefab = GetCharacterObject(characterType);

            if (playerBodyPrefab == null)
            {
                Debug.LogErrorFormat("Failed to get character body prefab for {0}.", characterType.ToString());
                return false;
            }

            return CreateCharacter(characterType, skinIdx, characterObj, playerBodyPrefab, bChange, isLobbyCharacter, isEndGameCharacter, forceShow);
        }

        private bool CreateCharacter(CharacterType characterType, int skinIdx, GameObject playerObj, GameObject playerBodyPrefab,
            bool bChange = false, bool isLobbyCharacter = false, bool isEndGameCharacter = false, bool forceShow = false)
        {
            DestroyCharacter(playerObj, bChange);

            GameObject newBodyObj = Instantiate(playerBodyPrefab) as GameObject;

            ReplaceCharacterSkin(newBodyObj, characterType, skinIdx);

            SELDELOR.Anim.AnimRef animRef = newBodyObj.GetComponent<SELDELOR.Anim.AnimRef>();
            if (animRef == null)
            {
                Debug.LogErrorFormat("Missing AnimRef Component. Disconnecting.");
                return false;
            }

            // parent randomly generated body to player
            newBodyObj.transform.parent = playerObj.transform;
            newBodyObj.transform.localPosition = Vector3.zero;
            newBodyObj.transform.localRotation = Quaternion.identity;

            Animator pAnim = playerObj.GetComponent<Animator>();
            if (pAnim == null)
            {
                pAnim = playerObj.AddComponent<Animator>();
            }

            if (pAnim != null)
            {
                // Assign the correct Animator Controller

                if (isLobbyCharacter)
                {
                    // Assign the specific UI Anim Controller based on the character type
                    switch (characterType)
                    {
                        case CharacterType.Admiral:
                            pAnim.runtimeAnimatorController = UIAnimControllerAdmiral;
                            break;
                        case CharacterType.Assassin:
                            pAnim.runtimeAnimatorController = UIAnimControllerAssassin;
                            break;
                        case CharacterType.Brute:
                            pAnim.runtimeAnimatorController = UIAnimControllerBrute;
                            break;
                        case CharacterType.Dodger:
                            pAnim.runtimeAnimatorController = UIAnimControllerDodger;
                            break;
                        case CharacterType.Doxy:
                            pAnim.runtimeAnimatorController = UIAnimControllerDoxy;
                            break;
                        case CharacterType.Duchess:
                            pAnim.runtimeAnimatorController = UIAnimControllerDuchess;
                            break;
                        case CharacterType.Prince:
                            pAnim.runtimeAnimatorController = UIAnimControllerPrince;
                            break;
                        case CharacterType.Tracker:
                            pAnim.runtimeAnimatorController = UIAnimControllerTracker;
                            break;
                    }
                }
                else if (isEndGameCharacter)
                {
                    // Assign the specific End Game Anim Controller based on the character type
                    switch (characterType)
                    {
                        case CharacterType.Admiral:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerAdmiral;
                            break;
                        case CharacterType.Assassin:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerAssassin;
                            break;
                        case CharacterType.Brute:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerBrute;
                            break;
                        case CharacterType.Dodger:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerDodger;
                            break;
                        case CharacterType.Doxy:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerDoxy;
                            break;
                        case CharacterType.Duchess:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerDuchess;
                            break;
                        case CharacterType.Prince:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerPrince;
                            break;
                        case CharacterType.Tracker:
                            pAnim.runtimeAnimatorController = EndGameAnimControllerTracker;
                            break;
                    }
                }
                else
                {
                    if (debug)
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("Fixing Animator for Player Character: {0}", playerObj.name));

                    SELDELOR.Anim.CharacterAnimType animType = animRef.animType;

                    switch (animType)
                    {
                        case SELDELOR.Anim.CharacterAnimType.PLAYER_ANIM_TYPE_MALE:
                            pAnim.runtimeAnimatorController = PlayerAnimControllerMale;
                            break;
                        case SELDELOR.Anim.CharacterAnimType.PLAYER_ANIM_TYPE_MALE_SMALL:
                            pAnim.runtimeAnimatorController = PlayerAnimControllerMaleSmall;
                            break;
                        case SELDELOR.Anim.CharacterAnimType.PLAYER_ANIM_TYPE_FEMALE:
                            pAnim.runtimeAnimatorController = PlayerAnimControllerFemale;
                            break;
                        case SELDELOR.Anim.CharacterAnimType.PLAYER_ANIM_TYPE_FEMALE_SKIRT:
                            pAnim.runtimeAnimatorController = PlayerAnimControllerFemaleSkirt;
                            break;
                        case SELDELOR.Anim.CharacterAnimType.GUARD_ANIM_TYPE_MALE:
                            pAnim.runtimeAnimatorController = GuardAnimControllerMale;
                            break;
                    }

                    if (pAnim.runtimeAnimatorController == null)
                    {
                        Debug.LogErrorFormat("Anim Controller for Player Type: {0} is Invalid!!", animType.ToString());
                    }
                }

                // Set the common anim Props
                pAnim.avatar = animRef.avatar;
                pAnim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                pAnim.updateMode = AnimatorUpdateMode.Normal;
            }
            else
            {
                Debug.LogWarningFormat("Can't find Animator Component on Player Prefab: {0}", playerObj.name);
            }

            // this must be set AFTER body instantiation in order for the SMRs to have been added to the SkinnedMeshRenderers list!
            BaseCharacter playerBase = playerObj.GetComponentForType<BaseCharacter>();
            if (playerBase != null)
            {
                playerBase.BodyObj = newBodyObj.gameObject;

                // Get rid of the AnimRef to avoid the ABs holding onto the AnimRefs (that govern other ABs)
                GameObject.Destroy(animRef);
            }

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Character Created - Type: {0} for Player: {1}, Force Show: {2}", characterType.ToString(), playerObj.name, forceShow));
            EventHandler.ExecuteEvent(playerObj, EventSystem.Events.GetEventIDString(EventSystem.EventID.CharacterCreated), bChange, forceShow);

            return true;
        }

        public void DestroyCharacter(GameObject playerObj, bool bChange = false)
        {
            BaseCharacter playerBase = playerObj.GetComponentForType<BaseCharacter>();
            if (playerBase != null && playerBase.BodyObj != null)
            {
                EventHandler.ExecuteEvent(playerObj, EventSystem.Events.GetEventIDString(EventSystem.EventID.CharacterPreDestroy));
                GameObject.Destroy(playerBase.BodyObj);
                EventHandler.ExecuteEvent<bool>(playerObj, EventSystem.Events.GetEventIDString(EventSystem.EventID.CharacterDestroyed), bChange);
            }
        }

        public WeaponType GetDefaultWeapon(CharacterType charType, WeaponSet weaponSet)
        {
            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (data.CharacterType == charType)
                {
                    for (int j = 0; j < data.DefaultWeapons.Length; j++)
                    {
                        DefaultWeapon defWep = data.DefaultWeapons[j];
                        if (defWep.weaponSet == weaponSet)
                        {
                            return defWep.weaponType;
                        }
                    }
                }
            }

            return WeaponType.None;
        }

        public bool IsPlayer(CharacterType charType)
        {
            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (charType == data.CharacterType && !data.IsNPC)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsNPC(CharacterType charType)
        {
            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (charType == data.CharacterType && data.IsNPC)
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsCharacterEnabled(CharacterType characterType)
        {
            bool bCharInArray = false;

            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                if (charactersData.characterData[i].CharacterType == characterType)
                {
                    bCharInArray = true;

                    if (charactersData.characterData[i].Disabled)
                        return false;
                    else
                        break;
                }
            }

            if(!bCharInArray)
                return false;

            return true;
        }

        public CharacterSkinData GetSkinDataFromLoadout(CharacterType characterType, int loadoutIndex)
        {
            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (data != null)
                {
                    if (data.CharacterType == characterType)
                    {
                        for (int j = 0; j < data.CharacterSkins.Length; j++)
                        {
                            if (loadoutIndex == data.CharacterSkins[j].LoadoutIndex - 1)
                                return data.CharacterSkins[j];
                        }
                    }
                }
            }

            return null;
        }

        public CharacterSkinData GetSkinData(CharacterType characterType, int skinIndex)
        {
            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (data != null)
                {
                    if (data.CharacterType == characterType)
                    {
                        for (int j = 0; j < data.CharacterSkins.Length; j++)
                        {
                            if (skinIndex == data.CharacterSkins[j].SkinIndex - 1)
                                return data.CharacterSkins[j];
                        }
                    }
                }
            }

            return null;
        }

        public List<CharacterSkinData> GetAvailableCharacterSkins(CharacterType characterType)
        {
            List<CharacterSkinData> availSkins = new List<CharacterSkinData>();

            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                CharacterData data = charactersData.characterData[i];
                if (data != null)
                {
                    if (data.CharacterType == characterType)
                    {
                        for (int j = 0; j < data.CharacterSkins.Length; j++)
                        {
                            if (AllSkinsUnlocked || !data.CharacterSkins[j].Disabled)
                            {
                                availSkins.Add(data.CharacterSkins[j]);
                            }
                        }
                    }
                }
            }

            return availSkins;
        }

        public SkinState GetSkinState(CharacterSkinData skinData)
        {
            if (AllSkinsUnlocked)
            {
                return SkinState.Available;
            }

            if (skinData != null)
            {
                if (!skinData.Disabled)
                {
                    if (skinData.UnlockType == SkinUnlockType.Achievement)
                    {
                        if (SELDELOR.Utils.Singleton<BrareBex.Achievements.AchievementsManager>.Instance.IsUnlocked(skinData.AchievementType))
                        {
                            if (debug)
                                SELDELOR.Utils.DebugLog.Log(this, string.Format("IsSkinAvailable - Skin {0} unlock is Achievement and Achievement {1} is unlocked, Tag: {2}", skinData.SkinIndex, skinData.AchievementType.ToString(), skinData.TagName));
                            return SkinState.Unlocked;
                        }
                        else
                        {
                            if (debug)
                                SELDELOR.Utils.DebugLog.Log(this, string.Format("IsSkinAvailable - Skin {0} unlock is Achievement but Achievement {1} is not unlocked, Tag: {2}", skinData.SkinIndex, skinData.AchievementType.ToString(), skinData.TagName));
                            return SkinState.Locked;
                        }
                    }
                    else if (skinData.UnlockType == SkinUnlockType.DLC_Deluxe)
                    {
                        #if STEAM_SDK
                        if (SteamManager.Instance.HasDeluxeDLC())
                        {
                            if (debug)
                                SELDELOR.Utils.DebugLog.Log(this, string.Format("IsSkinAvailable - Skin {0} is Deluxe DLC and DLC is unlocked, Tag: {1}", skinData.SkinIndex, skinData.TagName));
                            return SkinState.Unlocked;
                        }
                        else
                        {
                            if (debug)
                                SELDELOR.Utils.DebugLog.Log(this, string.Format("IsSkinAvailable - Skin {0} is Deluxe DLC but DLC is not unlocked, Tag: {1}", skinData.SkinIndex, skinData.TagName));
                            return SkinState.Locked;
                        }
                        #else
                        return SkinState.None;
                        #endif
                    }
                    else if (skinData.UnlockType == SkinUnlockType.None)
                    {
                        if (debug)
                            SELDELOR.Utils.DebugLog.Log(this, string.Format("IsSkinAvailable - Skin {0} is available, Tag: {1}", skinData.SkinIndex, skinData.TagName));
                        return SkinState.Available;
                    }
                    else
                    {
                        SELDELOR.Utils.DebugLog.LogError(this, string.Format("IsSkinAvailable - Unlock Type is Invalid: {0}", skinData.UnlockType.ToString()));
                    }
                }
                else
                {
                    if (debug)
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("IsSkinAvailable - Skin {0} is Disabled, Tag: {1}", skinData.SkinIndex, skinData.TagName));
                    return SkinState.Disabled;
                }
            }
            else
            {
                SELDELOR.Utils.DebugLog.LogError(this, "IsSkinAvailable - Skin Data is NULL!");
            }

            return SkinState.None;
        }

        public int GetNumberOfCharacterSkins(CharacterType characterType)
        {
            List<CharacterSkinData> availSkins = GetAvailableCharacterSkins(characterType);

            return availSkins.Count;
        }

        public int GetRandomCharacterSkin(CharacterType characterType)
        {
            List<CharacterSkinData> availSkins = GetAvailableCharacterSkins(characterType);

            int skinIdx = Random.Range(0, availSkins.Count);

            return availSkins[skinIdx].SkinIndex - 1;
        }

        public int ReplaceCharacterSkinRandom(GameObject characterBodyObject, CharacterType characterType)
        {
            if (characterSkins[characterType].skins.Length == 0)
                return -1;

            if (characterBodyObject == null)
            {
                Debug.LogError("CharacterManager::ReplaceCharacterSkinRandom - null characterBodyObject supplied!");
                return -1;
            }

            int skinIdx = Random.Range(0, characterSkins[characterType].skins.Length);
            ReplaceCharacterSkin(characterBodyObject, characterType, skinIdx);

            return skinIdx;
        }

        public void ReplaceCharacterSkin(GameObject characterBodyObject, CharacterType characterType, int skinIdx)
        {
            if (characterBodyObject == null)
            {
                Debug.LogError("CharacterManager::ReplaceCharacterSkin - null characterBodyObject supplied!");
                return;
            }

            if (characterType <= CharacterType.None || characterType >= CharacterType.Total)
            {
                if(debug)
                    Debug.LogErrorFormat("ReplaceCharacterSkin - characterType {0} is not valid", characterType.ToString());
                return;
            }

            if (characterSkins[characterType].skins.Length == 0)
            {
                if (debug)
                    Debug.LogErrorFormat("ReplaceCharacterSkin - characterSkins length is zero - Character Type: {0})", characterType);
                return;
            }

            if (skinIdx < 0 || skinIdx >= characterSkins[characterType].skins.Length)
            {
                if (debug)
                    Debug.LogErrorFormat("ReplaceCharacterSkin - skinIdx {0} is not valid (should be between 0 and {1})", skinIdx, characterSkins[characterType].skins.Length);
                return;
            }

            SkinnedMeshRenderer[] smrs = characterBodyObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);

            if (smrs == null || smrs.Length == 0)
            {
                Debug.LogErrorFormat("ReplaceCharacterSkin - no SkinnedMeshRenderer component missing for {0})", characterBodyObject.name);
                return;
            }

            Dictionary<string, Material> skin = characterSkins[characterType].skins[skinIdx];

            for (int i = 0; i < smrs.Length; i++)
            {
                Material[] newMats = smrs[i].sharedMaterials;
                for (int j = 0; j < newMats.Length; j++)
                {
                    foreach(KeyValuePair<string, Material> kvp in skin)
                    {
                        if (newMats[j] != null && !string.IsNullOrEmpty(newMats[j].name) && newMats[j].name.Contains(kvp.Key))
                        {
                            newMats[j] = kvp.Value;
                        }
                    }
                }

                if (debug)
                {
                    for (int n = 0; n < newMats.Length; n++)
                    {
                        Debug.LogFormat("ReplaceCharacterSkin - SkinIdx: {0}, SMR: {1}, SMR Name: {2}, Mat: {3}, Mat Name: {4}", skinIdx, i, smrs[i].name, n, newMats[n].name);
                    }
                }

                smrs[i].sharedMaterials = newMats;
            }
        }

        public void ReplaceCharacterSkin(GameObject characterObject, int skinIdx)
        {
            if (characterObject == null)
            {
                Debug.LogError("CharacterManager::ReplaceCharacterSkin - null characterObject supplied!");
                return;
            }

            BaseCharacter baseChar = characterObject.GetComponentForType<BaseCharacter>();
            if (baseChar != null)
            {
                ReplaceCharacterSkin(baseChar.BodyObj, baseChar.CharacterType, skinIdx);
            }
            else
            {
                Debug.LogErrorFormat("ReplaceCharacterSkin object {0} does not contain a BaseCharacter component", characterObject.name);
            }

        }

        public void ReplaceCharacterSkinRandom(GameObject characterObject)
        {
            BaseCharacter baseChar = characterObject.GetComponentForType<BaseCharacter>();
            if (baseChar != null)
            {
                ReplaceCharacterSkinRandom(baseChar.BodyObj, baseChar.CharacterType);
            }
            else
            {
                Debug.LogErrorFormat("ReplaceCharacterSkin object {0} does not contain a BaseCharacter component", characterObject.name);
            }
        }

        private void LoadAttachments()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "Loading Attachments ...");

            StartCoroutine(LoadAttachmentsAsync(0.1f));
        }

        private IEnumerator LoadAttachmentsAsync(float waitTime)
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadAttachmentsAsync - Waiting for {0} secs ...", waitTime));

            yield return new WaitForSeconds(waitTime);

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "LoadAttachmentsAsync - Done");

            numAttachmentsToLoad = 0;

            for (int i = 0; i < charactersData.attachmentsData.Count; i++)
            {
                CharacterAttachmentsData data = charactersData.attachmentsData[i];
                if (!data.Disabled)
                {
                    numAttachmentsToLoad++;
                }
            }

            for (int i = 0; i < charactersData.attachmentsData.Count; i++)
            {
                CharacterAttachmentsData data = charactersData.attachmentsData[i];
                if (!data.Disabled)
                {
                    LoadAttachment(data.AttachmentType, data.AssetBundleName, data.AssetName);
                }
            }
        }

        private void LoadAttachment(CharacterAttachmentType attachType, string attachmentAssetBundle, string attachmentAssetName)
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Loading Attachment: {0}, name: {1}", attachType.ToString(), attachmentAssetName));

            StartCoroutine(LoadAttachmentAsync(attachType, attachmentAssetBundle, attachmentAssetName));
        }

        private IEnumerator LoadAttachmentAsync(CharacterAttachmentType attachType, string assetBundleName, string assetName)
        {
            float sTime = Time.realtimeSinceStartup;

            var request = SELDELOR.Tools.AssetBundles.AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject), AssetBundleID);
            if (request == null)
            {
                yield break;
            }

            yield return StartCoroutine(request);

            GameObject assetObj = request.GetAsset<GameObject>();
            if (assetObj != null)
            {
                if (!attachmentObjects.ContainsKey(attachType))
                {
                    attachmentObjects.Add(attachType, assetObj);
                }
                else
                {
                    Debug.LogErrorFormat("Character Attachments Already Added: {0}", attachType);
                }
            }

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("{0} {1} loaded successfully in {2} seconds", assetName, assetObj == null ? " was not" : " was", (Time.realtimeSinceStartup - sTime)));

            numAttachmentsLoaded++;

            if (numAttachmentsLoaded == numAttachmentsToLoad)
            {
                AttachmentsLoaded();
            }
        }

        private void AttachmentsLoaded()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "All attachments loaded");
            loadedAttachments = true;
            EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.CharacterAttachmentsLoaded));

        }

        public GameObject GetAttachmentObject(CharacterAttachmentType attachmentType, out CharacterAttachmentHand hand)
        {
            hand = CharacterAttachmentHand.None;
            GameObject attachObj = null;
            
            if(attachmentObjects.TryGetValue(attachmentType, out attachObj))
            {
                hand = GetAttachmentHand(attachmentType);

                return attachObj;
            }
            else
            {
                Debug.LogErrorFormat("Attachment Object Not Found: {0}", attachmentType.ToString());
                return null;
            }
        }

        public bool IsAttachmentDisabled(CharacterAttachmentType attachType)
        {
            for (int i = 0; i < charactersData.attachmentsData.Count; i++)
            {
                if (charactersData.attachmentsData[i].AttachmentType == attachType && charactersData.attachmentsData[i].Disabled)
                {
                    return true;
                }
            }

            return false;
        }

        public CharacterAttachmentHand GetAttachmentHand(CharacterAttachmentType attachType)
        {
            for (int i = 0; i < charactersData.attachmentsData.Count; i++)
            {
                if (charactersData.attachmentsData[i].AttachmentType == attachType)
                {
                    return charactersData.attachmentsData[i].Hand;
                }
            }

            return CharacterAttachmentHand.None;
        }

        private void LoadCharacterMaterials()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "Loading Character Materials ...");

            StartCoroutine(LoadCharacterMaterialsAsync(0.1f));
        }

        private IEnumerator LoadCharacterMaterialsAsync(float waitTime)
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Waiting for {0} secs ...", waitTime));

            yield return new WaitForSeconds(waitTime);

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "LoadCharacterMaterialsAsync - Done");

            // Count num of materials to load and Create Skin Dictionaries
            // Index of 'skins' represents Skin-ID-1 
            numMaterialsToLoad = 0;
            int numSkins = 0;
            CharacterData charData;
            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                charData = charactersData.characterData[i];
                numSkins = charData.CharacterSkins.Length;

                if (!characterSkins.ContainsKey(charData.CharacterType))
                {
                    characterSkins.Add(charData.CharacterType, new CharacterSkins(numSkins));
                }

                for (int j = 0; j < numSkins; j++)
                {
                    numMaterialsToLoad += charData.CharacterSkins[j].MaterialNames.Length;
                }
            }

            int numMaterials = 0;
            for (int i = 0; i < charactersData.characterData.Count; i++)
            {
                charData = charactersData.characterData[i];
                numSkins = charData.CharacterSkins.Length;

                if (debug)
                    SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Char: {0}, Num Skins: {1}", charData.CharacterType.ToString(), numSkins));

                for (int j = 0; j < numSkins; j++)
                {
                    numMaterials = charData.CharacterSkins[j].MaterialNames.Length;

                    if (debug)
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Char: {0}, Skin: {1}, Num Mats: {2}", charData.CharacterType.ToString(), j, numMaterials));

                    for (int k = 0; k < numMaterials; k++)
                    {
                        string keyword = string.Empty;
                        for(int n = 0; n < charData.MaterialKeywords.Length; n++)
                        {
                            if (charData.CharacterSkins[j].MaterialNames[k].Contains(charData.MaterialKeywords[n]))
                            {
                                keyword = charData.MaterialKeywords[n];
                                if (debug)
                                    SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Char: {0}, Skin: {1}, Keyword: {2}", charData.CharacterType.ToString(), j, keyword));
                                break;
                            }
                        }

                        if (keyword != string.Empty)
                        {
                            if(debug)
                                SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Char: {0}, Skin: {1}, AB: {2}, Disabled: {3}", 
                                                    charData.CharacterType.ToString(), j, keyword, charData.CharacterSkins[j].AssetBundleName, charData.CharacterSkins[j].Disabled));
                            if (!string.IsNullOrEmpty(charData.CharacterSkins[j].AssetBundleName))
                            {
                                if(AllSkinsUnlocked || !charData.CharacterSkins[j].Disabled)
                                {
                                    if(debug)
                                        SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Char: {0}, Skin: {1}, Mat: {2}", charData.CharacterType.ToString(), j, k));
                                    LoadMaterial(charData.CharacterType, j, keyword, charData.CharacterSkins[j].AssetBundleName, charData.CharacterSkins[j].MaterialNames[k]);
                                }
                                else
                                {
                                    if (debug)
                                        SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Mat Not Loaded - Char: {0}, Skin: {1}, Mat: {2}", charData.CharacterType.ToString(), j, k));
                                    numMaterialsToLoad--;
                                }
                            }
                            else
                            {
                                if (debug)
                                    SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Mat Not Loaded - Char: {0}, Skin: {1}, Mat: {2}", charData.CharacterType.ToString(), j, k));
                                numMaterialsToLoad--;
                            }
                        }
                        else
                        {
                            if (debug)
                                SELDELOR.Utils.DebugLog.Log(this, string.Format("LoadCharacterMaterialsAsync - Keyword Not Valid - Char: {0}, Skin: {1}, Mat: {2}", charData.CharacterType.ToString(), j, k));
                            numMaterialsToLoad--;
                        }
                    }
                }
            }
        }

        private void LoadMaterial(CharacterType charType, int skinIdx, string keyword, string assetBundle, string assetName)
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("Loading material: name: {0}", assetName));

            StartCoroutine(LoadMaterialAsync(charType, skinIdx, keyword, assetBundle, assetName));
        }

        private IEnumerator LoadMaterialAsync(CharacterType charType, int skinIdx, string keyword, string assetBundleName, string assetName)
        {
            float sTime = Time.realtimeSinceStartup;

            var request = SELDELOR.Tools.AssetBundles.AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(Material), AssetBundleID);
            if (request == null)
            {
                yield break;
            }
            yield return StartCoroutine(request);

            Material assetMaterial = request.GetAsset<Material>();
            if (assetMaterial != null)
            {
                // Dictionary exists for characterType, skin index and does not already contain material with keyword
                if (!characterSkins[charType].skins[skinIdx].ContainsKey(keyword))
                {
                    characterSkins[charType].skins[skinIdx].Add(keyword, assetMaterial);
                    if (debug)
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("Added Character Skin Material - Keyword: {0}, Char Type: {1}, Skin: {2}, Mat: {3}", keyword, charType.ToString(), skinIdx, assetMaterial.name));
                }
                else
                {
                    if(debug)
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("Material with keyword {0} already loaded for {1} skin {2}", keyword, charType.ToString(), skinIdx));
                }
            }

            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, string.Format("{0} {1} loaded successfully in {2} seconds", assetName, assetMaterial == null ? " was not" : " was", (Time.realtimeSinceStartup - sTime)));

            numMaterialsLoaded++;

            if (numMaterialsLoaded == numMaterialsToLoad)
            {
                MaterialsLoaded();
            }
        }

        private void MaterialsLoaded()
        {
            if (debug)
                SELDELOR.Utils.DebugLog.Log(this, "All materials loaded");

            loadedMaterials = true;

            DebugCharacterSkins();

            foreach(KeyValuePair<CharacterType, CharacterSkins> kvp in characterSkins)
            {
                kvp.Value.FinishSkinSetup();
            }

            loadedCharacters = true;
            EventHandler.ExecuteEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.CharactersLoaded));
            LoadAttachments();
        }

        private void InitialiseConCommands()
        {
            char_loading_debug = new CCommand("char_loading_debug", "Toggles debugging on the CharacterManager", "char_loading_debug", CCommandFlags.None);
            char_loading_debug.CommandExecuted += CCCharLoadDebug;

            unlock_all_skins = new CCommand("unlock_all_skins", "Unlocks all Character Skins", "unlock_all_skins", CCommandFlags.None);
            unlock_all_skins.CommandExecuted += CCUnlockAllSkins;
        }

        private bool CCCharLoadDebug(string[] args)
        {
            debug = !debug;
            if (debug)
                UConsole.Log("Character Manager debug: ON");
            else
                UConsole.Log("Character Manager debug: OFF");
            return true;
        }

        private bool CCUnlockAllSkins(string[] args)
        {
            allSkinsUnlocked = !allSkinsUnlocked;
            if (allSkinsUnlocked)
            {
                UConsole.Log("All Skins Unlocked");
            }
            else
            {
                UConsole.Log("All Skins Not Unlocked");
            }
            return true;
        }

        private void CheckCommandLineArguments()
        {
            if (!debug) 
                debug = SELDELOR.Utils.Singleton<SELDELOR.Utils.CommandLine>.Instance.HasParam("char_loading_debug");
        }

        private void DebugCharacterSkins()
        {
            if (debug)
            {
                for (int j = 1; j < (int)CharacterType.Total - 1; j++)
                {
                    CharacterType charType = (CharacterType)j;
                    int numSkins = GetNumberOfCharacterSkins(charType);

                    if (debug)
                        SELDELOR.Utils.DebugLog.Log(this, string.Format("Number of Skins For Character: {0} = {1}", charType, numSkins));
                }
            }
        }
    }
}
