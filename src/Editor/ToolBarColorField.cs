/*
 * A toolbar color control for one text action. It paints a color on several labels and an image
 * and shows or hides a picker panel. RefreshSelection loads the selected text's color into the
 * picker without raising its event, and SetColor paints the displays and sends the color to
 * ToolbarManager. The picker is hidden whenever the component is enabled or disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class ToolBarColorField : ToolBarField<ToolbarManager.TextAction, Color>
    {
        private Color selectedColor = Color.black;

        [SerializeField]
        private CanvasGroup colorPickerDisplay;

        [SerializeField]
        private Text[] displays;

        [SerializeField]
        private Image imageDisplay;

        private bool pickerDisplayed;

        [SerializeField]
        private ColorPicker picker;

        /// <summary>
        /// Hides the picker, then shows the selected text's current color.
        /// </summary>
        private void OnEnable()
        {
            DisplayPicker(false);
            RefreshSelection();
        }

        private void OnDisable()
        {
            DisplayPicker(false);
        }

        public override void RefreshSelection()
        {
            if (ToolbarManager.Instance != null && ToolbarManager.Instance.IsTextSelected())
            {
                Color color = ToolbarManager.Instance.GetColor(action);
                picker.SetColorNoEvent(color);
                foreach (var text in displays)
                {
                    text.color = color;
                }
                imageDisplay.color = color;
            }
        }

        public override void UpdateData(Color data)
        {
            if (ToolbarManager.Instance != null)
            {
                ToolbarManager.Instance.UpdateColor(data, action);
            }
        }

        public void SetColor(Color newColor)
        {
            foreach (var text in displays)
            {
                text.color = newColor;
            }

            imageDisplay.color = newColor;

            UpdateData(newColor);
        }

        public void DisplayPicker(bool On)
        {
            pickerDisplayed = On;

            // Opening the picker for the background action first sets the background to
            // transparent and shows a white swatch.
            if (On && action == ToolbarManager.TextAction.FONTBACKGROUND)
            {
                SetColor(Color.clear);
                imageDisplay.color = Color.white;
            }

            // Alpha, interactable and blocksRaycasts change together, so a hidden panel neither
            // shows nor takes clicks.
            colorPickerDisplay.alpha = On ? 1 : 0;
            colorPickerDisplay.interactable = On;
            colorPickerDisplay.blocksRaycasts = On;
        }

        public void Switch()
        {
            DisplayPicker(!pickerDisplayed);
        }
    }
}
