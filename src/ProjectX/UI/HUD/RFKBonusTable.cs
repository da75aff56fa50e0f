/*
 * Shows star rows for two reward bonuses and one penalty each time a level starts. SetupStars is
 * subscribed to the StartLevel event in Awake and unsubscribed in OnDestroy. It reads the
 * humiliation and hunter-kill rewards and the innocent-kill penalty from RewardManager. A bonus
 * row is hidden when its value is zero or less, and each star array lights as many stars as the
 * value.
 */
using UnityEngine;

using SELDELOR.Utils;
using SELDELOR.UI.SceneManagement;
using ProjectX.CoreGameLoop;

namespace ProjectX.UI.HUD
{
    public class RFKBonusTable : MonoBehaviour
    {
        [SerializeField]
        private GameObject humiliationLayoutElement;
        [SerializeField]
        private GameObject hunterLayoutElement;
        [SerializeField]
        private GameObject[] humiliationStars;
        [SerializeField]
        private GameObject[] hunterStars;
        [SerializeField]
        private GameObject[] innocentKillStars;

        private void Awake()
        {
            Opsive.ThirdPersonController.EventHandler.RegisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.StartLevel), SetupStars);
        }

        private void OnDestroy()
        {
            Opsive.ThirdPersonController.EventHandler.UnregisterEvent(EventSystem.Events.GetEventIDString(EventSystem.EventID.StartLevel), SetupStars);
        }

        private void SetupStars()
        {
            int humiliationBonus = RewardManager.Instance.GetRewardFor(BonusAction.Humiliation);

            // A value of zero or less hides the whole row, and its stars keep whatever state they
            // had before.
            if (humiliationBonus > 0)
            {
                humiliationLayoutElement.SetActive(true);
                ActivateStars(humiliationStars, humiliationBonus);
            }
            else
            {
                humiliationLayoutElement.SetActive(false);
            }

            int hunterBonus = RewardManager.Instance.GetRewardFor(BonusAction.HunterKill);

            if (hunterBonus > 0)
            {
                hunterLayoutElement.SetActive(true);
                ActivateStars(hunterStars, hunterBonus);
            }
            else
            {
                hunterLayoutElement.SetActive(false);
            }

            // The penalty row is never hidden; a penalty of 0 turns all of its stars off.
            ActivateStars(innocentKillStars, RewardManager.Instance.GetPenaltyFor(PenaltyAction.InnocentKill));
        }

        private void ActivateStars(GameObject[] starArray, int howMany)
        {
            // With 5 stars and howMany 3, indices 0 to 2 are shown and 3 to 4 are hidden. A
            // howMany above the length lights every star, and a negative one lights none.
            for(int i = 0;i < starArray.Length;++i)
            {
                starArray[i].SetActive(i < howMany);
            }
        }
    }
}
