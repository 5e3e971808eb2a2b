/*
 * Drives the option panel for the Pen, Eraser and Biseau tools. On each DrawProperties tool event
 * it expands the panel and shows the matching anchor, or hides Main for any other tool. Show and
 * Hide switch between the complete and reduced layouts, and the size display adds px.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Drawings
{
    public class DrawOptionPanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup PenAnchor, EraserAnchor, BiseauAnchor, Main, Complete, Reduced;
        [SerializeField] private Text SensibilityDisplay;
        [SerializeField] private Text SensibilityDisplayAlt;

        private void Start()
        {
            DrawProperties.OnToolChanged += UpdateDisplay;
        }

        /// <summary>
        /// For the three tools only one anchor is fully visible and their interactivity is left
        /// alone; for any other tool Main is hidden while the anchors keep their last alpha.
        /// </summary>
        private void UpdateDisplay(DrawProperties.DrawTool tool)
        {
            Show();

            if (tool == DrawProperties.DrawTool.Pen)
            {
                Main.alpha = 1;
                Main.blocksRaycasts = true;
                Main.interactable = true;
                PenAnchor.alpha = 1;
                EraserAnchor.alpha = 0;
                BiseauAnchor.alpha = 0;
            }
            else if (tool == DrawProperties.DrawTool.Eraser)
            {
                Main.alpha = 1;
                Main.blocksRaycasts = true;
                Main.interactable = true;
                PenAnchor.alpha = 0;
                EraserAnchor.alpha = 1;
                BiseauAnchor.alpha = 0;
            }
            else if (tool == DrawProperties.DrawTool.Biseau)
            {
                Main.alpha = 1;
                Main.blocksRaycasts = true;
                Main.interactable = true;
                PenAnchor.alpha = 0;
                EraserAnchor.alpha = 0;
                BiseauAnchor.alpha = 1;
            }
            else
            {
                Main.alpha = 0;
                Main.blocksRaycasts = false;
                Main.interactable = false;
            }
        }

        public void Show()
        {
            Complete.alpha = 1;
            Complete.interactable = true;
            Complete.blocksRaycasts = true;

            Reduced.alpha = 0;
            Reduced.interactable = false;
            Reduced.blocksRaycasts = false;

            // The complete layout is 135 high and the reduced one is 60 high; the width is kept.
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 135);
        }

        public void Hide()
        {
            Complete.alpha = 0;
            Complete.interactable = false;
            Complete.blocksRaycasts = false;

            Reduced.alpha = 1;
            Reduced.interactable = true;
            Reduced.blocksRaycasts = true;

            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 60);
        }

        public void UpdateSensibilityDisplay(float sensibility)
        {
            // The value is shown with the default float formatting plus px, so 3 is shown as 3px
            // on both texts.
            SensibilityDisplay.text = sensibility.ToString() + "px";
            SensibilityDisplayAlt.text = sensibility.ToString() + "px";
        }
    }
}
