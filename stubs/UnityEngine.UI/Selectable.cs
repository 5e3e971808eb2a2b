// Stand-in for Unity's UnityEngine.UI selectables (Selectable, ColorBlock, Button, Toggle, Slider, Scrollbar), written from what src/ calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
    }

    // Holds the interactable state and takes the selection on a press; the colour transition is not drawn.
    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = new ColorBlock { normalColor = Color.white };

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        // Interactable, and no enclosing enabled CanvasGroup forbids interaction (up to one that ignores its parents).
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable)
                    {
                        return false;
                    }
                    if (g.enabled && g.ignoreParentGroups)
                    {
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unity's Select returns without effect when there is no current EventSystem, but this
        /// stub uses EventSystem.current unchecked.
        /// </summary>
        public virtual void Select()
        {
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable())
            {
                Select();
            }
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    /// <summary>
    /// Unity's Button also fires onClick on a submit event from keyboard or gamepad, but this stub
    /// raises it only on a left-button pointer click.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                m_OnClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value);
        }

        private void Set(bool value)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            onValueChanged.Invoke(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value, true); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value, true); }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { m_WholeNumbers = value; Set(m_Value, true); }
        }

        public float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => m_MinValue == m_MaxValue ? 0 : Mathf.Clamp01((value - m_MinValue) / (m_MaxValue - m_MinValue));
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        private void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (notify)
            {
                onValueChanged.Invoke(v);
            }
        }

        // The value follows the pointer along the slider's own rect, left to right.
        private void UpdateDrag(PointerEventData eventData)
        {
            var rt = (RectTransform)transform;
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable() && rt.rect.width > 0
                && RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, eventData.position, null, out Vector2 local))
            {
                normalizedValue = Mathf.Clamp01((local.x - rt.rect.xMin) / rt.rect.width);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            UpdateDrag(eventData);
        }

        public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);
    }

    /// <summary>
    /// Unity's Scrollbar lets the user drag its handle or click its track to change the value, but
    /// this stub has no pointer handling beyond Selectable's, so a press only selects it.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] private float m_Value;
        [SerializeField] private float m_Size = 0.2f;

        public ScrollEvent onValueChanged = new ScrollEvent();

        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_Value != v)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public float size
        {
            get => m_Size;
            set => m_Size = Mathf.Clamp01(value);
        }
    }
}
