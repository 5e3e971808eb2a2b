/*
 * Makes the Button on the same object interactable only while an active project exists whose
 * format is in mask. For BD_STRIP projects the orientation must also match landscapeOnly. The
 * check runs again on every EditorManager.OnFocusChanged; it is subscribed in Start and
 * unsubscribed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities {
    public class ToolbarButtonEnabler : MonoBehaviour {
        [SerializeField, Tooltip("Only for BD_STRIP")] private bool landscapeOnly;
        [SerializeField] private List<Serialization.ComicData.Format> mask;
        private Button button;

        private void Start() {
            button = GetComponent<Button>();
            // Refresh is not called here, so the button keeps its initial interactable state until
            // the first focus change.
            Editor.Global.EditorManager.OnFocusChanged += Refresh;
        }

        private void OnDestroy() {
            Editor.Global.EditorManager.OnFocusChanged -= Refresh;
        }

        private void Refresh() {
            // The null checks come before the mask lookup, so the button is disabled when no
            // project is active.
            bool isEnabled = Navigation.ProjectManager.Instance != null
                    && Navigation.ProjectManager.Instance.activeComicProject != null
                    && mask.Contains(Navigation.ProjectManager.Instance.activeComicProject.format);
            if (isEnabled && Navigation.ProjectManager.Instance.activeComicProject.format == Serialization.ComicData.Format.BD_STRIP) {
                // With landscapeOnly true the project must not be vertical; with landscapeOnly
                // false it must be vertical. Each BD_STRIP button is therefore enabled for exactly
                // one orientation.
                isEnabled &= Navigation.ProjectManager.Instance.activeComicProject.isOrientationVertical == !landscapeOnly;
            }
            button.interactable = isEnabled;
        }
    }
}
