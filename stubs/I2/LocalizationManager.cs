// Stand-in for I2 Localization's LocalizationManager and ScriptLocalization, so the game's localised text works outside the engine: terms and languages come from one CSV file in I2's import layout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    /// <summary>Supplies values for the {[PARAM]} placeholders of translations.</summary>
    public interface ILocalizationParamsManager
    {
        string GetParameterValue(string Param);
    }

    /// <summary>
    /// Holds the languages and terms, the current language, and the parameter managers. The data is read once, on first
    /// use, from the CSV named by env I2_LOCALIZATION_CSV, else &lt;Application.dataPath&gt;/Localization.csv, else
    /// Localization.csv beside the program. Layout: header "Key", optional "Type"/"Desc", then one column per
    /// language ("English" or "English [en]"); one row per term ("Category/Name").
    /// </summary>
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public const string LanguagePrefKey = "I2 Language";

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static List<ILocalizationParamsManager> ParamManagers = new List<ILocalizationParamsManager>();

        private static List<string> s_Languages;
        private static Dictionary<string, string[]> s_Terms;
        private static string s_Current;
        internal static readonly List<Localize> s_Components = new List<Localize>();


        public static string CurrentLanguage
        {
            get { Init(); return s_Current; }
            set
            {
                Init();
                int i = IndexOfLanguage(value);
                if (i < 0 || s_Languages[i] == s_Current) return;
                s_Current = s_Languages[i];
                PlayerPrefs.SetString(LanguagePrefKey, s_Current);
                LocalizeAll(true);
            }
        }


        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            Init();
            return new List<string>(s_Languages);
        }




        /// <summary>The term's text in the current language (or the one given); false when the term or its text is missing.</summary>
        public static bool TryGetTermTranslation(string Term, out string Translation, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            Init();
            Translation = null;
            if (string.IsNullOrEmpty(Term)) return false;
            string[] row;
            if (!s_Terms.TryGetValue(Term, out row)) return false;
            int lang = IndexOfLanguage(overrideLanguage ?? s_Current);
            if (lang < 0 || lang >= row.Length || string.IsNullOrEmpty(row[lang])) return false;
            Translation = applyParameters ? ApplyParameters(row[lang], localParametersRoot) : row[lang];
            return true;
        }

        /// <summary>The term's text, or null when it has none.</summary>
        public static string GetTermTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            string t;
            TryGetTermTranslation(Term, out t, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
            return t;
        }

        public static string GetTranslation(string Term, bool FixForRTL = true, int maxLineLengthForRTL = 0, bool ignoreRTLnumbers = true, bool applyParameters = false, GameObject localParametersRoot = null, string overrideLanguage = null)
        {
            return GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreRTLnumbers, applyParameters, localParametersRoot, overrideLanguage);
        }

        /// <summary>Replaces each {[NAME]} with the value from the parameter managers on the root object, then the global ones; unknown ones stay.</summary>
        public static string ApplyParameters(string translation, GameObject localParametersRoot)
        {
            if (string.IsNullOrEmpty(translation) || translation.IndexOf("{[", StringComparison.Ordinal) < 0) return translation;
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            while (pos < translation.Length)
            {
                int open = translation.IndexOf("{[", pos, StringComparison.Ordinal);
                int close = open < 0 ? -1 : translation.IndexOf("]}", open + 2, StringComparison.Ordinal);
                if (close < 0) { sb.Append(translation, pos, translation.Length - pos); break; }
                sb.Append(translation, pos, open - pos);
                string name = translation.Substring(open + 2, close - open - 2);
                string value = GetParameterValue(name, localParametersRoot);
                sb.Append(value ?? translation.Substring(open, close + 2 - open));
                pos = close + 2;
            }
            return sb.ToString();
        }

        private static string GetParameterValue(string name, GameObject root)
        {
            if (root != null)
            {
                foreach (Component c in root.GetComponents<Component>())
                {
                    ILocalizationParamsManager m = c as ILocalizationParamsManager;
                    if (m == null) continue;
                    string v = m.GetParameterValue(name);
                    if (v != null) return v;
                }
            }
            foreach (ILocalizationParamsManager m in ParamManagers.ToArray())
            {
                if (m == null || (m is UnityEngine.Object && !(UnityEngine.Object)m)) continue;
                string v = m.GetParameterValue(name);
                if (v != null) return v;
            }
            return null;
        }

        /// <summary>Refreshes every enabled Localize component and raises OnLocalizeEvent.</summary>
        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize l in s_Components.ToArray()) if (l) l.OnLocalize(Force);
            if (OnLocalizeEvent != null) OnLocalizeEvent();
        }

        /// <summary>Reads the terms from the given CSV file, replacing what was loaded.</summary>
        public static void LoadCsv(string path)
        {
            s_Languages = new List<string>();
            s_Terms = new Dictionary<string, string[]>();
            if (path != null && File.Exists(path))
            {
                Parse(File.ReadAllText(path));
            }
            string saved = PlayerPrefs.GetString(LanguagePrefKey, "");
            int i = IndexOfLanguage(saved);
            s_Current = i >= 0 ? s_Languages[i] : (s_Languages.Count > 0 ? s_Languages[0] : "");
        }

        private static void Init()
        {
            if (s_Terms != null) return;
            LoadCsv(FindSource());
        }

        private static string FindSource()
        {
            string env = Environment.GetEnvironmentVariable("I2_LOCALIZATION_CSV");
            if (!string.IsNullOrEmpty(env)) return env;
            string data = Path.Combine(Application.dataPath, "Localization.csv");
            if (File.Exists(data)) return data;
            return Path.Combine(AppContext.BaseDirectory, "Localization.csv");
        }

        private static int IndexOfLanguage(string language)
        {
            if (string.IsNullOrEmpty(language)) return -1;
            int i = s_Languages.IndexOf(language);
            return i >= 0 ? i : s_Languages.FindIndex(l => string.Equals(l, language, StringComparison.OrdinalIgnoreCase));
        }

        private static void Parse(string text)
        {
            List<List<string>> rows = ReadCsv(text);
            if (rows.Count == 0) return;
            List<string> header = rows[0];
            List<int> langColumns = new List<int>();
            for (int c = 1; c < header.Count; c++)
            {
                string h = header[c].Trim();
                if (h.Length == 0 || h.Equals("Type", StringComparison.OrdinalIgnoreCase) || h.Equals("Desc", StringComparison.OrdinalIgnoreCase)) continue;
                string name = h;
                int b = h.IndexOf('[');
                if (b > 0 && h.EndsWith("]")) name = h.Substring(0, b).Trim();
                langColumns.Add(c);
                s_Languages.Add(name);
            }
            for (int r = 1; r < rows.Count; r++)
            {
                List<string> row = rows[r];
                if (row.Count == 0 || string.IsNullOrEmpty(row[0].Trim())) continue;
                string[] texts = new string[langColumns.Count];
                for (int i = 0; i < langColumns.Count; i++) texts[i] = langColumns[i] < row.Count ? row[langColumns[i]] : "";
                s_Terms[row[0].Trim()] = texts;
            }
        }

        // RFC 4180 style: commas, quoted fields with "" escapes and line breaks inside quotes.
        private static List<List<string>> ReadCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            int i = 0;
            if (text.Length > 0 && text[0] == '\uFEFF') i = 1;
            for (; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"')
                    {
                        if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                        else quoted = false;
                    }
                    else field.Append(ch);
                }
                else if (ch == '"') quoted = true;
                else if (ch == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString()); field.Clear();
                    rows.Add(row); row = new List<string>();
                }
                else field.Append(ch);
            }
            if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }

    /// <summary>Script access to the terms: Get answers null for a term with no text.</summary>
    public static class ScriptLocalization
    {
        public static string Get(string Term) { return LocalizationManager.GetTranslation(Term); }
    }

    /// <summary>Marks a string field as holding a term (the editor shows a popup of the terms).</summary>
    public class TermsPopup : PropertyAttribute
    {
        public TermsPopup(string filter = null) { }
    }
}
