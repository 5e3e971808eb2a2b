/*
 * A toolbar toggle bound to one text action. It shows pressed or released through a CanvasGroup
 * alpha and sends changes to ToolbarManager. RefreshSelection reads the state from the selected
 * text, and Switch flips it, redraws and writes it back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class ToolBarBooleanField : ToolBarField<ToolbarManager.TextAction, bool>
    {
        [SerializeField]
        private Button toggle;
        [SerializeField]
        private CanvasGroup pressedDisplay;

        private bool state;

        /// <summary>
        /// With no text selected, the last state and display are kept.
        /// </summary>
        public override void RefreshSelection()
        {
            if (ToolbarManager.Instance.IsTextSelected())


            {
                state = ToolbarManager.Instance.GetState(action);
                ChangeDisplay(state);
            }

        }

        public override void UpdateData(bool data)
        {
            ToolbarManager.Instance.UpdateState(data, action);
        }

        public void Switch()
        {
            state = !state;
            ChangeDisplay(state);
            UpdateData(state);
        }

        public void ChangeDisplay(bool on)
        {
            state = on;
            pressedDisplay.alpha = on ? 1 : 0;
        }
    }
}
