/*
 * Every 0.1 seconds while enabled, casts a ray from this emitter toward the local player and sends
 * the sound engine an occlusion level for this game object, based on the walls, floors or ceilings
 * in between. A coroutine started in OnEnable drives UpdateOcclusion. The target is looked up
 * lazily through the player manager, and the engine is called only when the level changes.
 */
using System.Collections;
using UnityEngine;
using ProjectX.Player;
using SELDELOR.Utils;

namespace SELDELOR.Audio
{
	public class AudioOcclusion : MonoBehaviour
	{
		[SerializeField, Tooltip("Occlusion Level for Walls between 0-1")]
		private float wallOcclusionValue = 0.6f;
		[SerializeField, Tooltip("Occlusion Level for Floors between 0-1")]
		private float floorOcclusionValue = 1.0f;
		[SerializeField, Tooltip("Occlusion Level for Ceilings between 0-1")]
		private float ceilingOcclusionValue = 1.0f;

		private Transform target;
		public  Transform Target
		{
			get
			{
				if (target == null)
				{
					XPlayer player = PlayerManager.Instance.GetLocalPlayer();
					if (player != null)
					{
						target = player.transform;
					}
				}
				return target;
			}
		}

		private float timeBetweenUpdates = 0.1f;
		private float currentOcclusion = 0f;
		private bool updateOcclusion = true;
		private float maxOcclusionValue = 1.0f;

		private IEnumerator updateCallback;
		private WaitForSeconds occlusionUpdateWait;
		/// <summary>
		/// Only layers 17, 18 and 19 are tested; UpdateOcclusion maps them to the wall, floor and
		/// ceiling values.
		/// </summary>
		private static int layerMask = 1 << 17 | 1 << 18 | 1 << 19;

		private void Awake()
		{
			// Cached once, so each wait in the loop reuses the same object.
			occlusionUpdateWait = new WaitForSeconds(timeBetweenUpdates);
		}

		private void OnEnable()
		{
			// Stopping any earlier routine first means only one update loop runs for each enable.
			if (updateCallback != null)
			{
				StopCoroutine(updateCallback);
				updateCallback = null;
			}
			updateCallback = ScheduledUpdate();
			StartCoroutine(updateCallback);
		}

		private void OnDisable()
		{
			if (updateCallback != null)
			{
				StopCoroutine(updateCallback);
				updateCallback = null;
			}
		}

		private IEnumerator ScheduledUpdate()
		{
			while (updateOcclusion)
			{
				yield return occlusionUpdateWait;
				
				UpdateOcclusion();
			}
		}

		private void UpdateOcclusion()
		{
			if (Target != null)
			{
				float maxDistance = AkSoundEngine.GetMaxRadius(this.gameObject);
				float occlusionValue = 0f;
				if (maxDistance > 0f)
				{
					Vector3 src = this.transform.position + Vector3.up;
					Vector3 dest = Target.position + Vector3.up;
					Vector3 dir = dest - src;
					float distSqr = dir.sqrMagnitude;
					// Beyond the emitter's maximum radius, or when that radius is 0, the occlusion
					// value stays 0.
					if (distSqr <= maxDistance * maxDistance)
					{
						float dist = Mathf.Sqrt(distSqr);
						Ray ray = new Ray(src, dir);
						RaycastHit[] hits = Physics.RaycastAll(ray, dist, layerMask);
						for (int i = 0; i < hits.Length; ++i)
						{
							RaycastHit hit = hits [i];
							switch (hit.collider.gameObject.layer)
							{
							case 19:
								occlusionValue = Mathf.Max (occlusionValue, ceilingOcclusionValue);
								break;
							case 17:
								occlusionValue = Mathf.Max (occlusionValue, wallOcclusionValue);
								break;
							case 18:
								occlusionValue = Mathf.Max (occlusionValue, floorOcclusionValue);
								break;
							default:
								break;
							}

							// Keeps the highest value among the hits and stops early at the cap: a
							// wall hit gives 0.6, then a floor hit raises it to 1.0 and ends the
							// loop.
							if (occlusionValue >= maxOcclusionValue)
							{
								occlusionValue = maxOcclusionValue;
								break;
							}
						}
					}
				}
				// The level is sent only when it changes; obstruction is passed as 0.
				if (currentOcclusion != occlusionValue)
				{
					currentOcclusion = occlusionValue;
					AkSoundEngine.SetObjectObstructionAndOcclusion(this.gameObject, 0u, 0f, currentOcclusion);
				}
			}
		}
	}
}
