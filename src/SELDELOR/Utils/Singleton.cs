using UnityEngine;

namespace SELDELOR.Utils
{
	/// <summary>
	/// A scene-wide single instance of T. Instance returns the live component of type T, finding it
	/// in the loaded scenes or creating it on a new GameObject the first time it is asked for.
	/// Derived classes declare their own Awake and Start, so none is declared here.
	/// </summary>
	public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = (T)FindObjectOfType(typeof(T));

					if (instance == null)
					{
						GameObject singleton = new GameObject(typeof(T).Name);
						instance = singleton.AddComponent<T>();
					}
				}

				return instance;
			}
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
				instance = null;
		}

		/// <summary>
		/// Ends what the manager is doing and returns it to its initial state.
		/// </summary>
		public virtual void Terminate()
		{
		}
	}
}
