/*
 * Shows one labelled score row: a localised label plus either a number inside a group or a set of
 * icon images lit up to the score. Awake caches the label's text component and its starting
 * colour, so Set can restore that colour after Disable has tinted the label. Set shows the score
 * and hides the dash; Disable tints the label and dash, shows the dash and zeroes the score. The
 * methods are virtual so subclasses can change how values are shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIKillFavourPanelElement : MonoBehaviour
{
    [SerializeField]
    private I2.Loc.Localize localizeElement = null;
    private TextMeshProUGUI tmpElement;
    [SerializeField]
    private TextMeshProUGUI favourValue = null;

    [SerializeField]
    private GameObject favourGroup = null;
    [SerializeField]
    private Image [] favourElements = null;
    [SerializeField]
    private TextMeshProUGUI tmpDash = null;

    private Color defaultColour;

    private void Awake()
    {
        if(localizeElement != null)
        {
            tmpElement = localizeElement.GetComponent<TextMeshProUGUI>();

            if(tmpElement != null)
            {
                defaultColour = tmpElement.color;
            }
        }
        else
        {
            Debug.LogError("UIKillFavourPanelElement::Awake - no Localize element setup.");
        }

        if(favourElements == null)
        {
            Debug.LogError("UIKillFavourPanelElement::Awake - favourElements not setup correctly");
        }

        if(tmpDash == null)
        {
            Debug.LogError("UIKillFavourPanelElement::Awake - tmpDash not setup correctly");
        }
    }

    /// <summary>
    /// Truncates toward zero before showing the score, so 2.9 shows as 2 and -0.5 as 0.
    /// </summary>
    public virtual void Set(string locTerm, float score)
    {
        Set(locTerm, (int)score);
    }

    public virtual void Set(string locTerm, int score)
    {
        if(localizeElement != null)
        {
            localizeElement.SetTerm(locTerm);

            if(tmpElement != null && tmpElement.color != defaultColour)
            {
                tmpElement.color = defaultColour;
            }
        }

        SetFavour(score);
        if(tmpDash != null)
        {
            tmpDash.enabled = false;
        }
    }

    public virtual void Disable(string locTerm, Color disableColour)
    {
        if(localizeElement != null)
        {
            localizeElement.SetTerm(locTerm);
        }

        if(tmpElement != null && tmpElement.color != disableColour)
        {
            tmpElement.color = disableColour;
        }

        SetFavour(0);
        if(tmpDash != null)
        {
            tmpDash.enabled = true;

            if(tmpDash.color != disableColour)
            {
                tmpDash.color = disableColour;
            }
        }
    }

    /// <summary>
    /// The number display wins when both of its references are set, and a value of 0 or less hides
    /// its group. Otherwise icons are lit in order: 5 icons with a value of 3 lights the first
    /// three. A value larger than the icon count leaves the icons as they were, and a negative
    /// value turns them all off.
    /// </summary>
    protected virtual void SetFavour(int value)
    {
        if(favourValue != null && favourGroup != null)
        {
            if(value > 0)
            {
                favourGroup.SetActive(true);
                favourValue.text = string.Format("{0}", value);
            }
            else
            {
                favourGroup.SetActive(false);
            }
        }
        else if(favourElements != null && favourElements.Length >= value)
        {
            for(int i = 0; i < favourElements.Length; ++i)
            {
                if(i < value)
                {
                    favourElements[i].enabled = true;
                }
                else
                {
                    favourElements[i].enabled = false;
                }
            }
        }
    }
}
