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
        /// Only detaches while the selector instance exists.
        /// </summary>
        public override void UnSubscribe()
        {
            if (UserSelector.Instance != null)
            {
                UserSelector.OnUserStepChanged -= HandleStepChanged;
            }
        }

    }
}
