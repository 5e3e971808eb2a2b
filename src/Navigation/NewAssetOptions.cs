/*
 * Switches the new-asset modal between its menu, Gallica import and corpus panels by fading
 * CanvasGroups, remembering the shown panel so each switch hides the previous one. Importing or
 * choosing the corpus listens for the asset manager's local-asset update. That event closes the
 * modal, clears the loading status and removes the listener.
 */
using UnityEngine;

namespace PELVOTIX.Navigation
{
    public class NewAssetOptions : MonoBehaviour
    {
        [SerializeField] private CanvasGroup gallicaImport;
        [SerializeField] private CanvasGroup corpus;
        [SerializeField] private CanvasGroup menu;

        /// <summary>
        /// Null until the first SelectMenu; displayCanvas ignores null, so the first switch hides
        /// nothing.
        /// </summary>
        private CanvasGroup currentCanvas;

        /// <summary>
        /// Every time the modal opens, it starts from the menu with the other panels hidden.
        /// </summary>
        private void OnEnable()
        {
            displayCanvas(gallicaImport, false);
            displayCanvas(corpus, false);
            SelectMenu();
        }

        private void OnDisable()
        {
            AssetManager.OnLocalAssetUpdated -= this.CloseModal;
        }

        public void displayCanvas(CanvasGroup canvas, bool On)
        {
            if (canvas != null)
            {
                canvas.alpha = On ? 1 : 0;
                canvas.interactable = On;
                canvas.blocksRaycasts = On;
            }
        }

        public void SelectMenu()
        {
            displayCanvas(currentCanvas, false);
            displayCanvas(menu, true);
            currentCanvas = menu;

        }

        public void SelectGallica()
        {
            displayCanvas(currentCanvas, false);
            displayCanvas(gallicaImport, true);
            currentCanvas = gallicaImport;
        }

        public void SelectCorpus()
        {
            displayCanvas(currentCanvas, false);
            displayCanvas(corpus, true);
            currentCanvas = corpus;
            // Removing before adding keeps a single subscription when the corpus panel is chosen
            // several times.
            AssetManager.OnLocalAssetUpdated -= this.CloseModal;
            AssetManager.OnLocalAssetUpdated += this.CloseModal;
        }

        public void SelectEditor()
        {
            displayCanvas(currentCanvas, false);
            Utilities.ModalManager.DissMissModal();
        }

        public void SelectImport()
        {
            AssetManager.OnLocalAssetUpdated += this.CloseModal;
            AssetManager.instance.ImportNewLocalAsset();
        }

        public void CloseModal()
        {
            Utilities.ModalManager.DissMissModal();
            Utilities.LoadingManager.Instance.SetLoadingStatus(false);
            AssetManager.OnLocalAssetUpdated -= this.CloseModal;
        }
    }
}
