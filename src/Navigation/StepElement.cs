/*
 * Shows or hides a panel by project step, following either the project editing flow or the
 * creation flow as chosen by isInCreation. It applies the current step as soon as it subscribes.
 */
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class StepElement : StateElement<StateManager.ProjectCreationStep>
    {
        [SerializeField] private bool isInCreation;

        public override void Subscribe()
        {
            // Without a state manager nothing is subscribed, and the panel keeps its scene look.
            if (StateManager.Instance != null)
            {
                if (!isInCreation)
                {
                    StateManager.OnStepChanged += HandleStepChanged;
                    StateManager.ProjectCreationStep step = StateManager.Instance.GetCurrentStep();
                    HandleStepChanged(step);
                }
                else
                {
                    StateManager.OnCreationStepChanged += HandleStepChanged;
                    StateManager.ProjectCreationStep step = StateManager.Instance.GetCurrentCreationStep();
                    HandleStepChanged(step);
                }
            }
        }

        public override void UnSubscribe()
        {
            // Both handlers are removed, because removing a handler that was never added does
            // nothing, so the flag need not be checked.
            StateManager.OnStepChanged -= HandleStepChanged;
            StateManager.OnCreationStepChanged -= HandleStepChanged;
        }
    }
}
