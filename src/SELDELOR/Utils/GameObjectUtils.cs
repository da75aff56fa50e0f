using UnityEngine;
using UnityEngine.Networking;

namespace SELDELOR.Utils 
{
	public static class GameObjectUtils 
	{
		/// <summary>
		/// Sets the layer recursively.
		/// </summary>
		/// <param name="obj">Object.</param>
		/// <param name="newLayer">New layer.</param>
		public static void SetLayerRecursively(this GameObject obj, int newLayer)
		{
			if (null == obj)
			{
				return;
			}

			obj.layer = newLayer;

			foreach (Transform child in obj.transform)
			{
				if (null == child)
				{
					continue;
				}
				SetLayerRecursively(child.gameObject, newLayer);
			}
		}

		/// <summary>
		/// Resets the local transform.
		/// </summary>
		/// <param name="obj">Object.</param>
		public static void ResetLocalTransform(this GameObject obj) 
		{
			obj.transform.localPosition = Vector3.zero;
			obj.transform.localRotation = Quaternion.identity;
			obj.transform.localScale = Vector3.one;
		}

		/// <summary>
		/// Instantiates as child.
		/// </summary>
		/// <returns>The as child.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="baseObject">Base object.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static T InstantiateAsChild<T>(GameObject obj, T baseObject) where T : Component
		{
			T r = GameObject.Instantiate(baseObject) as T;
			// Setting parent keeps the world position, so the next line snaps the child to the
			// parent's origin with unit scale.
			r.transform.parent = obj.transform;
			GameObjectUtils.ResetLocalTransform (r.gameObject);

			return r;
		}

		/// <summary>
		/// Spawns as child.
		/// </summary>
		/// <returns>The as child.</returns>
		/// <param name="obj">Object.</param>
		/// <param name="baseObject">Base object.</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static T SpawnAsChild<T>(GameObject obj, T baseObject) where T : Component
		{
			T r = GameObjectUtils.InstantiateAsChild<T>(obj, baseObject);

			// Parenting and reset happen before Spawn so the spawned transform is already final.
			// NetworkServer.Spawn needs an active server.
			NetworkServer.Spawn(r.gameObject);

			return r;
		}
	}
}
