/*
 * Toggle that follows ToolTipManager's state and labels itself with the upper-cased text for the
 * help-on or help-off key.
 */
using UnityEngine;
using UnityEngine.UI;
using PELVOTIX.Utilities;

namespace PELVOTIX.UI {
    public class ToolTipToggleButton : ToggleButton {

        [SerializeField] private Text label;

        private void Start() {

            // Subscribed here and removed in OnDestroy, so a destroyed button no longer receives
            // state changes.
            ToolTipManager.OnStateChanged += SetValue;
            // The label starts with the off text, matching the initial false state.
            label.text = GameManager.Instance.GetTextForKey( "EP_help_off" ).ToUpper();
            
        }

        public override void SetValue(bool b) {
            // Clicks also go through this override, because the base click handler calls SetValue.
            base.SetValue( b );
            label.text = GameManager.Instance.GetTextForKey((b) ? "EP_help_on" : "EP_help_off" ).ToUpper();
        }

        private void OnDestroy() {
            ToolTipManager.OnStateChanged -= SetValue;
        }
    }
}
