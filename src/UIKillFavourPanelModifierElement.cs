/*
 * Extends the score row for modifiers. The float overload shows the value and type texts with the
 * score to one decimal place and passes 0 to the base display. The int overload hides those texts
 * and uses the base behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIKillFavourPanelModifierElement : UIKillFavourPanelElement
{

    
    [SerializeField, Tooltip("Where the value of the modifier will be displayed")]
    private TextMeshProUGUI valueText = null;
    [Tooltip("Where the type of modifier will be displayed, eg. multiply/add")]
    [SerializeField]
    private TextMeshProUGUI typeText = null;

    public override void Set(string locTerm, float score)
    {
        SetTextActive(true);
        base.Set(locTerm, 0);
        // Formats to at most one decimal place, so 1.5 shows as "1.5" and 2.0 as "2".
        valueText.text = score.ToString("0.#");
    }

    /// <summary>
    /// Changes active state only when it differs from the requested value, so repeated calls leave
    /// the objects alone.
    /// </summary>
    private void SetTextActive(bool newActiveVal)
    {
        if(valueText != null && valueText.gameObject.activeSelf != newActiveVal)
        {
            valueText.gameObject.SetActive(newActiveVal);
        }

        if(typeText != null && typeText.gameObject.activeSelf != newActiveVal)
        {
            typeText.gameObject.SetActive(newActiveVal);
        }
    }

    public override void Set(string locTerm, int score)
    {
        SetTextActive(false);
        base.Set(locTerm, score);
    }
}
