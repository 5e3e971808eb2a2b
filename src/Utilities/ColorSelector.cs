/*
 * Drives a colour swatch and a popup colour picker. Start caches the picker's RectTransform and
 * hides it. On each left mouse press, Update first hides the picker if the press falls outside it,
 * then shows it if the press falls on the selector itself. Because of that order, a press on the
 * selector always ends with the picker shown.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using System;

namespace PELVOTIX.Utilities
{
    public class ColorSelector : MonoBehaviour
    {
        bool isPickerDisplayed = false;
        [SerializeField] Image colorDisplay;
        [SerializeField] CanvasGroup ColorPicker;
        RectTransform pickerTransform; 
        
        
        
        /// <summary>
        /// Needs a ColorPicker component on the same object as the picker's CanvasGroup; it is
        /// looked up on every call.
        /// </summary>
        public void setColorOfColorPicker(Color color)
        {
            ColorPicker.GetComponent<ColorPicker>().CurrentColor = color;
        }

        /// <summary>
        /// Only updates the swatch; the picker's own colour is set separately through
        /// setColorOfColorPicker.
        /// </summary>
        public void ChangeColor(Color newColor)
        {
            colorDisplay.color = newColor;
        }


        public void DisplayPicker()
        {
            isPickerDisplayed = true;
            this.ColorPicker.alpha = 1;
            this.ColorPicker.interactable = true;
            this.ColorPicker.blocksRaycasts = true;
        }

        public void HidePicker()
        {
            isPickerDisplayed = false;
            this.ColorPicker.alpha = 0;
            this.ColorPicker.interactable = false;
            this.ColorPicker.blocksRaycasts = false;
        }

        public bool IsPickerDisplayed()
        {
            return isPickerDisplayed;

        }

        void Start()
        {   
            pickerTransform = ColorPicker.gameObject.GetComponent<RectTransform>();
            HidePicker();
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (isPickerDisplayed)
                {
                    // The screen position of the mouse is converted as if it were a world point,
                    // which matches only when canvas units equal screen pixels, as with a
                    // screen-space overlay canvas.
                    if (!pickerTransform.rect.Contains(pickerTransform.InverseTransformPoint(Input.mousePosition)))
                    {
                        HidePicker();
                    }
                }

                RectTransform selectorTransform = this.gameObject.GetComponent<RectTransform>();
                if (selectorTransform.rect.Contains(selectorTransform.InverseTransformPoint(Input.mousePosition)))
                {
                    Debug.Log("Picker not displayed");
                    DisplayPicker();
                }
            }
        }
    }
}
