/*
 * Asset holding one popup's info so it can be set up in the editor.
 */
using UnityEngine;


namespace SELDELOR.UI
{
    [CreateAssetMenu(fileName = "PopupData", menuName = "ProjectX/Frontend/PopupData", order = 1)]
    public class PopupData : ScriptableObject
    {
        public UIPopupBox.PopupInfo info;
    }
}
