/*
 * Raises a static event carrying this component's filter, so subscribers hear selections from
 * every selector instance.
 */
using UnityEngine;

public class ESL_LeaderboardFilterSelector : MonoBehaviour
{
    public ESL_LeaderboardUI.LeaderboardFilter filterType;

    public static event System.Action<ESL_LeaderboardUI.LeaderboardFilter> onFilterSelected;

    public void OnFilterSelected()
    {
        if (onFilterSelected != null)
            onFilterSelected(filterType);
    }
}
