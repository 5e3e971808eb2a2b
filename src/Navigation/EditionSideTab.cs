/*
 * One clickable side-bar tab. A click asks the bar to show this tab. On each change the tab for
 * the new state gets the regular font, main colour and a widening underline, while the others get
 * the light font, grey and a shrinking one. The underline animates in a coroutine that stops when
 * a newer animation starts.
 */
using PELVOTIX.Editor;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Navigation
{
    public class EditionSideTab : MonoBehaviour
    {
        [SerializeField]
        EditionSideBar SideBar;

        [SerializeField]
        EditionSideBar.SideBarState tab;

        [SerializeField]
        Text label;
        [SerializeField]
        Image bar;

        private bool coroutineToggler = false;

        // Start is called before the first frame update
        void Start()
        {
            SideBar.OnSideBarStateChanged += HandleTabChanged;
        }

        public void OnClick()
        {
            if (SideBar != null)
            {
                SideBar.DisplayTab(tab);
            }
        }

        void HandleTabChanged(EditionSideBar.SideBarState newState)
        {
            // Disabled tabs skip the update entirely and keep their old look when re-enabled.
            if (this.isActiveAndEnabled)
            {
                if (newState == tab)
                {
                    this.label.font = FontManager.Instance.GetFont(FontManager.FontType.REGULAR);
                    Color col = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
                    this.label.color = col;
                    StartCoroutine(UpdateBar(true));
                }
                else
                {
                    this.label.font = FontManager.Instance.GetFont(FontManager.FontType.LIGHT);
                    Color col = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
                    this.label.color = col;
                    StartCoroutine(UpdateBar(false));
                }
            }
            
        }

        IEnumerator UpdateBar(bool isActive)
        {
            // Each call flips the shared flag and keeps its own copy; a running older animation
            // sees the mismatch on its next frame and stops, so the newer one owns the bar.
            coroutineToggler = !coroutineToggler;
            bool current = coroutineToggler;
            Vector2 initialMin = bar.rectTransform.offsetMin;
            Vector2 initialMax = bar.rectTransform.offsetMax;
            // Active: offsetMin (0,0) and offsetMax (0,4) span the full width at 4 units high.
            // Inactive: an inset of 85 on each side. Halfway through (t = 0.1 s), SmoothStep gives
            // 0.5, so offsetMin.x moving from 85 to 0 sits at 42.5.
            Vector2 targetMin = (isActive) ? Vector2.zero : new Vector2(85, 0);
            Vector2 targetMax = (isActive) ? new Vector2(0, 4) : new Vector2(-85, 4);
            float t = 0;
            float animationDuration = 0.2f;

            while (t < animationDuration)
            {
                if(current != coroutineToggler)
                {
                    yield break;
                }
                
                bar.rectTransform.offsetMin = Vector2.Lerp(initialMin, targetMin, Mathf.SmoothStep(0, 1, t / animationDuration));
                bar.rectTransform.offsetMax = Vector2.Lerp(initialMax, targetMax, Mathf.SmoothStep(0, 1, t / animationDuration));
                t += Time.deltaTime;
                yield return null;
            }

            // The loop can end short of the target, so the final offsets are set exactly.
            bar.rectTransform.offsetMin = targetMin;
            bar.rectTransform.offsetMax = targetMax;
        }
    }
}
