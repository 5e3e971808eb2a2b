/*
 * Drives one tab header of the import modal. It listens to the modal nav bar's two change events
 * and restyles its label, icon and underline bar depending on whether the new state is its own
 * tab. The normal event animates the bar over 0.2 seconds through a coroutine, while the forced
 * event sets the final bar offsets at once. Clicking asks the nav bar to switch to this tab, which
 * then raises the events back to every tab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.UI;

namespace PELVOTIX.Navigation
{
    public class ImportModalTab : MonoBehaviour
    {
        [SerializeField] private ImportModalNavBar NavBar;
        [SerializeField] private ImportModalNavBar.ImportModalNavBarState tab;

        [SerializeField] private Text label;
        [SerializeField] private Image bar;
        [SerializeField] private Graphic icon;

        /// <summary>
        /// Flipped by each UpdateBar call so that an animation already running can tell it has been
        /// replaced.
        /// </summary>
        private bool coroutineToggler;

        private void Start()
        {
            NavBar.OnSideBarStateChanged += HandleTabChanged;
            NavBar.OnSideBarStateChangedForced += HandleTabChangedForced;
        }

        public void OnClick()
        {
            if (NavBar != null)
            {
                NavBar.DisplayTab(tab);
            }
        }

        private void HandleTabChanged(ImportModalNavBar.ImportModalNavBarState newState)
        {
            // Skipped while inactive, since StartCoroutine cannot run on an inactive object; such
            // a tab keeps its old look.
            if (isActiveAndEnabled)
            {
                if (newState == tab)
                {
                    label.font = FontManager.Instance.GetFont(FontManager.FontType.REGULAR);
                    Color col = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
                    label.color = col;
                    icon.color = col;
                    StartCoroutine(UpdateBar(true));
                    return;
                }

                label.font = FontManager.Instance.GetFont(FontManager.FontType.LIGHT);
                Color gCol = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
                label.color = gCol;
                icon.color = gCol;
                StartCoroutine(UpdateBar(false));
            }
        }

        private void HandleTabChangedForced(ImportModalNavBar.ImportModalNavBarState newState)
        {
            if (isActiveAndEnabled)
            {
                if (newState == tab)
                {
                    label.font = FontManager.Instance.GetFont(FontManager.FontType.REGULAR);
                    Color col = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
                    label.color = col;
                    icon.color = col;

                    // The selected bar spans the full width, with a height of 4 set through
                    // offsetMax.y.
                    Vector2 min = Vector2.zero;
                    Vector2 max = new Vector2(0, 4);
                    bar.rectTransform.offsetMin = min;
                    bar.rectTransform.offsetMax = max;
                    return;
                }

                label.font = FontManager.Instance.GetFont(FontManager.FontType.LIGHT);
                Color gCol = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
                label.color = gCol;
                icon.color = gCol;

                // The unselected bar is inset by 150 on each side.
                Vector2 gMin = new Vector2(150, 0);
                Vector2 gMax = new Vector2(-150, 4);
                bar.rectTransform.offsetMin = gMin;
                bar.rectTransform.offsetMax = gMax;
            }
        }

        private IEnumerator UpdateBar(bool isActive)
        {
            // The value captured here is compared on each frame. Once a later call flips the
            // toggle, this run stops, so two animations do not fight over the bar.
            coroutineToggler = !coroutineToggler;
            bool t = coroutineToggler;
            Vector2 initialMin = bar.rectTransform.offsetMin;
            Vector2 initialMax = bar.rectTransform.offsetMax;
            Vector2 targetMin = isActive ? Vector2.zero : new Vector2(150, 0);
            Vector2 targetMax = isActive ? new Vector2(0, 4) : new Vector2(-150, 4);
            float timeElapsed = 0f;
            float animationDuration = 0.2f;
            while (timeElapsed < animationDuration)
            {
                if (t != coroutineToggler)
                {
                    yield break; ;
                }
                // SmoothStep eases the progress: at 0.1 s of 0.2 s the factor is 0.5, so an
                // offsetMin.x moving from 0 to 150 sits at 75.
                bar.rectTransform.offsetMin = Vector2.Lerp(initialMin, targetMin, Mathf.SmoothStep(0f, 1f, timeElapsed / animationDuration));
                bar.rectTransform.offsetMax = Vector2.Lerp(initialMax, targetMax, Mathf.SmoothStep(0f, 1f, timeElapsed / animationDuration));
                timeElapsed += Time.deltaTime;
                yield return null;
            }
        }
    }
}
