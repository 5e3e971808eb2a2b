/*
 * Shows a colour picker panel when this element is clicked and hides it again on the next left
 * press outside the panel. IsDisplayed is the shared flag that keeps the opening and closing paths
 * apart.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVOTIX.Drawings
{
    public class ColorPickerDraw : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private CanvasGroup ColorPicker;
        [SerializeField] private ColorSelector ColorSelector;
        [SerializeField] private bool IsDisplayed;

        public void Update()
        {
            if (IsDisplayed && Input.GetMouseButtonDown(0))
            {
                // The mouse position is mapped into the picker's local space with no camera, as
                // for an overlay canvas; a press that falls outside its rect hides and disables
                // the picker.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(ColorPicker.GetComponent<RectTransform>(), Input.mousePosition, null, out Vector2 position))
                {
                    if (!ColorPicker.GetComponent<RectTransform>().rect.Contains(position))
                    {
                        IsDisplayed = false;
                        ColorPicker.alpha = 0;
                        ColorPicker.blocksRaycasts = false;
                        ColorPicker.interactable = false;
                    }
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsDisplayed)
            {
                IsDisplayed = true;

                ColorPicker.alpha = 1;
                ColorPicker.blocksRaycasts = true;
                ColorPicker.interactable = true;
            }
        }
    }
}
