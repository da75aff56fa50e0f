/*
 * Keeps the game's weapon configuration and loaded weapon prefabs in one object that persists
 * across scenes. At Start it copies the per-set and per-type entries of a WeaponsData asset into
 * two dictionaries, points the AssetBundleManager at the weapon bundle directory and queues that
 * directory's manifest. When a manifest-loaded event arrives with the same bundle ID, it waits
 * briefly, then starts one coroutine per enabled weapon type that loads the prefab and stores it
 * under the WeaponType found on its WeaponInfo component. The getters resolve animation,
 * screen-shake, ragdoll and VFX values per weapon or per set, taking a weapon's own values when it
 * overrides its set and the set's values otherwise.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using ProjectX.EventSystem;
using ProjectX.Interactions;

using Opsive.ThirdPersonController;

using SELDELOR.Tools.AssetBundles;
using SELDELOR.Utils;

namespace ProjectX.Weapons
{
    public class WeaponManager : SELDELOR.Utils.Singleton<WeaponManager>
    {
        public bool debug = false;
        /// <summary>
        /// Serves both as the bundle source directory and as the ID that manifest and bundle events
        /// are filtered on; events carrying any other ID are ignored by the two handlers.
        /// </summary>
        private static string AssetBundleID = "SELDELOR.AssetBundles/Weapons/Windows/";

        #region Weapon data & flags

        /// <summary>
        /// Read once by InitWeaponData; when it is null the dictionaries stay empty, and any getter
        /// that indexes them for a real weapon type throws KeyNotFoundException.
        /// </summary>
        [SerializeField]
        [Tooltip("Reference to Scriptable Object containing all data for weapons in game.")]
        private WeaponsData weaponsData;

        [SerializeField]
        [Tooltip("If set to true weapon spawner info will always be shown.")]
        private bool alwaysShowWeaponSpawnerInfo = false;

        /// <summary>
        /// Lookup tables filled from weaponsData; each key can appear only once, because
        /// Dictionary.Add throws ArgumentException on a repeated WeaponType or WeaponSet.
        /// </summary>
        private Dictionary<WeaponType, WeaponTypeData> weaponData = new Dictionary<WeaponType, WeaponTypeData>();
        private Dictionary<WeaponSet, WeaponSetData> weaponSetData = new Dictionary<WeaponSet, WeaponSetData>();
        /// <summary>
        /// Loaded prefabs, keyed by the WeaponType read from each prefab's WeaponInfo rather than
        /// by the data entry that requested it; entries appear only as bundle loads finish.
        /// </summary>
        private Dictionary<WeaponType, GameObject> weaponObjects = new Dictionary<WeaponType, GameObject>();

        #endregion

        #region Properties

        /// <summary>
        /// Hands out the live dictionary, not a copy, so changes made through it affect every
        /// getter in this class.
        /// </summary>
        public Dictionary<WeaponType, WeaponTypeData> WeaponData
        {
            get { return weaponData; }
        }

        public Dictionary<WeaponSet, WeaponSetData> WeaponSetData
        {
            get {return weaponSetData;}
        }

        public bool AlwaysShowWeaponSpawnerInfo
        {
            get {return alwaysShowWeaponSpawnerInfo;}
        }

        #endregion
        #region Getters
        #region Animation Getters

        /// <summary>
        /// Resolves the value in three cases: None gives 0; a weapon with OverrideSetData uses its
        /// own KillRange, but only while it still belongs to a set, otherwise 0; any other weapon
        /// uses its set's KillRange. Example: a weapon with override off, own range 4 and a set
        /// range of 2.5 returns 2.5. A type with no entry in WeaponData throws
        /// KeyNotFoundException.
        /// </summary>
        public float GetKillRange(WeaponType weaponType)
        {
            float rangeVal = 0;

            if (weaponType != WeaponType.None)
            {
                if (WeaponData[weaponType].OverrideSetData)
                {
                    if (WeaponData[weaponType].WeaponSet != WeaponSet.None)
                    {
                        rangeVal = WeaponData[weaponType].KillRange;
                    }
                }
                else
                {
                    // On this path the set is not compared with None, so WeaponSetData needs an
                    // entry for whatever set the weapon lists.
                    rangeVal = WeaponSetData[WeaponData[weaponType].WeaponSet].KillRange;
                }
            }

            return rangeVal;
        }

        /// <summary>
        /// Same three-way resolution as GetKillRange, applied to AttackAnimLength.
        /// </summary>
        public float GetAttackAnimLenth(WeaponType weaponType)
        {
            float attackAnimLenth = 0f;

            if (weaponType != WeaponType.None)
            {
                if (WeaponData[weaponType].OverrideSetData)
                {
                    if (WeaponData[weaponType].WeaponSet != WeaponSet.None)
                    {
                        attackAnimLenth = WeaponData[weaponType].AttackAnimLength;
                    }
                }
                else
                {
                    attackAnimLenth = WeaponSetData[WeaponData[weaponType].WeaponSet].AttackAnimLength;
                }
            }

            return attackAnimLenth;
        }

        /// <summary>
        /// Same three-way resolution as GetKillRange, applied to DeathAnimLength.
        /// </summary>
        public float GetDeathAnimLenth(WeaponType weaponType)
        {
            float deathAnimLenth = 0f;

            if (weaponType != WeaponType.None)
            {
                if (WeaponData[weaponType].OverrideSetData)
                {
                    if (WeaponData[weaponType].WeaponSet != WeaponSet.None)
                    {
                        deathAnimLenth = WeaponData[weaponType].DeathAnimLength;
                    }
                }
                else
                {
                    deathAnimLenth = WeaponSetData[WeaponData[weaponType].WeaponSet].DeathAnimLength;
                }
            }

            return deathAnimLenth;
        }

        /// <summary>
        /// The stun and riposte getters return the serialized fields declared further down, so the
        /// values are the same for every weapon.
        /// </summary>
        public float GetStunAnimLenth()
        {
            return stunAnimLength;
        }

        public WeaponScreenShake GetStunScreenShake()
        {
            return stunScreenShake;
        }

        public float GetRiposteAnimLenth()
        {
            return riposteAnimLength;
        }

        public string GetStunAnim()
        {
            return stunAnim;
        }

        public string GetRiposteAttackAnim()
        {
            return riposteAttackAnim;
        }

        public string GetRiposteVictimAnim()
        {
            return riposteVictimAnim;
        }
        #endregion



        /// <summary>
        /// Same three-way resolution as GetKillRange, applied to AttackHideWeaponTime.
        /// </summary>
        public float GetAttackHideWeaponTime(WeaponType weaponType)
        {
            float attackHideWeapTime = 0f;

            if (weaponType != WeaponType.None)
            {
                if (WeaponData[weaponType].OverrideSetData)
                {
                    if (WeaponData[weaponType].WeaponSet != WeaponSet.None)
                    {
                        attackHideWeapTime = WeaponData[weaponType].AttackHideWeaponTime;
                    }
                }
                else
                {
                    attackHideWeapTime = WeaponSetData[WeaponData[weaponType].WeaponSet].AttackHideWeaponTime;
                }
            }

            return attackHideWeapTime;
        }

        /// <summary>
        /// Unlike the length getters, screen shakes ignore OverrideSetData and always come from the
        /// weapon's set; null is returned for None or for a weapon without a set.
        /// </summary>
        public WeaponScreenShake getAttackScreenShake(WeaponType weaponType)
        {
            if (weaponType != WeaponType.None)
            {
                WeaponSet wSet = WeaponData[weaponType].WeaponSet;

                if (wSet != WeaponSet.None)
                {
                    return WeaponSetData[wSet].AttackScreenShake;
                }
            }

            return null;
        }

        public WeaponScreenShake getDeathScreenShake(WeaponType weaponType)
        {
            if (weaponType != WeaponType.None)
            {
                WeaponSet wSet = WeaponData[weaponType].WeaponSet;

                if (wSet != WeaponSet.None)
                {
                    return WeaponSetData[wSet].DeathScreenShake;
                }
            }

            return null;
        }

        /// <summary>
        /// A missing weapon counts as one-handed; otherwise the weapon's own entry decides.
        /// </summary>
        public WeaponHands GetHands(WeaponType weaponType)
        {
            WeaponHands weaponHand = WeaponHands.One;

            if (weaponType != WeaponType.None)
            {
                weaponHand = WeaponData[weaponType].WeaponHands;
            }

            return weaponHand;
        }

        public WeaponSet GetWeaponSet(WeaponType weaponType)
        {
            if (weaponType != WeaponType.None)
            {
                return WeaponData[weaponType].WeaponSet;
            }
            else
            {
                return WeaponSet.None;
            }
        }

        /// <summary>
        /// This and the ragdoll and VFX getters take a set directly; WeaponSet.None returns a
        /// neutral default (null, false, 0 or a zero vector) without touching WeaponSetData.
        /// </summary>
        public Sprite GetWeaponSetSprite(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].WeaponSetIcon;
            }

            return null;
        }

        #region Ragdoll Data Getters

        public bool IsRagdollForceDisabled(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].RagdollForceDisable;
            }

            return false;
        }

        public float GetRagdollForce(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].RagdollForce;
            }

            return 0;
        }

        public Vector3 GetRagdollForcePosition(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].RagdollForcePosition;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Returns the set's stored list, so edits by the caller change the data for everyone; the
        /// None case creates a fresh empty list on each call.
        /// </summary>
        public List<string> GetRagdollForceRigidBodyNames(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].RagdollForceRigidBodyNames;
            }

            return new List<string>();
        }

        public bool IsRagdollForceForAllRigidbodies(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].RagdollForceAllRigidBodies;
            }

            return false;
        }

        #endregion
        #region VFX Data Getters

        public GameObject GetVFXHitImpactPrefab(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].VfxHitImpact;
            }

            return null;
        }

        public GameObject GetVFXWeaponPrefab(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].VfxWeapon;
            }

            return null;
        }

        /// <summary>
        /// Returns the offset for the vfx (to aalign to weapon).
        /// </summary>
        /// <returns>The VF x weapon offset.</returns>
        public Vector3 GetVFXWeaponOffset(WeaponSet weaponSet)
        {
            if (weaponSet != WeaponSet.None)
            {
                return WeaponSetData[weaponSet].VfxWeaponOffset;
            }
            else
            {
                return Vector3.zero;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Unity runs Awake before Start, so both event handlers are registered before Initialise
        /// queues the manifest. DontDestroyOnLoad keeps the manager and its loaded prefabs across
        /// scene loads.
        /// </summary>
        protected void Awake()
        {
            DontDestroyOnLoad(this);

            EventHandler.RegisterEvent<string, string, System.Type>(Events.GetEventIDString(EventID.AssetBundleLoaded), OnAssetBundleLoaded);
            EventHandler.RegisterEvent<string, string>(Events.GetEventIDString(EventID.ManifestAssetBundleLoaded), OnManifestAssetBundleLoaded);
        }

        private void Start()
        {
            Initialise();
        }

        /// <summary>
        /// The order matters: the manifest handler loads weapons by iterating WeaponData, so the
        /// tables are filled first, and the source directory is set before the manifest that lives
        /// in it is queued.
        /// </summary>
        private void Initialise()
        {
            if (debug) { DebugLog.Log(this, "WeaponManager - Init"); }

            InitWeaponData();
            InitializeSourceURL();
            AssetBundleManager.AddManifestToLoad(AssetBundleID);
        }



        #region Animation Getters
        /// <summary>
        /// Stun and riposte settings are shared by all weapons and are returned unchanged by the
        /// animation getters above.
        /// </summary>
        [SerializeField]
        [Tooltip("Stun Animation screen shake")]
        private WeaponScreenShake stunScreenShake;

        [Tooltip("Stun Animation state (contains the attack and victim states)")]
        [SerializeField]
        private string stunAnim = "Slap";

        [SerializeField]
        [Tooltip("Stun Animation time")]
        private float stunAnimLength = 1.3f;

        [SerializeField]
        [Tooltip("Riposte Attack Animation state")]
        private string riposteAttackAnim = "AttackRiposte";

        [SerializeField]
        [Tooltip("Riposte victim Animation state")]
        private string riposteVictimAnim = "VictimRiposte";

        [SerializeField]
        [Tooltip("Riposte Animation time (extra time on top of standard attack etc.)")]
        private float riposteAnimLength = 1.05f;
        #endregion
        /// <summary>
        /// Called once from Initialise; running it again on filled dictionaries would throw from
        /// Dictionary.Add because the keys already exist.
        /// </summary>
        private void InitWeaponData()
        {
            if (weaponsData != null)
            {
                foreach (WeaponSetData wsd in weaponsData.weaponSetData)
                {
                    weaponSetData.Add(wsd.WeaponSet, wsd);
                }

                foreach (WeaponTypeData wtd in weaponsData.weaponTypeData)
                {
                    weaponData.Add(wtd.WeaponType, wtd);
                }
            }
            else
            {
                Debug.LogError("Weapons Data is Invalid!");
            }
        }

        private void InitializeSourceURL()
        {
            // Example: the source directory becomes "/SELDELOR.AssetBundles/Weapons/Windows/".
            string assetPath = "/" + AssetBundleID;
            if (debug) { DebugLog.Log(this, string.Format("AB Path: {0}", assetPath));}
            AssetBundleManager.SetSourceAssetBundleDirectory(assetPath, AssetBundleID);
        }

        /// <summary>
        /// A manifest event for another bundle ID is ignored; the matching one starts the weapon
        /// load pass.
        /// </summary>
        private void OnManifestAssetBundleLoaded(string assetBundleName, string assetBundleID)
        {
            if (assetBundleID.Equals(WeaponManager.AssetBundleID))
            {
                if (debug) { DebugLog.Log(this, "WeaponManager - Loaded Weapons Manifest"); }
                LoadWeapons();
            }
        }

        /// <summary>
        /// Only logs; weapon prefabs are collected by LoadWeaponAsync, not here.
        /// </summary>
        private void OnAssetBundleLoaded(string assetBundleName, string assetBundleID, System.Type assetBundleType)
        {
            if (assetBundleID.Equals(WeaponManager.AssetBundleID))
            {
                if (debug) { DebugLog.Log(this, string.Format("WeaponManager - Loaded Weapons AB - Name: {0}, ID: {1}, Type: {2}", assetBundleName, assetBundleID, assetBundleType)); }
            }
        }

        private void LoadWeapon(string weaponAssetBundle, string weaponName)
        {
            if (debug) { DebugLog.Log(this, string.Format("Loading Weapon: {0}", weaponName)); }
            StartCoroutine(LoadWeaponAsync(weaponAssetBundle, weaponName));
        }

        /// <summary>
        /// Loads one prefab and records it. A null request ends the coroutine without storing
        /// anything; once the request finishes, a prefab without WeaponInfo is skipped silently and
        /// one whose WeaponType is None is logged as an error. Storing a type that is already
        /// present throws ArgumentException from Dictionary.Add.
        /// </summary>
        IEnumerator LoadWeaponAsync(string assetBundleName, string assetName)
        {
            // Real time is used so the logged duration is not scaled by Time.timeScale.
            float startTime = Time.realtimeSinceStartup;

            // Load asset
            AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject), WeaponManager.AssetBundleID);
            if (request == null)
            {
                yield break;
            }
            // Yielding the nested coroutine suspends this one until the asset request completes.
            yield return StartCoroutine(request);

            // Get the asset
            GameObject assetObj = request.GetAsset<GameObject>();
            if (assetObj != null)
            {
                var weapInfo = assetObj.GetComponent<WeaponInfo>();
                if (weapInfo != null)
                {
                    WeaponType wName = weapInfo.WeaponType;
                    if (wName != WeaponType.None)
                    {
                        weaponObjects.Add(wName, assetObj);
                    }
                    else
                    {
                        Debug.LogErrorFormat("Weapon Name is Invalid! Weapon Asset Name: {0}", assetName);
                    }
                }
            }

            if (debug) 
            { 
                float loadTime = Time.realtimeSinceStartup - startTime;
                DebugLog.Log(this, string.Format("{0} {1} loaded seccessfully in {2} seconds", assetName, (assetObj == null) ? " was not" : " was", loadTime)); 
            }
        }

        void LoadWeapons()
        {
            if(debug) { DebugLog.Log(this, "Loading Weapons ..."); }
            StartCoroutine(LoadWeaponsAsync(0.1f));
        }

        /// <summary>
        /// Delays the first bundle request by waitTime seconds after the manifest event, then
        /// starts a separate coroutine for each entry not marked Disabled, so the loads run side by
        /// side and can finish in any order.
        /// </summary>
        IEnumerator LoadWeaponsAsync(float waitTime)
        {
            if (debug) { DebugLog.Log(this, string.Format("LoadWeaponsAsync - Waiting for {0} secs ...", waitTime)); }

            yield return new WaitForSeconds(waitTime);

            if (debug) { DebugLog.Log(this, "LoadWeaponsAsync - Done"); }

            // Load weapons
            foreach (WeaponTypeData wd in WeaponData.Values)
            {
                if (!wd.Disabled)
                {
                    LoadWeapon(wd.AssetBundleName, wd.AssetName);
                }
            }
        }

        /// <summary>
        /// Returns null and logs an error for a type that is disabled, failed to load or has not
        /// finished loading, so callers must handle null, above all while the load coroutines are
        /// still running.
        /// </summary>
        public GameObject GetWeaponObject(WeaponType weaponType)
        {
            if (weaponObjects.ContainsKey(weaponType))
            {
                return weaponObjects[weaponType];
            }
            else
            {
                Debug.LogErrorFormat("Weapon Object Not Found: {0}", weaponType.ToString());
                return null;
            }
        }

        //this function returns true if the weapon is disabled
        public bool IsWeaponDisabled(WeaponType wType)
        {
            // Scans every entry instead of indexing, so a type with no data entry, including None,
            // counts as enabled rather than throwing.
            foreach (WeaponTypeData wtData in WeaponData.Values)
            {
                if (wtData.WeaponType == wType)
                {
                    if (wtData.Disabled == true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
