/*
 * Switch drawn as a slider whose value and background color slide between off (0, disabledColor)
 * and on (1, enabledColor). A click flips the state, animates it and raises OnValueChanged.
 * SetValue sets the state from code without raising the event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace PELVOTIX.UI {
    public class ToggleButton : MonoBehaviour, IPointerClickHandler {
        [SerializeField] private Slider slider;
        [SerializeField] private Color disabledColor = Color.gray, enabledColor = Color.red;

        private bool isToggle;

        [System.Serializable]
        class BoolEvent : UnityEvent<bool> { }
        [SerializeField] private BoolEvent OnValueChanged;

        public virtual void SetValue(bool b) {
            isToggle = b;
            // Coroutines can't start on an inactive object, so in that case the end state is set
            // at once.
            if ( gameObject.activeInHierarchy ) StartCoroutine( Animate( b ) );
            else {
                slider.value = b ? 1 : 0;
                slider.GetComponentInChildren<Image>().color = b ? enabledColor : disabledColor;
            }
        }

        public void OnPointerClick(PointerEventData eventData) {
            isToggle = !isToggle;
            SetValue( isToggle );
            OnValueChanged?.Invoke( isToggle );
        }

        IEnumerator Animate(bool toggle) {
            bool coroutineId = toggle;

            float animationDuration = .3f;
            float initialValue = toggle ? slider.value : (1f - slider.value);
            // Starts partway through, in proportion to the slider's progress toward the target:
            // turning off with the slider at 0.25 gives t = 0.225 of 0.3 s.
            float t = initialValue * animationDuration;

            // The first Image found on the slider or its children is the one recolored.
            Image background = slider.GetComponentInChildren<Image>();
            while (t < animationDuration) {
                // A later SetValue with the opposite value changes isToggle and ends this
                // animation.
                if(coroutineId != isToggle) yield break;

                slider.value = Mathf.Lerp( toggle ? 0 : 1, toggle ? 1 : 0, Mathf.SmoothStep( 0f, 1f, t / animationDuration ) );
                background.color = Color.Lerp(
                    toggle ? disabledColor : enabledColor,
                    toggle ? enabledColor : disabledColor,
                    Mathf.SmoothStep( 0f, 1f, t / animationDuration )
                );

                t += Time.deltaTime;
                yield return null;
            }

            // Snaps to the exact end state after the last eased frame.
            slider.value = toggle ? 1 : 0;
            background.color = toggle ? enabledColor : disabledColor;
            yield return null;
        }
    }
}
