/*
 * Base class for the grips on an item outline: it stores the owning ItemOutline passed to
 * InitHandle and gives each handle a hover effect. Each frame the handle's uniform scale eases 30%
 * of the way toward hoverSizeFactor while the pointer is over it, and back toward 1 otherwise.
 */
using PELVOTIX.Editor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Utilities
{
    public abstract class OutlineHandle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] [Range(0.8f, 1.2f)]
        protected float hoverSizeFactor = 1.1f;
        protected ItemOutline outline;
        private bool isHovering;

        void Update()
        {
            // From scale 1 with a factor of 1.1, the scale becomes 1.03 and then 1.051,
            // approaching 1.1; the step is per frame, so the speed depends on frame rate. Only x
            // is read, which keeps the scale uniform.
            transform.localScale = Vector3.one * Mathf.Lerp(transform.localScale.x, isHovering ? hoverSizeFactor : 1, 0.3f);
        }

        public void InitHandle(ItemOutline matchingOutline)
        {
            outline = matchingOutline;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            isHovering = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isHovering = false;
        }
    }
}
