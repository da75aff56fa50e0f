using UnityEngine;

namespace SELDELOR.UI
{
    // Need to keep this here so we don't have to modify the UILoadingScreenManager
    // in another namesapce
    [System.Serializable]
    public class UILoadingScreenBasicDataItem : UILoadingScreenAbstractDataItem
    {
        /// <summary>
        /// Key for picking this entry when a loading screen of this type is requested, such as
        /// MainMenu.
        /// </summary>
        public UILoadingScreenBasicType type;
    }

    /// <summary>
    /// data implementation for the loading screen
    /// </summary>
    [CreateAssetMenu(fileName = "UILoadingScreenBasicData", menuName = "SELDELOR/UILoadingScreenManager/UILoadingScreenBasicData", order = 1)]
    public class UILoadingScreenBasicData : UILoadingScreenAbstractData<UILoadingScreenBasicDataItem>
    {
    }
}
