/*
 * A scene panel that is located on demand and shows a single choice button. Choice wires that
 * button to the caller's action followed by hiding the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Utilities {
    public class ModalPanel : MonoBehaviour {
        public Text question;
        public Button choisirButton;
        public GameObject modalPanelObject;
        static ModalPanel modalPanel;

        /// <summary>
        /// Caches the first ModalPanel found by FindObjectOfType, which only searches active
        /// objects. If none is found it logs an error and returns null.
        /// </summary>
        public static ModalPanel Instance() {
            if (!modalPanel) {
                modalPanel = FindObjectOfType(typeof(ModalPanel)) as ModalPanel;
                if (!modalPanel)
                    Debug.LogError("There needs to be one active ModalPanel script on a GameObject in your scene.");
            }
            return modalPanel;
        }

        public void Choice(UnityEngine.Events.UnityAction choisirEvent) {
            modalPanelObject.SetActive(true);
            // Clearing first stops actions from earlier Choice calls from firing again. UnityEvent
            // listeners run in the order they were added, so the caller's action runs before
            // ClosePanel.
            choisirButton.onClick.RemoveAllListeners();
            choisirButton.onClick.AddListener(choisirEvent);
            choisirButton.onClick.AddListener(ClosePanel);
            choisirButton.gameObject.SetActive(true);
        }
        void ClosePanel() {
            modalPanelObject.SetActive(false);
        }



    }
}
