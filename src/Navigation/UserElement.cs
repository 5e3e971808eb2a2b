using PELVOTIX;
using UnityEngine;

namespace PELVOTIX.Navigation
{
    /// <summary>
    /// Shows or hides itself according to the selector step.
    /// </summary>
    public class UserElement : StateElement<UserSelector.UserSelectionStep>
    {
        public override void Subscribe()
        {
            // Nothing is subscribed while the selector does not exist yet. The current step is
            // applied at once so the element does not wait for the next change.
            if (UserSelector.Instance != null)
            {
                UserSelector.OnUserStepChanged += HandleStepChanged;
                var step = UserSelector.Instance.GetCurrentStep();
                HandleStepChanged(step);
            }
        }

        /// <summary>
        /// Detaches from the static event even when the selector is already destroyed.
        /// </summary>
        public override void UnSubscribe()
        {
            UserSelector.OnUserStepChanged -= HandleStepChanged;
        }

    }
}
