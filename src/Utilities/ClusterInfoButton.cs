/*
 * Shows an info panel and its background while the pointer is over the button, and toggles the
 * panel when the button is clicked. Both CanvasGroups are switched together, so the panel and its
 * background always appear and disappear at the same time. The panel also closes whenever
 * ModalManager raises its dismiss event; that handler is added in Start and removed in OnDestroy.
 */
using PELVOTIX.Mobile.Edition;
using Unity.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVOTIX.Utilities 
{
    public class ClusterInfoButton : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {

        [SerializeField] CanvasGroup canvasGroup;
        [SerializeField] CanvasGroup background;

        void Start()
        {
            ModalManager.dissmissModal += Hide;
        }
        void OnDestroy()
        {
            ModalManager.dissmissModal -= Hide;
        }

        public void OnPointerClick(PointerEventData data)
        {
            // An exact alpha of 1 is read as shown, which only Show sets. With a mouse, entering
            // the button has already shown the panel, so a click there hides it.
            if(canvasGroup.alpha == 1)
            {
                Hide();
                return;
            }
            Show();
        }

        public void OnPointerEnter(PointerEventData data)
        {
            Show();
        }

        public void OnPointerExit(PointerEventData data)
        {
            Hide();
        }

        public void Show()
        {
            canvasGroup.alpha = 1;
            canvasGroup.interactable = true;
            canvasGroup.blocksRaycasts = true;
            background.alpha = 1;
            background.interactable = true;
            background.blocksRaycasts = true;
        }

        public void Hide()
        {
            canvasGroup.alpha = 0;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;
            background.alpha = 0;
            background.interactable = false;
            background.blocksRaycasts = false;
        }
    }
}
