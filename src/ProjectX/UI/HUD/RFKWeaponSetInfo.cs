/*
 * One row of the RFK table. SetupForWeapon writes the localized weapon set name into one or two
 * text fields, takes the icon from WeaponManager, and shows the reward either as stars or as a
 * number. It keeps the token "HUD/" plus the set name, so OnLocalisationChanged can translate the
 * name again. That handler stays subscribed to I2's OnLocalizeEvent for the component's lifetime.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


using SELDELOR.Localisation;

using ProjectX.Weapons;

namespace ProjectX.UI.HUD
{
    public class RFKWeaponSetInfo : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI weaponNameText;
        [SerializeField]
        private TextMeshProUGUI weaponNameText2;
        [SerializeField]
        private Image weaponIcon;
        [SerializeField]
        private GameObject[] stars;
        [SerializeField]
        private TextMeshProUGUI favourValue;

        private string setToken;

        private void Awake()
        {
            I2.Loc.LocalizationManager.OnLocalizeEvent += OnLocalisationChanged;
        }

        private void OnDestroy()
        {
            I2.Loc.LocalizationManager.OnLocalizeEvent -= OnLocalisationChanged;
        }

        public void SetupForWeapon(WeaponSet set, int numStars)
        {
            if (weaponNameText != null)
            {
                // The token is stored only when weaponNameText is assigned. Without it setToken
                // stays null and a language change does nothing.
                setToken = string.Format("HUD/{0}", set.ToString());
                // With fallback on, a missing translation shows the token itself rather than null.
                weaponNameText.text = LocalisationManager.GetLocalisedString(setToken, true);

                if(weaponNameText2 != null)
                {
                    weaponNameText2.text = weaponNameText.text;
                }
            }

            weaponIcon.sprite = SELDELOR.Utils.Singleton<WeaponManager>.Instance.GetWeaponSetSprite(set);

            // Stars take priority; favourValue is written only when the stars array is null or
            // empty.
            if (stars != null && stars.Length > 0)
            {
                for(int i = 0;i < stars.Length;++i)
                {
                    stars[i].SetActive(i < numStars);
                }
            }
            else if(favourValue != null)
            {
                favourValue.text = string.Format("{0}", numStars);
            }
        }

        //Called when the localisation changes
        private void OnLocalisationChanged()
        {
            if(setToken != null)
            {
                // No fallback here, so a missing translation keeps the current text instead of
                // replacing it with the token.
                string locStr = LocalisationManager.GetLocalisedString(setToken);

                if(locStr != null)
                {
                    if (weaponNameText != null)
                    {
                        weaponNameText.text = locStr;
                    }

                    if (weaponNameText2 != null)
                    {
                        weaponNameText2.text = locStr;
                    }
                }
                
            }
        }
    }
}
