// Stand-in for TextMeshPro's TMP_InputField (text, focus and events as the UI InputField, plus font asset and select events), written from what src/ calls.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace TMPro
{
    public class TMP_InputField : StandIn.TextEntry
    {
        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private TMP_FontAsset m_GlobalFontAsset;

        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set { m_TextComponent = value; UpdateLabel(); }
        }

        // Sets the font of the text component and of a TMP placeholder.
        public TMP_FontAsset fontAsset
        {
            get => m_GlobalFontAsset;
            set
            {
                m_GlobalFontAsset = value;
                if (m_TextComponent != null)
                {
                    m_TextComponent.font = value;
                }
                if (placeholder is TMP_Text p)
                {
                    p.font = value;
                }
            }
        }

        protected override void ShowText(string shown)
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = shown;
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect.Invoke(text);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            onDeselect.Invoke(text);
        }
    }
}
