using UnityEngine;
namespace PELVOTIX.Utilities {
    public class PreCutPicker : MonoBehaviour {
        private PreCutButton currentOption;
        /// <summary>
        /// Keeps a single focused PreCutButton and unhighlights the previous one. Refocusing the
        /// same option only highlights it again.
        /// </summary>
        public void Focus(PreCutButton option) {
            if (currentOption != null && currentOption != option) {
                currentOption.Highlight(false);
            }
            option.Highlight(true);
            currentOption = option;
        }

        public void OnClick() {
            // With nothing focused, confirming does nothing.
            if (currentOption != null) {
                currentOption.Select();
            }
        }

    }
}
