/*
 * Shows or hides a panel according to the main navigation tab. When a state manager exists, it
 * subscribes to tab changes and applies the current tab at once.
 */
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class TabElement : StateElement<StateManager.NavBarTabState>
    {
        public override void Subscribe()
        {
            if (StateManager.Instance != null)
            {
                StateManager.OnTabChanged += HandleStepChanged;
                StateManager.NavBarTabState state = StateManager.Instance.GetCurrentTab();
                HandleStepChanged(state);
            }
        }

        public override void UnSubscribe()
        {
            StateManager.OnTabChanged -= HandleStepChanged;
        }
    }
}
