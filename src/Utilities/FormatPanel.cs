/*
 * Lets a format help panel follow the modal's tab changes by connecting the base class's
 * HandleStepChanged to the modal's OnTabChanged event.
 */
using UnityEngine;

using PELVOTIX.Navigation;

namespace PELVOTIX.Utilities
{
    public class FormatPanel : StateElement<FormatModal.Tabs>
    {
        [SerializeField] FormatModal modal;
        public override void Subscribe()
        {
            // Without a modal assigned the panel subscribes to nothing and never changes state.
            if(modal != null)
            {
                modal.OnTabChanged += HandleStepChanged; 
            }
        }

        public override void UnSubscribe()
        {
            if(modal != null)
            {
                modal.OnTabChanged -= HandleStepChanged; 
            }
        }
    }
}
