/*
 * Styles one main navigation bar button from the state manager's tab events. The button for the
 * current tab gets the regular font, main colour, focus sprite and a full-width bar. The others
 * get the light font, grey, the unfocus sprite and a bar inset by 85 on each side. Bar changes are
 * animated over 0.2 seconds by a coroutine, and clicking asks the state manager to show this
 * button's tab.
 */
using System.Collections;
using System.Collections.Generic;
using PELVOTIX.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class NavBarButton : MonoBehaviour
    {
        [Header("Action :")]
        [SerializeField] private StateManager.NavBarTabState tab;

        [Header("Display settings :")]
        [SerializeField] private Sprite focusIcon;
        [SerializeField] private Sprite unfocusIcon;

        [Header("Prefab settings :")]
        [SerializeField] private Image icon;
        [SerializeField] private Text label;
        [SerializeField] private Image bar;
        private bool coroutineToggler;

        private void Start()
        {
            // Applies the current tab right away, so the button is styled correctly before any
            // change event arrives.
            StateManager.OnTabChanged += HandleTabChanged;
            HandleTabChanged(StateManager.Instance.GetCurrentTab());
        }

        private void OnDestroy()
        {
            // The event is static, so without this the event would keep a reference to this
            // destroyed component and keep calling it.
            StateManager.OnTabChanged -= HandleTabChanged;
        }

        public void OnClick()
        {
            if (StateManager.Instance != null)
            {
                StateManager.Instance.DisplayTab(tab);
            }
            else
            {
                Debug.Log("Unable to find StateManager instance.");
            }
        }

        private void HandleTabChanged(StateManager.NavBarTabState newState)
        {
            // A disabled button ignores the change, because a coroutine cannot start on it.
            if (isActiveAndEnabled)
            {
                if (newState == tab)
                {
                    label.font = FontManager.Instance.GetFont(FontManager.FontType.REGULAR);
                    Color col = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
                    label.color = col;
                    icon.color = col;
                    icon.sprite = focusIcon;
                    StartCoroutine(UpdateBar(true));
                    return;
                }

                label.font = FontManager.Instance.GetFont(FontManager.FontType.LIGHT);
                Color gCol = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
                label.color = gCol;
                icon.color = gCol;
                icon.sprite = unfocusIcon;
                StartCoroutine(UpdateBar(false));
            }
        }

        private IEnumerator UpdateBar(bool isActive)
        {
            // Each call flips the toggle and keeps its own copy; an older run that sees a
            // different value stops, leaving the bar to the newer animation.
            coroutineToggler = !coroutineToggler;
            bool t = coroutineToggler;
            Vector2 initialMin = bar.rectTransform.offsetMin;
            Vector2 initialMax = bar.rectTransform.offsetMax;
            Vector2 targetMin = isActive ? Vector2.zero : new Vector2(85, 0);
            Vector2 targetMax = isActive ? new Vector2(0, 4) : new Vector2(-85, 4);
            float timeElapsed = 0f;
            float animationDuration = 0.2f;
            while (timeElapsed < animationDuration)
            {
                if (t != coroutineToggler)
                {
                    yield break; ;
                }
                // At half the duration SmoothStep gives 0.5, putting offsetMin.x at 42.5 when
                // moving from 0 to 85.
                bar.rectTransform.offsetMin = Vector2.Lerp(initialMin, targetMin, Mathf.SmoothStep(0f, 1f, timeElapsed / animationDuration));
                bar.rectTransform.offsetMax = Vector2.Lerp(initialMax, targetMax, Mathf.SmoothStep(0f, 1f, timeElapsed / animationDuration));
                timeElapsed += Time.deltaTime;
                yield return null;
            }
        }
    }
}
