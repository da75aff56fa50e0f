/*
 * Makes its own Button toggle a separate popup GameObject, with public show, hide and toggle
 * methods; Start applies startState as the first state.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UIServerListViewOptionsPopup : MonoBehaviour
{
    [SerializeField] private GameObject popupGameobject;
    
    private Button button;
    private bool shown;
    [SerializeField] private bool startState;

    private void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() =>
        {
            TogglePopup();
        });
    }

    private void Start()
    {
        SetPopupState(startState);
    }

    public void HidePopup()
    {
        SetPopupState(false);
    }

    public void ShowPopup()
    {
        SetPopupState(true);
    }

    public void TogglePopup()
    {
        SetPopupState(!shown);
    }

    /// <summary>
    /// shown records the last state set here, not the popup's actual active state, so TogglePopup
    /// flips that stored value.
    /// </summary>
    private void SetPopupState(bool state)
    {
        shown = state;
        popupGameobject.SetActive(shown);
    }
}
