/*
 * Drives the option panel for the magic wand and paint bucket tools. It follows the DrawProperties
 * tool event to show the panel with the matching anchor and switches between a complete and a
 * reduced layout. It also shows the sensibility as a percentage and forwards confirm or abort to
 * the texture editor through AssetEditorManager.Instance.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Drawings
{
    public class ConfirmWandPanel : MonoBehaviour
    {
        [SerializeField] private CanvasGroup WandAnchor, PaintAnchor, Main, Complete, Reduced;
        [SerializeField] private Text SensibilityDisplay;
        [SerializeField] private Text SensibilityDisplayAlt;
        [SerializeField] private CanvasGroup ConfirmCanvas;


        private void Start()
        {
            // Subscribes to a static event; the handler is removed again in OnDestroy.
            DrawProperties.OnToolChanged += UpdateDisplay;
        }

        private void OnDestroy()
        {
            DrawProperties.OnToolChanged -= UpdateDisplay;
        }

        /// <summary>
        /// Any tool change first expands the panel. For the two tools only the anchors' alpha is
        /// switched, and for every other tool, None included, Main is hidden and disabled.
        /// </summary>
        private void UpdateDisplay(DrawProperties.DrawTool tool)
        {
            Show();

            if (tool == DrawProperties.DrawTool.MagicWand)
            {
                Main.alpha = 1;
                Main.blocksRaycasts = true;
                Main.interactable = true;
                WandAnchor.alpha = 1;
                PaintAnchor.alpha = 0;
            }
            else if (tool == DrawProperties.DrawTool.PaintBucket)
            {
                Main.alpha = 1;
                Main.blocksRaycasts = true;
                Main.interactable = true;
                WandAnchor.alpha = 0;
                PaintAnchor.alpha = 1;
            }
            else
            {
                Main.alpha = 0;
                Main.blocksRaycasts = false;
                Main.interactable = false;
            }
        }

        public void UpdateSensibilityDisplay(float sensibility)
        {
            // Sensibility is a value from 0 to 1 shown as a truncated percentage, so 0.456 is
            // shown as 45%.
            SensibilityDisplay.text = ((int)(sensibility * 100)).ToString() + "%";
            SensibilityDisplayAlt.text = SensibilityDisplay.text;
        }

        public void EnableConfirmation(bool on)
        {
            ConfirmCanvas.alpha = on ? 1 : 0;
            ConfirmCanvas.interactable = on;
            ConfirmCanvas.blocksRaycasts = on;
        }

        public void Confirm()
        {
            AssetEditorManager.Instance.Editor.ConfirmMagicWand();
        }
        public void Abort()
        {
            AssetEditorManager.Instance.Editor.AbortMagicWand();
        }

        /// <summary>
        /// The complete layout is 135 high and the reduced one is 60 high; the width keeps its
        /// current value.
        /// </summary>
        public void Show()
        {
            Complete.alpha = 1;
            Complete.interactable = true;
            Complete.blocksRaycasts = true;

            Reduced.alpha = 0;
            Reduced.interactable = false;
            Reduced.blocksRaycasts = false;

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
    }
}
