/*
 * Forwards pointer enter and exit events to two UnityEvents, passing an empty string and this
 * GameObject so a single listener can tell which object was hovered.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;


namespace PELVOTIX.Utilities
{
    public class HoverBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [System.Serializable] public class HoverEvent : UnityEvent<string,GameObject> { }

        public HoverEvent OnHoverIn;
        public HoverEvent OnHoverOut;
        public void OnPointerEnter(PointerEventData data)
        {
            // The null-conditional call lets the component run with no event assigned.
            OnHoverIn?.Invoke("",this.gameObject);
        }

        public void OnPointerExit(PointerEventData data)
        {
            OnHoverOut?.Invoke("",this.gameObject);
        }
    }
}
