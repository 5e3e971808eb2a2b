/*
 * Recolours a tool button when the drawing tool changes. It highlights the button when
 * ShouldDisplay accepts the new tool and greys it out otherwise. Subscribe and UnSubscribe must be
 * paired, because the static OnToolChanged event keeps a reference to this handler.
 */
using PELVOTIX.Navigation;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using PELVOTIX.UI;

namespace PELVOTIX.Drawings {
    public class ToolToggle : StateElement<DrawProperties.DrawTool> {
        [SerializeField] private Image backGround;
        [SerializeField] private Image icon;
        [SerializeField] private Text text;

        public override void Subscribe() {
            DrawProperties.OnToolChanged += HandleStepChanged;
        }

        public override void UnSubscribe() {
            DrawProperties.OnToolChanged -= HandleStepChanged;
        }

        protected override void HandleStepChanged(DrawProperties.DrawTool newStep) {
            // Selected buttons get a MAIN background with a white icon and text. All other buttons
            // get a white background with a GREY icon and text.
            if (ShouldDisplay(newStep)) {
                backGround.color = ColorManager.Instance.GetColor(ColorManager.ColorType.MAIN);
                icon.color = Color.white;
                text.color = Color.white;
            }
            else {
                backGround.color = Color.white;
                icon.color = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
                text.color = ColorManager.Instance.GetColor(ColorManager.ColorType.GREY);
            }
        }
    }
}
