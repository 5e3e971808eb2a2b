/*
 * Shows a lock toggle as either its initial image or a pressed overlay. Switch flips it and passes
 * the new state to ToolbarManager, and Refresh loads the state from an item.
 */
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVOTIX.Editor
{
    public class ToolMenuBooleanActionItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject initImage;
        [SerializeField]
        private CanvasGroup pressedDisplay;

        private bool state = false;

        public void ChangeDisplay(bool on)
        {
            state = on;
            pressedDisplay.alpha = on ? 1 : 0;
            initImage.SetActive(!on);
        }

        public void Switch()
        {
            state = !state;
            ChangeDisplay(state);
            ToolbarManager.Instance.UpdateLockState(state);

        }

        public void Refresh(Item AssetReference)
        {
            // A null item leaves the current state and display unchanged.
            if (AssetReference != null)
            {
                state = AssetReference.GetIsLocked();
                ChangeDisplay(state);
            }
        }
    }
}
