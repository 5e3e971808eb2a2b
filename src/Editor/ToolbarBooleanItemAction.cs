/*
 * Toolbar toggle for an item's lock state. Switch flips the local state, crossfades two canvas
 * groups and sends the value to ToolbarManager. RefreshSelection, subscribed to
 * ToolbarManager.LockUpdate from Start until OnDestroy, reloads the state from the current item.
 */
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Editor
{
    public class ToolbarBooleanItemAction : ToolBarField<ToolbarManager.ItemAction, bool>
    {
        [SerializeField]
        private Button toggle;
        [SerializeField]
        private CanvasGroup pressedDisplay;
        [SerializeField]
        private CanvasGroup actualDisplay;
        private bool state = false;

        void Start()
        {
            ToolbarManager.LockUpdate += RefreshSelection;
        }

        protected override void OnDestroy()
        {
            ToolbarManager.LockUpdate -= RefreshSelection;
            base.OnDestroy();

        }

        public override void RefreshSelection()
        {
            // With no current item, the last shown state is kept.
            if (ToolbarManager.Instance.GetCurrentItem() != null)
            {
                state = ToolbarManager.Instance.GetCurrentItem().GetIsLocked();
                ChangeDisplay(state);
            }

        }

        public override void UpdateData(bool data)
        {
            ToolbarManager.Instance.UpdateLockState(data);
        }

        public void Switch()
        {
            state = !state;
            ChangeDisplay(state);
            UpdateData(state);
        }

        public virtual void ChangeDisplay(bool on)
        {
            state = on;

            // The two groups take opposite alphas, so only one of them is opaque at a time.
            pressedDisplay.alpha = on ? 1 : 0;
            actualDisplay.alpha = on ? 0 : 1;
        }
    }
}
