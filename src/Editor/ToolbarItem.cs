/*
 * Shows or hides its GameObject according to ToolbarManager's current mode, using ShouldDisplay
 * from StateElement.
 */
using UnityEngine;
using PELVOTIX.Navigation;

namespace PELVOTIX.Editor
{
    public class ToolbarItem : StateElement<ToolbarManager.ToolBarMode>
    {

        public override void Start()
        {
            base.Start();
            // Applies the current mode once at start, so an item created after the last
            // OnModeChanged still gets the right visibility. It skips this when no ToolbarManager
            // exists yet.
            if (ToolbarManager.Instance != null)
            {
                HandleStepChanged(ToolbarManager.Instance.CurrentMode);
            }
        }

        public override void Subscribe()
        {
            ToolbarManager.OnModeChanged += HandleStepChanged;
        }

        public override void UnSubscribe()
        {
            ToolbarManager.OnModeChanged -= HandleStepChanged;
        }

        protected override void HandleStepChanged(ToolbarManager.ToolBarMode newStep)
        {
            gameObject.SetActive(ShouldDisplay(newStep));
        }
    }
}
