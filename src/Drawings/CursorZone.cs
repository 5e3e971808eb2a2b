/*
 * Reports the pointer entering this zone to the ToolPreview CursorEnter callback, if one is set,
 * and resets the cursor on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVOTIX.Drawings
{
    public class CursorZone : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            ToolPreview.instance.CursorEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            ToolPreview.instance.ResetCursor();
        }
    }
}
