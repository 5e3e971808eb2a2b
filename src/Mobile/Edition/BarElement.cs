/*
 * Shows or hides its GameObject whenever the Bar state changes, using the inherited ShouldDisplay
 * test on the new state.
 */
using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Mobile.Edition
{
    public class BarElement : StateElement<Bar.BarState>
    {
        public override void Subscribe()
        {
            Bar.OnStateChanged += HandleStepChanged;
        }

        public override void UnSubscribe()
        {
            Bar.OnStateChanged -= HandleStepChanged;
        }

        protected override void HandleStepChanged(Bar.BarState newStep)
        {
            gameObject.SetActive(ShouldDisplay(newStep));
        }
    }
}
