using UnityEngine;
using SELDELOR.Localisation;

namespace SELDELOR.UI
{
	/// <summary>
	/// Handles UI Elements that are only to be displayed in development stage - we never want to show something by accident
	/// </summary>
	public class UIDevelopmentOnly : MonoBehaviour
	{
		/// <summary>
		/// Done in Start rather than Awake, so other components on this object still run their
		/// Awake once even in release builds.
		/// </summary>
		private void Start()
		{
			if (Debug.isDebugBuild == false)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
