// Stand-in for the Unity UI Dropdown, and the part TextMesh Pro's TMP_Dropdown shares with it (options and selected index kept, onValueChanged raised on change; no list is drawn), so the game's scripts run outside the engine.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>What the engine's dropdown and TextMesh Pro's have in common.</summary>
    public abstract class DropdownBase : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;

            public OptionData() { }
            public OptionData(string text) { m_Text = text; }

            public string text { get => m_Text; set => m_Text = value; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] int m_Value;
        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] DropdownEvent m_OnValueChanged = new DropdownEvent();

        public List<OptionData> options { get => m_Options; set => m_Options = value ?? new List<OptionData>(); }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        // The index is kept within the options; setting the same index raises nothing.
        public int value
        {
            get => m_Value;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == m_Value) return;
                m_Value = v;
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        // The caption would be redrawn here; nothing is drawn.
        public void RefreshShownValue() { }

        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);

        public void AddOptions(List<string> options)
        {
            foreach (var s in options) this.options.Add(new OptionData(s));
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }
    }

    public class Dropdown : DropdownBase
    {
    }
}
