// Stand-in for the Easy Steam Leaderboard library's RFG_ESL_Singleton<T>: one lasting instance of a behaviour, made on first use.
using UnityEngine;

namespace EasySteamLeaderboard
{
	public class RFG_ESL_Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		/// <summary>The scene's instance if there is one, else a new object kept across scene loads.</summary>
		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
					if (instance == null)
					{
						GameObject holder = new GameObject(typeof(T).Name);
						instance = holder.AddComponent<T>();
						DontDestroyOnLoad(holder);
					}
				}
				return instance;
			}
		}

		protected virtual void Awake()
		{
			if (instance == null) instance = this as T;
			else if (instance != this) Destroy(gameObject);
		}

		protected virtual void OnDestroy()
		{
			if (instance == this) instance = null;
		}
	}
}
