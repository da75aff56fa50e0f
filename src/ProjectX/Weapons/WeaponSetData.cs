/*
 * Per-weapon-set tuning read from a WeaponsData asset: Unity fills the protected serialized fields
 * from the inspector, and the Accessors region exposes them read-only. Nothing in the class writes
 * a field, so values change only through the asset or a subclass. Two nested WeaponScreenShake
 * objects hold shake timings for the attack and death animations, and the icon, ragdoll and VFX
 * fields hold asset references and values set in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectX.Weapons
{
    /// <summary>
    /// Weapon Set Data referenced by the WeaponsData ScriptableObject.
    /// </summary>
    [System.Serializable]
    public class WeaponSetData
    {
        /// <summary>
        /// The same enum type also appears as WeaponTypeData.weaponSet.
        /// </summary>
        [SerializeField]
        [Tooltip("The weapon set.")]
        protected WeaponSet weaponSet;

        [SerializeField]
        [Tooltip("The distance in meters where targets must be within to make an attack to kill with this weapon from any angle.")]
        protected float killRange;

        [SerializeField]
        [Tooltip("The length of the attack animation for this weapon set.")]
        protected float attackAnimLength;

        [SerializeField]
        [Tooltip("The length of the death animation for this weapon set.")]
        protected float deathAnimLength;

        /// <summary>
        /// Because WeaponScreenShake is a serializable class, Unity stores this field inline in the
        /// asset rather than as a separate object reference.
        /// </summary>
        [Tooltip("Screen shake caused by the attack animation")]
        [SerializeField]
        protected WeaponScreenShake attackScreenShake;

        [SerializeField]
        [Tooltip("Screen shake caused by the death animation")]
        protected WeaponScreenShake deathScreenShake;

        /// <summary>
        /// A time offset from the start of the attack animation, on the same clock as
        /// attackAnimLength.
        /// </summary>
        [SerializeField]
        [Tooltip("The time to hide weapon after attack anim starts for this weapon set.")]
        protected float attackHideWeaponTime;

        [SerializeField]
        [Tooltip("The icon representing this Weapon Set (used by the HUD).")]
        protected Sprite weaponSetIcon;

        /// <summary>
        /// The disable flag, the all-Rigidbodies flag and the Rigidbody name list are stored
        /// independently, and this class enforces no precedence between them.
        /// </summary>
        [SerializeField]
        [Tooltip("If checked there will be no ragdoll force applied for this weapon.")]
        protected bool ragdollForceDisable;

        [SerializeField]
        [Tooltip("Position to apply force to the ragdoll after it is created once death animation is finished.")]
        protected Vector3 ragdollForcePosition;

        [SerializeField]
        [Tooltip("Force to apply to the ragdoll after it is created once death animation is finished.")]
        protected float ragdollForce;

        [SerializeField]
        [Tooltip("List of names for Game Objects for Rigidbodies that the Ragdoll Force will be applied to.")]
        protected List<string> ragdollForceRigidBodyNames;

        [SerializeField]
        [Tooltip("If checked the force will be applied to all the ragdoll Rigidbodies.")]
        protected bool ragdollForceAllRigidBodies;

        [SerializeField]
        [Tooltip("Reference to the Prefab for the Hit Impact VFX.")]
        protected GameObject vfxHitImpact;

        [SerializeField]
        [Tooltip("Reference to the Prefab for the Weapon VFX.")]
        protected GameObject vfxWeapon;

        [SerializeField]
        [Tooltip("Offset for position of weapon effect.")]
        protected Vector3 vfxWeaponOffset;

        #region Accessors

        public WeaponSet WeaponSet { get { return weaponSet; } }
        public float KillRange { get { return killRange; } }
        public float AttackAnimLength { get { return attackAnimLength; } }
        public float DeathAnimLength { get { return deathAnimLength; } }
        public WeaponScreenShake AttackScreenShake { get { return attackScreenShake; } }
        public WeaponScreenShake DeathScreenShake { get { return deathScreenShake; } }
        public float AttackHideWeaponTime { get { return attackHideWeaponTime; } }
        public Sprite WeaponSetIcon { get { return weaponSetIcon; } }
        public bool RagdollForceDisable { get { return ragdollForceDisable; } }
        public Vector3 RagdollForcePosition { get { return ragdollForcePosition; } }
        public float RagdollForce { get { return ragdollForce; } }
        /// <summary>
        /// Returns the serialized list itself, not a copy, so changes made through it alter the
        /// data every caller sees for this set.
        /// </summary>
        public List<string> RagdollForceRigidBodyNames { get { return ragdollForceRigidBodyNames; } }
        public bool RagdollForceAllRigidBodies { get { return ragdollForceAllRigidBodies; } }
        public GameObject VfxHitImpact { get { return vfxHitImpact; } }
        public GameObject VfxWeapon { get { return vfxWeapon; } }
        public Vector3 VfxWeaponOffset { get { return vfxWeaponOffset; } }

        #endregion
    }
}
