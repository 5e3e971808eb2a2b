/*
 * Shows an existing CanvasGroup in the preload container. It makes the group visible and
 * interactive, and hands the container a callback that hides it again when the container ends. The
 * content is neither instantiated nor destroyed here.
 */
using UnityEngine;

namespace PELVOTIX.Utilities {
    public class PreLoadedModalSpawner : MonoBehaviour {
        [SerializeField] Transform overlay;
        [SerializeField] CanvasGroup PreloadedModal;

        public void ShowModal() {
            PreloadedModal.alpha = 1f;
            PreloadedModal.interactable = true;
            PreloadedModal.blocksRaycasts = true;
            // The callback restores alpha 0 and disables input, which returns the group to its
            // hidden state.
            ModalManager.PreLoadedModal(PreloadedModal.gameObject, () => {
                PreloadedModal.alpha = 0f;
                PreloadedModal.interactable = false;
                PreloadedModal.blocksRaycasts = false;
            });
            // If the same object carries a ToolTipStackCustom, DisplayStack runs after the modal
            // has been shown.
            if (PreloadedModal.gameObject.GetComponent<ToolTipStackCustom>() != null) {
                PreloadedModal.gameObject.GetComponent<ToolTipStackCustom>().DisplayStack();
            }
        }
        private void OnDisable() {
        }
    }
}
