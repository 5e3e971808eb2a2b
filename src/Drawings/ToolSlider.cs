/*
 * Activates its GameObject only while ShouldDisplay accepts the current drawing tool. It follows
 * DrawProperties.OnToolChanged between Subscribe and UnSubscribe, which must be paired because the
 * event is static.
 */
using PELVOTIX.Navigation;
using UnityEngine;

namespace PELVOTIX.Drawings {
    public class ToolSlider : StateElement<DrawProperties.DrawTool> {
        public override void Subscribe() {
            DrawProperties.OnToolChanged += HandleStepChanged;
        }

        public override void UnSubscribe() {
            DrawProperties.OnToolChanged -= HandleStepChanged;
        }
        
        protected override void HandleStepChanged(DrawProperties.DrawTool newStep) {
            if (ShouldDisplay(newStep))
                gameObject.SetActive(true);
            else
                gameObject.SetActive(false);
        }
    }
}
