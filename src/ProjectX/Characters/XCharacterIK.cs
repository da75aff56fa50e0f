using SELDELOR;
using SELDELOR.AI;
using SELDELOR.Utils;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

using Opsive.ThirdPersonController;
using Opsive.ThirdPersonController.Abilities;
using Opsive.ThirdPersonController.Abilities.Items;
using Opsive.ThirdPersonController.Abilities.Aiming;

using ProjectX.Abilities;
using ProjectX.EventSystem;
using ProjectX.Interactions;
using ProjectX.Player;
using ProjectX.Utils;

namespace ProjectX.Characters
{
	[System.Serializable]
	public class HeadLookConstraints
	{
		/// <summary>
		/// Ranges assume minLookDist &lt;= maxLookDist and nearCancelDist below minLookDist;
		/// otherwise the weight falls off wrongly.
		/// </summary>
		[Tooltip("determines how much the body is involved in the LookAt IK")]
		[Range(0.0f, 1.0f)][SerializeField] float bodyWeight = 0.2f;
		[Range(0.0f, 1.0f)][SerializeField][Tooltip("determines how much the head is involved in the LookAt IK")] float headWeight = 0.8f;
		/// <summary>
		/// Degrees from the forward axis: 40 gives cos 0.766 as the dot-product threshold.
		/// </summary>
		[SerializeField][Range(0.0f, 180.0f)][Tooltip("apex angle of the cone used to determine if a character should try and look at something interesting")] float maxLookAngle = 40.0f;
		[SerializeField][Tooltip("furthest distance away that a character will try and look at something")] float maxLookDist = 30f;
		[SerializeField][Tooltip("at this distance and closer the full look at IK effect will be used")] float minLookDist = 5f;
		[SerializeField][Tooltip("any closer than this distance the head look will be deactivated")] float nearCancelDist = 1.8f;

		public float BodyWeight { get { return this.bodyWeight; } }
		public float HeadWeight { get { return this.headWeight; } }
		public float MaxLookAngle { get { return this.maxLookAngle; } }
		public float MaxLookDist { get { return this.maxLookDist; } }
		public float MinLookDist { get { return this.minLookDist; } }
		public float NearCancelDist { get { return this.nearCancelDist; } }
	}

	/// <summary>
	/// Attach to Char_* in child of Character/Models/
	/// </summary>
	public class XCharacterIK : MonoBehaviour
	{
		/// <summary>
		/// Default headlook constraints if no other one speified by an ability that uses IK
		/// </summary>
		[SerializeField] private HeadLookConstraints defualtConstraints;

        /// <summary>
        /// Swapped for an ability's constraints in UpdateHeadLook; squared limits must be
        /// recomputed after each swap.
        /// </summary>
        private HeadLookConstraints currentConstraints;

		[Tooltip("how often to update the head look target position and weight")]
		[SerializeField] float updateHeadLookRate = 0.1f;

        [Tooltip("how often to update check if headlook should be enabled or disabled base on the character LOD")]
        [SerializeField]
        float checkLODRate = 0.1f;

        [Tooltip("control which LODs have headlook active")]
        [SerializeField] int maxHeadLookLOD = 1;

        /// <summary>
        /// Static so staggering spreads across every character spawned, not per instance.
        /// </summary>
        static int currentLodCheckStagger = 0;

        private const int MAX_LOD_CHECK_STAGGER = 10;

		/// <summary>
		/// Animator for the character
		/// </summary>
		private Animator animator;

		/// <summary>
		/// current headlook weight
		/// </summary>
		float targetLookWeight;

		/// <summary>
		/// currnt headlook weight to use for the animator
		/// </summary>
		float lookWeight;

		/// <summary>
		/// cosine of the max headlook angle used with dot product test
		/// </summary>
		float cosLookAngle;

		/// <summary>
		/// ower limit squared distance for headlook
		/// </summary>
		float minLookDistSq;

		/// <summary>
		/// upper limit squared distance for headlook
		/// </summary>
		float maxLookDistSq;

		/// <summary>
		/// squared distance that will cancel the headlook because the target is too close and can wigg the character
		/// </summary>
		float nearCancelDistSq;

		/// <summary>
		/// object to look at
		/// </summary>
		private GameObject lookTarget;

		/// <summary>
		/// An object to transition to look at after the weight transitions to zero
		/// </summary>
		private GameObject nextLookTarget;

		/// <summary>
		/// Attack ability if available
		/// </summary>
		XPlayerAttack attackAbility;

		/// <summary>
		/// Vigentte Ability if available
		/// </summary>
		Vignette vignetteAbility;
		
		PerformHullabaloo hullabalooAbility;

        /// <summary>
        /// XPlayer (characters should have player component)
        /// </summary>
        XPlayer player;

		/// <summary>
		/// Local player if the character belongs to a player (not an NPC)
		/// </summary>
		XPlayer localPlayer;	

		/// <summary>
		/// character's ablities
		/// </summary>
		CharacterAbilities characterAbilities;

		/// <summary>
		/// last active ablity used in update to determine to use the ability's head look constraints or defaults
		/// </summary>
		Ability ativeAbility;

		private LODGroup lodGroup = null;
		private Vector3 headLookOffset;
		private WaitForSeconds lodCheckWait = null;
		private WaitForSeconds headLookWait = null;
		private IEnumerator headLookCR = null;
		private IEnumerator checkLODCR = null;
		/// <summary>
		/// Cleared by the DisableHeadlook event; reset to true on ability change or creation.
		/// </summary>
		private bool headlookEnabled = true;

        // Init
        //------------------------------------------------------------------------------
        void Awake()
        {
            EventHandler.RegisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
			EventHandler.RegisterEvent(gameObject, "EnableHeadlook", OnEnableHeadlook);
			EventHandler.RegisterEvent(gameObject, "DisableHeadlook", OnDisableHeadlook);
            
			// Cached once so the coroutines allocate no wait objects per loop; rates changed after
			// Awake have no effect.
			lodCheckWait = new WaitForSeconds(this.checkLODRate);
			headLookWait = new WaitForSeconds(this.updateHeadLookRate);

			lookWeight = 0;
			targetLookWeight = 0;
			lookTarget = null;
			nextLookTarget = null;
            currentConstraints = this.defualtConstraints;
			ativeAbility = null;

			// Needs currentConstraints set first, which is why the assignment comes before it.
			CaluateAngleAndDistLimits();
        }

        // Clean up
        //------------------------------------------------------------------------------
        void OnDestroy()
        {
            EventHandler.UnregisterEvent<bool, bool>(gameObject, Events.GetEventIDString(EventID.CharacterCreated), OnCharacterCreated);
			EventHandler.UnregisterEvent(gameObject, "EnableHeadlook", OnEnableHeadlook);
			EventHandler.UnregisterEvent(gameObject, "DisableHeadlook", OnDisableHeadlook);
			
			if (this.headLookCR != null)
			{
				StopCoroutine(this.headLookCR);
				this.headLookCR = null;
			}
			
			if (this.checkLODCR != null)
			{
				StopCoroutine(this.checkLODCR);
				this.checkLODCR = null;
			}
        }           

		/// <summary>
		/// Check it the target is in cone abover the character
		/// </summary>
		/// <param name="targetPos">Target position</param>
		/// <returns></returns>
		private bool CheckLookAngle(Vector3 targetPos)
		{
			// Uses the character root, not the head, so height differences count toward the angle.
			Vector3 dirToTarget = targetPos - transform.position;
			dirToTarget.Normalize();

			float dp = Vector3.Dot(transform.forward, dirToTarget);

			// Equal to cos means exactly on the cone edge, counted as inside.
			if (dp >= cosLookAngle)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Caculate the cosine of the angle and the lower and upper squared limits of the distance
		/// </summary>
		void CaluateAngleAndDistLimits()
		{
			// Cos avoids an acos per check: 40 degrees gives 0.766.
			this.cosLookAngle = Mathf.Cos(Mathf.Deg2Rad * currentConstraints.MaxLookAngle);
			this.minLookDistSq = currentConstraints.MinLookDist * currentConstraints.MinLookDist;
			this.maxLookDistSq = currentConstraints.MaxLookDist * currentConstraints.MaxLookDist;
			this.nearCancelDistSq = currentConstraints.NearCancelDist * currentConstraints.NearCancelDist;
		}

		/// <summary>
		/// Calculate the target look weight usind the squared ditance
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		private float CalculateLookWeight(Vector3 position)
		{
			Vector3 toTarget = position - transform.position;
			
			// Zero when min and max distances match, but then the interpolation branch is never
			// reached.
			float den = (this.maxLookDistSq - this.minLookDistSq);
			
			// Too far or too close both give zero so the head releases rather than snapping.
			if (toTarget.sqrMagnitude >= this.maxLookDistSq || toTarget.sqrMagnitude < this.nearCancelDistSq)
			{
				return 0.0f;
			}
			else if (toTarget.sqrMagnitude <= this.minLookDistSq)
			{
				return 1.0f;
			}
			else
			{
				// it = st/(ub-lb)
				return 1.0f - ((toTarget.sqrMagnitude - this.minLookDistSq) / den);
			}
		}

		/// <summary>
		/// get the current best target for the character
		/// </summary>
		/// <returns></returns>
		private GameObject GetBestLookTarget()
		{
			GameObject lookTargetObject = null;
			
			// Hullabaloo target beats vignette partners when both exist.
			if (this.hullabalooAbility && this.hullabalooAbility.IsActive)
			{
				lookTargetObject = this.hullabalooAbility.HullabalooTargetObject;
				if (lookTargetObject != null)
				{
					return lookTargetObject;
				}
			}
			
			lookTargetObject = GetVignetteCharacterToLookAt();
			if (lookTargetObject != null) 
			{
				return lookTargetObject;
			}
			
			return null;
		}		

		/// <summary>
		/// Update the look at target
		/// </summary>
		/// <param name="targetObject">Game Onjbect</param>
		private void UpdateLookAtObject(GameObject targetObject)
		{
			if (targetObject != null && CheckLookAngle(targetObject.transform.position))
			{
				// The current target is switched only when it is the same object, none, or fully
				// faded; otherwise the old target fades out first.
				if (this.lookTarget == targetObject || this.lookTarget == null || (this.targetLookWeight == 0 && this.lookWeight == 0))
				{
					this.lookTarget = targetObject;

					// 1.5 above the root approximates head height.
					Vector3 targetPos = this.lookTarget.transform.position + new Vector3 (0, 1.5f, 0);
					this.targetLookWeight = CalculateLookWeight(targetPos);
					
					// update the weight here so we start turning head more quickly
					if (this.targetLookWeight > 0)
					{
						// Offset is stored from the character so the look point follows our
						// movement until the next refresh.
						this.headLookOffset = targetPos - transform.position;
					}
				}
				else
				{
					this.nextLookTarget = targetObject;
					// Fade to zero; UpdateLookAtWeight hands over to nextLookTarget once
					// lookWeight reaches zero.
					this.targetLookWeight = 0;
				}
			}
			else
			{
				this.nextLookTarget = null;
				this.targetLookWeight = 0;
			}
		}	

		/// <summary>
		/// Gte the local player object
		/// </summary>
		/// <returns></returns>			
		GameObject GetLocalPlayerObject()
		{
			// get the local player
			if (this.localPlayer == null)
			{
				// Cached after the first find; if not yet spawned it is retried on each call.
				this.localPlayer = PlayerManager.Instance.GetLocalPlayer();
			}
			
			if (this.localPlayer != null)
			{
				return this.localPlayer.gameObject;
			}
			
			return null;
		}

		/// <summary>
		/// Update the look at weight based on the target weight;
		/// </summary>
		private void UpdateLookAtWeight()
		{
			// smoothly transition to the target look weight
			if (this.targetLookWeight != this.lookWeight)
			{
				// Step of deltaTime means a full 0 to 1 blend takes about one second.
				this.lookWeight = Mathf.MoveTowards(this.lookWeight, this.targetLookWeight, Time.deltaTime);
				
				// The switch happens only at zero, so the head never jumps between targets
				// mid-look.
				if (this.lookWeight <= 0)
				{
					// just transition to a new target are the active target when the look at weihgt hit zero
					if (this.nextLookTarget != null)
					{
						Vector3 targetPos = this.nextLookTarget.transform.position + new Vector3 (0, 1.5f, 0);
						this.targetLookWeight = CalculateLookWeight(targetPos);
						
						if (this.targetLookWeight > 0)
						{
							this.lookTarget = this.nextLookTarget;
							this.headLookOffset = targetPos - transform.position;
						}
						else
						{
							this.lookTarget = null;
						}
						
						this.nextLookTarget = null;
					}
					else
					{
						this.lookTarget = null;
					}
				}
			}
		}

		XActor GetActorByNetId(uint id)
		{
			// Players are checked first, so an ID held by both resolves to the player.
			XActor actor = PlayerManager.Instance.GetPlayerByNetId(id);
			if (actor == null) {
				actor = NPCManager.Instance.GetNPCByID(id);
			}

			return actor;
		}

		/// <summary>
		/// Get a possible vignette interactor to look at
		/// </summary>
		/// <returns></returns>
		GameObject GetVignetteCharacterToLookAt()
		{
			if (this.vignetteAbility == null) {
				return null;
			}
		
			// current state and owner has a vignette interactable
			if (!this.vignetteAbility.IsVignetting)
			{
				return null;
			}
		
			VignetteInteractable interact = this.vignetteAbility.TargetVignette;
			
			if (interact == null)
			{
				return null;
			}
			
			// Needs at least two in use; a lone user has nobody to look at.
			if ((interact.MaxUsers <= 1) || (interact.GetNumUsedInteractors() <= 1))
			{
				return null;
			}
			
			// Pick the other interactor(s), move around to look at the leader
			XActor actor = GetActorByNetId(interact.LeaderId.Value);
			if (actor == null) {
				return null;
			}

			if (actor.gameObject == gameObject)
			{
				// we are the lead - look at whoever is not the leader
				XActor target = actor;
				// The leader looks at the first other interactor that still resolves to an actor.
				foreach(NetworkInstanceId theID in interact.GetInteractorIDs())
				{
					if (target.netId != theID)
					{
						actor = GetActorByNetId (theID.Value);
						// If none resolve, actor stays as the leader itself and the character
						// looks at itself.
						if(actor) {
							break;
						}
					}
				}
			}

			if (actor == null)
			{
				return null;
			}

			if (!CheckLookAngle(actor.transform.position))
			{
				return null;
			}
			
			return actor.gameObject;
		}

		// Update the look at weight
		//------------------------------------------------------------------------------
		void Update()
		{
			// Animator is null until OnCharacterCreated, so nothing blends before that.
			if (this.animator != null)
			{
				UpdateLookAtWeight();
			}
		}
		
		IEnumerator CheckLOD(int startDelayFrames)
		{	
			// Waits the staggered frame count so characters spawned together do not check on one
			// frame.
			while(startDelayFrames > 0)
			{
				startDelayFrames--;
				yield return null;
			}

			LOD[] lods = null;

			while(this.animator != null)
			{		
				// false lods if there are no renderers in the group
				// eventually headlook should only be performed on
				// PC or high end machines
				int LodLevel = MAX_LOD_CHECK_STAGGER;
				
				if (this.lodGroup == null)
				{
					lods = null;
					this.lodGroup = GetComponentInChildren<LODGroup>(gameObject);
				}
				
				if (lods == null || lods.Length == 0)
				{
					// refrehse lods
					if (this.lodGroup != null)
					{
						lods = this.lodGroup.GetLODs();

					}
				}

				if (lods != null)
				{
					// find the current lod and use the correct head look
					for (int i = 0; i < lods.Length; ++i)
					{
						// The first LOD whose first renderer is visible is the one shown; 0 is
						// highest detail.
						if (lods[i].renderers.Length > 0 && lods[i].renderers[0].isVisible)
						{
							LodLevel = i;
							break;
						}
					}
				}

				// Set weights to zero based on LOD (this is necesary because lod.renderer.isVisible can return false for some reason)
				if (LodLevel <= this.maxHeadLookLOD)
				{
					if (this.headLookCR == null)
					{
						this.headLookCR = UpdateHeadLook();
						StartCoroutine(this.headLookCR);
					}
				}
				else
				{
					if (this.headLookCR != null)
					{
						// Weight is zeroed at once, not faded, since the character is too far to
						// notice.
						this.lookWeight = 0;
						this.lookTarget = null;

						StopCoroutine(this.headLookCR);
						this.headLookCR = null;
					}
				}

				// Without an LODGroup the check runs once and stops; headlook stays as that pass
				// left it.
				if (this.lodGroup == null)
				{
					this.checkLODCR = null;
					yield break;
				}
				
				yield return this.lodCheckWait;
			}

			this.checkLODCR = null;
		}
		
		IEnumerator UpdateHeadLook()
		{
			// note: on character creation the character ablities will not generate aa beats until start which
			// comes after OnCharacterCreated; Instead of using an event to send the current ability, we just
			// check periodically
			while (this.animator != null)
			{
				// find out if the character should use default lookat contrains or to use ability overides
				if (this.characterAbilities)
				{
					Ability activeAblity = this.characterAbilities.GetActiveAbility();
					
					// Constraints change only when the active ability changes, not every tick.
					if (activeAblity != this.ativeAbility)
					{							
						this.ativeAbility = activeAblity;
                        CharacterAbility ability = this.ativeAbility as CharacterAbility;
						
						// A new ability re-enables headlook even after a DisableHeadlook event.
						this.headlookEnabled = true;
						
						if (ability == null || !ability.OverrideHeadlookConstraints)
						{
							currentConstraints = defualtConstraints;
							CaluateAngleAndDistLimits();
						}
						else
						{
							currentConstraints = ability.HeadlookConstraints;
							CaluateAngleAndDistLimits();
						}
					}
				}
			
				if(this.headlookEnabled)
				{
					GameObject lookAt = this.GetBestLookTarget();
					
					// update for local player
					if (this.player != null && this.player.isLocalPlayer && this.attackAbility != null)
					{
						// look at the attack victim if there is nothing better to look at
						if (lookAt == null && this.attackAbility.Victim != null)
						{
							lookAt = this.attackAbility.Victim;        
						}
					}
					else if (lookAt == null)
					{
						lookAt = this.GetLocalPlayerObject();
					}
					
					this.UpdateLookAtObject(lookAt);
				}
				
				// Also called from Update; this call adds one step per tick so blending runs a
				// little faster while active.
				UpdateLookAtWeight();
				
				yield return this.headLookWait;	
			}
			
			this.headLookCR = null;
		}
		
		// Handle character created event
		//------------------------------------------------------------------------------
		void OnCharacterCreated(bool bChange, bool forceShow)
		{
			// May fire more than once; checkLODCR null check stops a second LOD coroutine.
			this.headlookEnabled = true;

			this.animator = Utility.GetComponentForType<Animator>(gameObject);
			this.attackAbility = Utility.GetComponentForType<XPlayerAttack>(gameObject);
			this.vignetteAbility = Utility.GetComponentForType<Vignette>(gameObject); 
			this.hullabalooAbility = Utility.GetComponentForType<PerformHullabaloo>(gameObject);
			this.player = Utility.GetComponentForType<XPlayer>(gameObject);
			this.characterAbilities = Utility.GetComponentForType<CharacterAbilities>(gameObject);
			this.lodGroup = GetComponentInChildren<LODGroup>(gameObject);

			// spread the updates out to each frame when spawning
			// this is because there could several characters ont he ame frame needing to check it lod level viz (frustum visability)
			// otherwise stagger the lod check so we will not have n characters checking at once
			if (this.animator && this.checkLODCR == null)
			{
				this.checkLODCR = CheckLOD(currentLodCheckStagger);
				StartCoroutine(this.checkLODCR);

				currentLodCheckStagger++;
				// Delays cycle 0 through 10 frames, so every 11th character shares a frame.
				if (currentLodCheckStagger > MAX_LOD_CHECK_STAGGER)
				{
					currentLodCheckStagger = 0;
				}
			}
		}
		
		// Handle headlook enabled
		//------------------------------------------------------------------------------
		void OnEnableHeadlook()
		{
			this.headlookEnabled = true;
		}

		// Handle headlook dosabled
		//------------------------------------------------------------------------------
		void OnDisableHeadlook()
		{
			this.headlookEnabled = false;
			// Only the target drops; the weight fades out through UpdateLookAtWeight.
			this.targetLookWeight = 0;
		}

		// Update IK
		//------------------------------------------------------------------------------
		void OnAnimatorIK()
		{
			// A zero offset means no target position was ever set, so IK is skipped.
			if (this.animator && this.lookWeight > 0 && this.lookTarget != null && this.headLookOffset.sqrMagnitude > 0)
			{
				this.animator.SetLookAtWeight(this.lookWeight, currentConstraints.BodyWeight, currentConstraints.HeadWeight);
				this.animator.SetLookAtPosition(transform.position + this.headLookOffset);
			}
		}
	}
}
