/*
 * Reacts to trigger overlaps on this object. When a collider on a layer in collisionLayer enters,
 * the BaseCharacter found on its GameObject gets EnableBodySMRs(false); when it exits, it gets
 * EnableBodySMRs(true). Both paths go through Enable, which does nothing when disableRenderers is
 * off or no BaseCharacter is found.
 */
using UnityEngine;
using ProjectX.Characters;
using SELDELOR.Utils;
using Opsive.ThirdPersonController;

namespace ProjectX
{
	namespace Camera
	{

		public class CameraCollision : MonoBehaviour {

			public bool debug = false;

			[Tooltip("Layers to include when colliding with camera.")]
			[SerializeField] LayerMask collisionLayer;
			[Tooltip("Set to true to hide Static Mesh Renderers for a Game Object if it is colliding with camera.")]
			[SerializeField] bool disableRenderers = true;

			public void OnTriggerEnter(Collider c)
			{
				// The mask test passes only layers whose bit is set in collisionLayer; a collider
				// on layer 8 passes when bit 1 << 8, value 256, is set.
				if (c.transform.gameObject != null && (collisionLayer.value & (1 << c.transform.gameObject.layer)) != 0) {
					AddObject (c.transform.gameObject);
				}
			}

			public void OnTriggerExit(Collider c)
			{
				if (c.transform.gameObject != null && (collisionLayer.value & (1 << c.transform.gameObject.layer)) != 0) {
					RemoveObject (c.transform.gameObject);
				}
			}

			public void AddObject(GameObject gameObj)
			{
				if (debug) {
					UnityEngine.Debug.LogFormat (gameObj, "Camera Collision - Add Object: {0}", gameObj.name);
				}

				Enable (gameObj, false);
			}

			public void RemoveObject(GameObject gameObj)
			{
				if (debug) {
					UnityEngine.Debug.LogFormat (gameObj, "Camera Collision - Remove Object: {0}", gameObj.name);
				}

				Enable (gameObj, true);
			}

			private void Enable(GameObject gameObj, bool bEnable)
			{
				if (disableRenderers) {

					BaseCharacter character = Utility.GetComponentForType<BaseCharacter> (gameObj);

					if (character != null) {

						character.EnableBodySMRs (bEnable);
					}

				}
			}

		}
	}
}
