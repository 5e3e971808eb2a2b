/*
 * A button hook that instantiates a fresh copy of the assigned content and shows it through
 * ModalManager.ShowModal.
 */
using UnityEngine;

namespace PELVOTIX.Utilities {
    public class ModalSpawner : MonoBehaviour {
        [SerializeField] GameObject ProjectModalContent;

        public void ShowModal() {
            ModalManager.ShowModal(Instantiate(ProjectModalContent));
        }
    }
}
