/*
 * Gives UIScene a handle to switch an extra root object on and off through
 * SetRootGameObjectActive.
 */
using UnityEngine;

namespace SELDELOR.UI.SceneManagement
{
    public class UISceneRootObject : MonoBehaviour
    {
        public void SetRootGameObjectActive(bool set)
        {
            this.gameObject.SetActive(set);
        }
    }
}
