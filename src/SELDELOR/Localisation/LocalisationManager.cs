/*
 * A singleton that persists across scene loads and wraps I2 Localization. Start registers a
 * "setLanguage" console command with DebugManager and caches I2's language list, and OnDestroy
 * removes the command. The static GetLocalisedString overloads look tokens up through
 * ScriptLocalization and can fall back to the token when no translation is found.
 */
using SELDELOR.Utils;
using UnityEngine;

using System.Collections.Generic;

using I2.Loc;

namespace SELDELOR.Localisation
{
    public class LocalisationManager : Utils.Singleton<LocalisationManager>
    {
        private static bool debug = false;

        /// <summary>
        /// Cached once in Start, so setLanguage never sees a language added to I2 afterwards.
        /// </summary>
        private List<string> availableLanguages;

        private void Start()
        {
            DontDestroyOnLoad(this);

            DebugManager.Instance.RegisterCommand("setLanguage", this, SetLanguage);

            availableLanguages = LocalizationManager.GetAllLanguages(true);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            DebugManager.Instance.RemoveCommand("setLanguage", this, SetLanguage);
        }

        private void ListLanguages()
        {
            for(int i = 0; i < availableLanguages.Count; ++i)
            {
                UConsole.Log(availableLanguages[i]);
            }
        }

        /// <summary>
        /// Always returns true, including for an unknown language. Only the first argument is read;
        /// matching ignores case, and the stored spelling is what gets applied.
        /// </summary>
        public bool SetLanguage(string[] arguments)
        {
            if(arguments.Length > 0 && arguments[0] != null)
            {
                // "help" in any case lists the languages instead of setting one.
                if(arguments[0].ToLower() == "help")
                {
                    UConsole.Log("available languages for setLanguage are:");
                    ListLanguages();

                    return true;
                }

                // An argument "ENGLISH" matches a stored "English", and I2's CurrentLanguage is
                // set to "English".
                for(int i = 0; i < availableLanguages.Count; ++i)
                {
                    if (arguments[0].ToLower() == availableLanguages[i].ToLower())
                    {
                        LocalizationManager.CurrentLanguage = availableLanguages[i];
                        UConsole.Log(string.Format("language set to {0}", availableLanguages[i]));

                        return true;
                    }
                }

                UConsole.Log("language not availble! try one of the following");
                ListLanguages();
            }

            return true;
        }

        // Return the token if there is no translation and fallbackToToken is set
        public static string GetLocalisedString(string token, bool fallbackToToken = false)
        {
            // A null result is treated as an untranslated token.
            string locStr = ScriptLocalization.Get(token);

            if (locStr == null)
            {
                if (debug)
                {
                    Debug.LogFormat("LocalisationManager::GetLocalisedString - {0} is not localised", token);
                }

                if (fallbackToToken)
                {
                    locStr = token;
                }
            }

            return locStr;
        }

        // Return the token if there is no translation and fallbackToToken is set
        public static string GetLocalisedString(string token, string tokenCategory, bool fallbackToToken = false)
        {
            // Token "Play" in category "Menu" is looked up as "Menu/Play". The fallback returns
            // only "Play", without the category.
            string locStr = ScriptLocalization.Get(string.Format("{0}/{1}", tokenCategory, token));

            if(locStr == null)
            {
                if(debug)
                {
                    Debug.LogFormat("LocalisationManager::GetLocalisedString - {0}/{1} is not localised", tokenCategory, token);
                }

                if(fallbackToToken)
                {
                    locStr = token;
                }
            }

            return locStr;
        }
    }
}
