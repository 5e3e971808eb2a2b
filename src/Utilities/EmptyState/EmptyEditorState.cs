/*
 * Shows or hides an empty-state overlay through its CanvasGroup. While shown, case selection is
 * turned off and the four move actions get do-nothing handlers; hiding turns selection back on and
 * unsubscribes those actions. group is fetched in Start, so SetActive needs Start to have run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities.EmptyState
{
    public class EmptyEditorState : MonoBehaviour
    {
        private CanvasGroup group;

        private bool Subscribed=false;

        private void Start()
        {
            group = GetComponent<CanvasGroup>();
        }

        public void SetActive(bool b)
        {
            group.alpha = b ?  1:0;
            group.blocksRaycasts = b;
            group.interactable = b;
            CaseSelector.SelectionEnable = !b;
            if (b)
            {
                InputManager.Subscribe(() => {  }, InputManager.InputAction.MoveDown);
                InputManager.Subscribe(() => {  }, InputManager.InputAction.MoveLeft);
                InputManager.Subscribe(() => {  }, InputManager.InputAction.MoveRight);
                InputManager.Subscribe(() => {  }, InputManager.InputAction.MoveUp);
                Subscribed = true;

            }
            else
            {
                // Subscribed limits unsubscribing to a hide that follows a show; a hide with no
                // prior show leaves the move actions alone.
                if(Subscribed)
                {
                    InputManager.UnSubscribe(InputManager.InputAction.MoveDown);
                    InputManager.UnSubscribe(InputManager.InputAction.MoveLeft);
                    InputManager.UnSubscribe(InputManager.InputAction.MoveRight);
                    InputManager.UnSubscribe(InputManager.InputAction.MoveUp);
                    Subscribed = false;
                }
            }
        }

        public void Show()
        {
            SetActive(true);
        }

        public void Hide()
        {
            SetActive(false);
        }
    }
}
