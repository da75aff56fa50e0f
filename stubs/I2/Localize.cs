// Stand-in for I2 Localization's Localize and LocalizationParamsManager components, so the game's localised labels work outside the engine.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>
    /// Puts the translation of Term (with its {[PARAM]}s filled and TermPrefix/TermSuffix around it) into the text
    /// component on its GameObject, when enabled, when the term is set, and when the language changes.
    /// A term without text leaves the label as it is.
    /// </summary>
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;
        public string mTermSecondary = string.Empty;
        public string TermPrefix = string.Empty;
        public string TermSuffix = string.Empty;

        private string lastLanguage;

        public string Term { get { return mTerm; } set { SetTerm(value); } }

        /// <summary>The secondary term (the font asset's name); kept, as no fonts are drawn here.</summary>
        public string SecondaryTerm { get { return mTermSecondary; } set { mTermSecondary = value; } }

        private void Awake()
        {
            if (!LocalizationManager.s_Components.Contains(this)) LocalizationManager.s_Components.Add(this);
        }

        private void OnEnable()
        {
            if (!LocalizationManager.s_Components.Contains(this)) LocalizationManager.s_Components.Add(this);
            OnLocalize();
        }

        private void OnDestroy()
        {
            LocalizationManager.s_Components.Remove(this);
        }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary)) mTerm = primary;
            OnLocalize(true);
        }

        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy)) return;
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && language == lastLanguage) return;
            lastLanguage = language;

            string text;
            if (!LocalizationManager.TryGetTermTranslation(mTerm, out text)) return;
            text = (TermPrefix ?? "") + LocalizationManager.ApplyParameters(text, gameObject) + (TermSuffix ?? "");

            TMPro.TMP_Text tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null) { tmp.text = text; return; }
            UnityEngine.UI.Text uiText = GetComponent<UnityEngine.UI.Text>();
            if (uiText != null) uiText.text = text;
        }
    }

    /// <summary>Parameters for the Localize components on its GameObject (and for everyone, when global).</summary>
    public class LocalizationParamsManager : MonoBehaviour, ILocalizationParamsManager
    {
        [System.Serializable]
        public struct ParamValue
        {
            public string Name, Value;
        }

        public List<ParamValue> _Params = new List<ParamValue>();
        public bool _IsGlobalManager = false;

        public string GetParameterValue(string ParamName)
        {
            foreach (ParamValue p in _Params) if (p.Name == ParamName) return p.Value;
            return null;
        }

        public void SetParameterValue(string ParamName, string ParamValue, bool localize = true)
        {
            bool found = false;
            for (int i = 0; i < _Params.Count; i++)
            {
                if (_Params[i].Name != ParamName) continue;
                _Params[i] = new ParamValue { Name = ParamName, Value = ParamValue };
                found = true;
                break;
            }
            if (!found) _Params.Add(new ParamValue { Name = ParamName, Value = ParamValue });
            if (localize)
                foreach (Localize l in GetComponents<Localize>()) l.OnLocalize(true);
        }

        private void OnEnable()
        {
            if (_IsGlobalManager && !LocalizationManager.ParamManagers.Contains(this)) LocalizationManager.ParamManagers.Add(this);
        }

        private void OnDisable()
        {
            LocalizationManager.ParamManagers.Remove(this);
        }
    }
}
