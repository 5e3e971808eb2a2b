// Stand-in for Unity's UnityEngine.UI.InputField (and the text-entry logic TMP_InputField shares), written from what src/ calls.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    // Text, focus and events of an input field: the text setter raises onValueChanged when the text
    // changes; leaving the field (deselect or DeactivateInputField) raises onEndEdit. Keys are typed by the host.
    public abstract class TextEntry : Selectable
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Graphic m_Placeholder;

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();
        public UnityEvent<string> onEndEdit = new UnityEvent<string>();

        public bool isFocused { get; private set; }

        public string text
        {
            get => m_Text;
            set => SetText(value);
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set => m_Placeholder = value;
        }

        // As in Unity, a null is compared before it becomes "": null over an empty text still reports "".
        private void SetText(string value)
        {
            bool wasNull = value == null;
            value ??= "";
            if (value == m_Text && !wasNull)
            {
                return;
            }
            m_Text = value;
            UpdateLabel();
            onValueChanged.Invoke(m_Text);
        }

        // The shown text goes to the text component; the placeholder shows only while the text is empty.
        protected void UpdateLabel()
        {
            ShowText(m_Text);
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
        }

        protected abstract void ShowText(string shown);

        private void Start() => UpdateLabel();

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable() || isFocused)
            {
                return;
            }
            isFocused = true;
            if (EventSystem.current.currentSelectedGameObject != gameObject)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            OnFocus();
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
            {
                return;
            }
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        protected virtual void OnFocus() { }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}

namespace UnityEngine.UI
{
    public class InputField : StandIn.TextEntry
    {
        [SerializeField] private Text m_TextComponent;

        public Text textComponent
        {
            get => m_TextComponent;
            set { m_TextComponent = value; UpdateLabel(); }
        }

        protected override void ShowText(string shown)
        {
            if (m_TextComponent != null)
            {
                m_TextComponent.text = shown;
            }
        }
    }
}
