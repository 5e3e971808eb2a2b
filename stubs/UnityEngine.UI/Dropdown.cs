// Stand-in for Unity's UnityEngine.UI.Dropdown (options, value, caption; the option list is not shown), written from what src/ calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;

            public OptionData() { }

            public OptionData(string text)
            {
                this.text = text;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get => m_Options;
            set { m_Options = value; RefreshShownValue(); }
        }

        public int value
        {
            get => m_Value;
            set => Set(value);
        }

        // As in Unity: the value is clamped to the options, and nothing happens with no options or no change.
        private void Set(int input)
        {
            if (input == m_Value || m_Options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, m_Options.Count - 1);
            RefreshShownValue();
            onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText != null)
            {
                captionText.text = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)].text : "";
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>
        /// Empty, as this stub never opens an option list; Unity's Hide closes the open list.
        /// </summary>
        public void Hide() { }
    }
}
