using UnityEngine;

using Opsive.ThirdPersonController;
using SELDELOR;
using SELDELOR.Utils;
using ProjectX.Abilities;

namespace ProjectX.AI {
	public class CharacterSight: MonoBehaviour {

		public bool debug;
		public bool debugRays;
		protected CharacterSenses senses;
		protected OffsetPosition offset;
        protected bool sightEnabled = true;
        public bool SightEnabled => sightEnabled;

        [SerializeField] [Tooltip("If checked, things will not be visible if they are beyond the defined Y Limit.")] private bool limitSightInY;
        [Tooltip("If the target object is more than this distance away in the y-axis and Limit Sight In Y is checked then it will be considered hidden.")]
        [SerializeField] private float yLimit = 2.0f;

        void Awake() {
			senses = Utility.GetComponentForType<CharacterSenses>(gameObject);

			if (senses == null) {
				Debug.LogErrorFormat("CharacterSight::Awake - {0} does not have a CharacterSenses component.", this.name);
				return;
			}

			offset = Utility.GetComponentForType<OffsetPosition>(gameObject);
		}

        /// <summary>
        /// Toggle this actors sight.  If disabled, this actor won't be able to spot other actors.
        /// </summary>
        /// <param name="enable">Whether to enable this actors sight.</param>
		public virtual void ToggleSight(bool enable)
		{
			if (sightEnabled == enable)
			{
				return;
			}

			sightEnabled = enable;
		}

		public bool CanSee(GameObject targetObject, bool useCollider = false, bool includeCharactersInLoSCheck = false)
        {
			if (!sightEnabled)
			{
				return false;
			}

			Vector3 targetPosition = targetObject.transform.position;
            OffsetPosition offset = Utility.GetComponentForType<OffsetPosition>(targetObject);
			if (offset != null)
			{
				targetPosition = offset.GetOffsetPosition();
			}

            if (useCollider)
            {
                Collider targetCollider = Utility.GetComponentForType<Collider>(targetObject);
                if (targetCollider == null)
                {
                    Debug.LogErrorFormat(targetObject, "AISight::CanSee - {0} cannot check if we can see the collider of {1} because it doesn't have one!",
                        this.gameObject.name, targetObject.name);
                    return false;
                }

                return CanSee(targetPosition, targetCollider, includeCharactersInLoSCheck);
            }
            {
                return CanSee(targetPosition, null, includeCharactersInLoSCheck);
            }
		}

        public bool CanSee(Vector3 targetPosition, Collider targetCollider = null, bool includeCharactersInLoSCheck = false)
        {
			if (!sightEnabled)
            {
				return false;
			}

			bool canSeeEnemy = false;
			Vector3 position = transform.position;
			if (offset != null)
			{
				position = offset.GetOffsetPosition();
			}

            if (this.limitSightInY)
            {
                if (Mathf.Abs(position.y - targetPosition.y) > this.yLimit)
                {
                    return false;
                }
            }

            if ((position - targetPosition).sqrMagnitude > (senses.ReactionRange * senses.ReactionRange))
            {
                return false;
            }

#if ALLOW_DEBUG
			if (this.debugRays)
			{
				CameraUtils.debugRays = true;
				CameraUtils.debugRayDuration = 10.0f;
			}
#endif

            LayerMask mask = includeCharactersInLoSCheck ? 926976 : 917760;

            if (CameraUtils.CheckLineOfSight(position, targetPosition, targetCollider, mask, false))
			{
				canSeeEnemy = true;
			}

#if ALLOW_DEBUG
			if (this.debugRays)
			{
				CameraUtils.debugRays = false;
				CameraUtils.debugRayDuration = 0.1f;
			}
#endif

			return canSeeEnemy;
		}
	}
}
