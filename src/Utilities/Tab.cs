/*
 * Base class for tab headers that hold a state value of type T. Subclasses implement Subscribe and
 * UnSubscribe, which are called from Awake and OnDestroy, and forward change notifications to
 * HandleTabChanged. When the tab's own state equals the new state it gets the regular font, the
 * main color and an expanding bar; otherwise it gets the light font, grey and a collapsing bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities {
    public abstract class Tab<T> : MonoBehaviour {
        [SerializeField] protected T state;

        [SerializeField] private Text label;
        [SerializeField] private Image bar;
        /// <summary>
        /// Flipped by every UpdateBar call so that an older bar animation stops when a newer one
        /// starts.
        /// </summary>
        private bool coroutineToggler;

        public abstract void Subscribe();
        public abstract void UnSubscribe();
        public abstract void OnClick();

        private void Awake() {
            Subscribe();
        }
        private void OnDestroy() {
            UnSubscribe();
        }
        protected void HandleTabChanged(T newState) {
            // StartCoroutine cannot run on an inactive object, so inactive or disabled tabs skip
            // the update and keep their old style until a later notification arrives while they
            // are active.
            if (this.isActiveAndEnabled) {
                if (state.Equals(newState)) {
                    label.font = UI.FontManager.Instance.GetFont(UI.FontManager.FontType.REGULAR);
                    Color highlight = UI.ColorManager.Instance.GetColor(UI.ColorManager.ColorType.MAIN);
                    label.color = highlight;
                    StartCoroutine(UpdateBar(true));
                } else {
                    label.font = UI.FontManager.Instance.GetFont(UI.FontManager.FontType.LIGHT);
                    Color neutral = UI.ColorManager.Instance.GetColor(UI.ColorManager.ColorType.GREY);
                    label.color = neutral;
                    StartCoroutine(UpdateBar(false));
                }
            }
        }
        private IEnumerator UpdateBar(bool isActive) {
            coroutineToggler = !coroutineToggler;
            bool tmpSwitch = coroutineToggler;
            Vector2 initialMin = bar.rectTransform.offsetMin;
            Vector2 initialMax = bar.rectTransform.offsetMax;
            // When active, the horizontal offsets are zero so the bar spans its anchors. When
            // inactive, it is inset by 175 from each side. offsetMax.y stays at 4 in both cases.
            Vector2 targetMin = isActive ? Vector2.zero : new Vector2(175f, 0);
            Vector2 targetMax = isActive ? new Vector2(0f, 4f) : new Vector2(-175f, 4f);

            float t = 0;
            float animationDuration = 0.2f;
            // Animates over 0.2 s with SmoothStep and abandons the animation as soon as a newer
            // call flips the toggle.
            while (t < animationDuration) {
                if (tmpSwitch != coroutineToggler)
                    yield break;
                bar.rectTransform.offsetMin = Vector2.Lerp(initialMin, targetMin, Mathf.SmoothStep(0, 1, t / animationDuration));
                bar.rectTransform.offsetMax = Vector2.Lerp(initialMax, targetMax, Mathf.SmoothStep(0, 1, t / animationDuration));

                t += Time.deltaTime;
                yield return null;
            }
        }
    }
}
