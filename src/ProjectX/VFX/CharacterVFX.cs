/*
 * Spawns particle effects for a character in response to six named events raised on its own
 * GameObject. Each handler maps its event to a weapon set. Impact events instantiate the weapon
 * set's hit prefab at the character's position, and the shoot event instantiates the weapon prefab
 * at an offset from the right hand. Each kind keeps at most one live instance, destroying the
 * previous one. Instances sit under lazily created, initially inactive root holders that are
 * switched on after spawning and destroyed with the component.
 */
using UnityEngine;
using SELDELOR.Utils;
using ProjectX.Weapons;
using Opsive.ThirdPersonController;

namespace ProjectX.VFX
{
    public class CharacterVFX : MonoBehaviour
    {
        /// <summary>
        /// Static flag, so it is shared by every instance. It gates only the log output, never the
        /// spawning.
        /// </summary>
        public static bool debug = false;

        /// <summary>
        /// Current impact and weapon instances. Each new spawn of the same kind destroys the one
        /// held here first.
        /// </summary>
        private GameObject impactEffectObj;
        private GameObject weaponEffectObj;

        private GameObject impactEffectParent;
        private GameObject weaponEffectParent;

        /// <summary>
        /// Created on first use with no parent, so it sits at the scene root and spawned effects do
        /// not follow the character. It starts inactive, which keeps a new child hidden until
        /// EnableImpactEffect runs.
        /// </summary>
        private GameObject ImpactEffectParent
        {
            get
            {
                if (impactEffectParent == null)
                {
                    impactEffectParent = new GameObject(gameObject.name + "_ImpactEffect");
                    impactEffectParent.transform.localPosition = Vector3.zero;
                    impactEffectParent.transform.localRotation = Quaternion.identity;
                    impactEffectParent.SetActive(false);
                }
                return impactEffectParent;
            }
        }

        /// <summary>
        /// Same lazy root holder as ImpactEffectParent, used for weapon effects. It also starts
        /// inactive until EnableWeaponEffect runs.
        /// </summary>
        private GameObject WeaponEffectParent
        {
            get
            {
                if (weaponEffectParent == null)
                {
                    weaponEffectParent = new GameObject(gameObject.name + "_WeaponEffect");
                    weaponEffectParent.transform.localPosition = Vector3.zero;
                    weaponEffectParent.transform.localRotation = Quaternion.identity;
                    weaponEffectParent.SetActive(false);
                }
                return weaponEffectParent;
            }
        }

        void Start()
        {
            //Register for the events
            EventHandler.RegisterEvent(gameObject, "VFXShootImpact", OnVFXShootImpact);
            EventHandler.RegisterEvent(gameObject, "VFXBludgeonImpact", OnVFXBludgeonImpact);
            EventHandler.RegisterEvent(gameObject, "VFXSlashImpact", OnVFXSlashImpact);
            EventHandler.RegisterEvent(gameObject, "VFXStabImpact", OnVFXStabImpact);
            EventHandler.RegisterEvent(gameObject, "VFXFistImpact", OnVFXFistImpact); 
            EventHandler.RegisterEvent(gameObject, "VFXShoot", OnVFXShoot);
        }

        void OnDestroy()
        {
            EventHandler.UnregisterEvent(gameObject, "VFXShootImpact", OnVFXShootImpact);
            EventHandler.UnregisterEvent(gameObject, "VFXBludgeonImpact", OnVFXBludgeonImpact);
            EventHandler.UnregisterEvent(gameObject, "VFXSlashImpact", OnVFXSlashImpact);
            EventHandler.UnregisterEvent(gameObject, "VFXStabImpact", OnVFXStabImpact);
            EventHandler.UnregisterEvent(gameObject, "VFXFistImpact", OnVFXFistImpact);
            EventHandler.UnregisterEvent(gameObject, "VFXShoot", OnVFXShoot);

            // Destroying a holder also removes any effect instance parented under it.
            if(impactEffectParent != null)
            {
                Destroy(impactEffectParent);
            }

            if (weaponEffectParent != null)
            {
                Destroy(weaponEffectParent);
            }
        }

        private void CreateWeaponImpactVFX(WeaponSet weaponSet)
        {
            if(debug)
            {
                DebugLog.Log(this, string.Format("CreateWeaponImpactVFX - Weapon: {0}", weaponSet.ToString()));
            }

            // When the weapon set has no hit prefab, nothing is spawned and the previous impact
            // instance is left in place.
            GameObject VFXPrefab = WeaponManager.Instance.GetVFXHitImpactPrefab(weaponSet);

            if (VFXPrefab != null)
            {
                CreateImpactEffect(VFXPrefab);
                EnableImpactEffect(true);
            }
            else
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, "CreateWeaponImpactVFX - Weapon Prefab is NULL!!");
                }
            }
        }

        private void CreateImpactEffect(GameObject weaponVFXPrefab)
        {
            if (impactEffectObj != null)
            {
                Destroy(impactEffectObj);
            }

            //Add particle system to mimic weapon impact
            impactEffectObj = (GameObject)Instantiate(weaponVFXPrefab);

            if (impactEffectObj != null)
            {
                if (ImpactEffectParent != null)
                {
                    ImpactEffectParent.transform.localPosition = Vector3.zero;
                    ImpactEffectParent.transform.localRotation = Quaternion.identity;

                    impactEffectObj.transform.parent = ImpactEffectParent.transform;
                }
                impactEffectObj.transform.localPosition = Vector3.zero;
                impactEffectObj.transform.localRotation = Quaternion.identity;
                // Copies the character's world position and rotation at the moment of the event.
                // Because the holder is a separate root, later movement of the character does not
                // carry the effect along.
                impactEffectObj.transform.position = transform.position;
                impactEffectObj.transform.rotation = transform.rotation;
            }
        }

        private void EnableImpactEffect(bool bEnable)
        {
            if (ImpactEffectParent != null)
            {
                // The holder was created inactive, so the spawned child becomes visible only after
                // this activation.
                ImpactEffectParent.SetActive(bEnable);
            }
        }

        private void CreateWeaponVFX(WeaponSet weaponSet)
        {
            if (debug)
            {
                DebugLog.Log(this, string.Format("CreateWeaponVFX - Weapon: {0}", weaponSet.ToString()));
            }

            GameObject weaponVFXPrefab = WeaponManager.Instance.GetVFXWeaponPrefab(weaponSet);

            if (weaponVFXPrefab != null)
            {
                //Add particle system to mimic weapon 
                Vector3 posOffset = WeaponManager.Instance.GetVFXWeaponOffset(weaponSet);
                CreateWeaponEffect(weaponVFXPrefab, posOffset);
                EnableWeaponEffect(true);
            }
            else
            {
                if (debug)
                {
                    DebugLog.LogWarning(this, "CreateWeaponVFX - Weapon Prefab is NULL!!");
                }
            }
        }

        private void CreateWeaponEffect(GameObject weaponVFXPrefab, Vector3 posOffset)
        {
            if (weaponEffectObj != null)
            {
                Destroy(weaponEffectObj);
            }

            //Add particle systems to mimic weapon fire
            weaponEffectObj = (GameObject)Instantiate(weaponVFXPrefab);

            if (weaponEffectObj != null)
            {
                if (WeaponEffectParent != null)
                {
                    WeaponEffectParent.transform.localPosition = Vector3.zero;
                    WeaponEffectParent.transform.localRotation = Quaternion.identity;

                    weaponEffectObj.transform.parent = WeaponEffectParent.transform;
                }
                weaponEffectObj.transform.localPosition = Vector3.zero;
                weaponEffectObj.transform.localRotation = Quaternion.identity;
                Vector3 startingPos = transform.position;

                // Without an Animator, the effect spawns at the character's own position and the
                // offset is ignored.
                Animator animator = Utility.GetComponentForType<Animator>(gameObject);
                if (animator != null)
                {
                    var rightHand = animator.GetBoneTransform(HumanBodyBones.RightHand);
                    // For example, an offset of (0, 0, 0.1) places the effect 0.1 units along the
                    // hand bone's local forward axis, scaled by the bone's world scale.
                    startingPos = rightHand.TransformPoint(posOffset);
                }
                weaponEffectObj.transform.position = startingPos;
                weaponEffectObj.transform.rotation = transform.rotation;
            }

        }

        private void EnableWeaponEffect(bool bEnable)
        {
            if (WeaponEffectParent != null)
            {
                WeaponEffectParent.SetActive(bEnable);
            }
        }

        /// <summary>
        /// The handlers take no arguments. The event name alone selects the weapon set, and only
        /// the shoot event spawns a weapon effect rather than an impact.
        /// </summary>
        private void OnVFXShootImpact()
        {
            CreateWeaponImpactVFX(WeaponSet.Shooting);
        }

        private void OnVFXBludgeonImpact()
        {
            CreateWeaponImpactVFX(WeaponSet.Bludgeon);
        }

        private void OnVFXSlashImpact()
        {
            CreateWeaponImpactVFX(WeaponSet.Slashing);
        }

        private void OnVFXStabImpact()
        {
            CreateWeaponImpactVFX(WeaponSet.Stabbing);
        }

        private void OnVFXFistImpact()
        {
            CreateWeaponImpactVFX(WeaponSet.Fistycuffs);
        }

        private void OnVFXShoot()
        {
            CreateWeaponVFX(WeaponSet.Shooting);
        }
    }
}
