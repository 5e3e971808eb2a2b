/*
 * A preset button that applies a fixed height and width to a RatioPickerPanel, or swaps the
 * panel's two values.
 */
using UnityEngine;

namespace PELVOTIX.Utilities {
    public class RatioPreset : MonoBehaviour {
        [SerializeField] private RatioPickerPanel ratio;
        [SerializeField] private int height = 1;
        [SerializeField] private int width = 1;

        public void ApplyRatio() {
            // Each setter refreshes on its own, so the first Refresh briefly combines the new
            // height with the old width.
            ratio.SetHeight(height);
            ratio.SetWidth(width);
        }
        public void Switch() {
            ratio.Switch();
        }
    }
}
