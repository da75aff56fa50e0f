/*
 * Lets the ServerConfigManager singleton open and close this popup through its SetupPopup and
 * ClosePopup events, subscribed in Awake and removed in OnDestroy.
 */
using SELDELOR.UI;
using SELDELOR.Utils;
using ProjectX;

namespace ServerConfigList
{
	public class UICreateServerPopupBox : UIPopupBox
	{
		protected override void Awake()
		{
			if (Singleton<ServerConfigManager>.Instance != null)
			{
				Singleton<ServerConfigManager>.Instance.SetupPopup += new ServerConfigManager.SetupPopupHandler(Setup);
				Singleton<ServerConfigManager>.Instance.ClosePopup += new ServerConfigManager.ClosePopupHandler(Close);
			}

			base.Awake();
		}

		protected void OnDestroy()
		{
			if (Singleton<ServerConfigManager>.Instance != null)
			{
				// A new delegate for the same instance method compares equal, so this removes the
				// one added in Awake.
				Singleton<ServerConfigManager>.Instance.SetupPopup -= new ServerConfigManager.SetupPopupHandler(Setup);
				Singleton<ServerConfigManager>.Instance.ClosePopup -= new ServerConfigManager.ClosePopupHandler(Close);
			}
		}
	}
}
