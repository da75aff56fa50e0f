/*
 * Adds no members to UIPopupBox and behaves exactly as its base.
 */
using SELDELOR.UI;
using SELDELOR.Utils;
using ProjectX;

namespace ServerConfigList
{
	public class UIJoinServerPopupBox : UIPopupBox
	{
	}
}
